/*
 * Checks that every radiator in retail rooms has a thermostatic head attached. CheckRadiators
 * gathers radiators from all window systems of each room in
 * PPAndRetailRoomModelCollector.CollectionRetail and asks GetThermalHead about each one. A null
 * result logs the room, adds the radiator id to the failures and raises NotValidCheckableCount.
 * Exec fills the collector only when it is still null.
 */
using System.Collections.Generic;
using System.Linq;
using TELTAFEN.Helpers.Collector;
using TELTAFEN.Model;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace TELTAFEN.Commands.RadiatorsInRetail.ThermalHead
{
    [Transaction(TransactionMode.Manual)]
    class CmdRadiatorsInRetailThermalHead : TELTAFENCommand
    {
        #region Constructors

        public CmdRadiatorsInRetailThermalHead()
        : this("3. Полнота комплектации радиаторов термоголовкой", "Коммерция", "1. Радиаторы отопления", "Наличие терморегулирующей головки у радиатора")
        { }

        public CmdRadiatorsInRetailThermalHead(string name, string groupName, string tabItemName, string description) 
            : base(name, groupName, tabItemName, description)
        { }

        #endregion

        #region Methods

        protected override bool Exec(UIDocument uiDoc, Document doc)
        {
            if(PPAndRetailRoomModelCollector.CollectionRetail == null)
                PPAndRetailRoomModelCollector.CollectRoomModelCollection(doc, false);

            var log = new LogModel("Полнота комплектации радиаторов", "", "");

            var rooms = PPAndRetailRoomModelCollector.CollectionRetail;
            var success = CheckRadiators(rooms, log);

            AddLog(log);
            return success;
        }

        private bool CheckRadiators(IEnumerable<RoomModel> rooms, LogModel log)
        {
            var success = true;

            // With no retail rooms, the method returns before AllCheckableCount is set.
            if (rooms.Count() == 0)
            {
                log.AddToLogProject($"Отсутствуют помещения ритейлов");
                log.AddToLogReport($"Отсутствуют помещения ритейлов");
                return false;
            }

            // Radiators, not rooms, are the checkable unit here.
            AllCheckableCount = rooms.SelectMany(r => r.WindowSystems.SelectMany(ws => ws.Radiators)).Count();

            if (AllCheckableCount == 0)
            {
                log.AddToLogProject($"Отсутствуют радиаторы в ритейлах");
                log.AddToLogReport($"Отсутствуют радиаторы в ритейлах");
                success = false;
            }

            foreach (var room in rooms)
            {
                var radiators = room.WindowSystems.SelectMany(ws => ws.Radiators);

                foreach (var r in radiators)
                    if (GetThermalHead(r) == null)
                    {
                        log.AddToLogProject($"В помещении {room.Room.Id.IntegerValue} нарушена комплектность радиатора (отсутсвует терморегулирующая головка)");
                        log.AddToLogReport($"В части помещения {room.Room.LookupParameter("ADSK_Номер помещения квартиры")?.AsString()} нарушена комплектность радиатора (отсутсвует терморегулирующая головка)");
                        // The radiator, not the room, is marked, so a room with two radiators
                        // lacking heads yields two failures and two log lines.
                        AddFailureId(r.Id);
                        NotValidCheckableCount++;
                        success = false;
                    }
            }

            return success;
        }

        private Element GetThermalHead(FamilyInstance radiator)
        {
            // A head is looked for only among dependent elements in the pipe accessory and
            // mechanical equipment categories.
            var multiCatFilter = new ElementMulticategoryFilter(new List<BuiltInCategory>
            {
                BuiltInCategory.OST_PipeAccessory,
                BuiltInCategory.OST_MechanicalEquipment
            });

            // Returns the first dependent element that has a point location and contains "термо"
            // in its name, its type name or its type's ADSK_Наименование, compared in lower case.
            // It returns null when none matches.
            var thermalheadElement = radiator.GetDependentElements(multiCatFilter).Select(i => radiator.Document.GetElement(i))
                .FirstOrDefault(e =>
                {
                    if (!(e.Location is LocationPoint)) { return false; }

                    if (e.Name.ToLower().Contains("термо")) { return true; }
                    var symbol = (e as FamilyInstance).Symbol;

                    // The ?. and ?? false guards let a null string value count as no match instead
                    // of stopping the search.
                    if (symbol.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_NAME).AsString()?.ToLower().Contains("термо") ?? false) { return true; }
                    if (symbol.LookupParameter("ADSK_Наименование")?.AsString()?.ToLower().Contains("термо") ?? false) { return true; }
                    return false;
                });

            return thermalheadElement;
        }

        #endregion

    }
}
