/*
 * Checks each room's radiators for a thermal head that points toward a single tall window, and
 * logs the rooms that fail. Exec fills the shared static collectors only when they are still null,
 * then passes the cached room models to CheckRadiators. CheckRadiators picks window systems whose
 * only window is over 2500 mm high. For each such system it tests the room's radiators with
 * IsThermalHeadLookToWindow, which uses GetThermalHead to find the head and compares plan
 * directions in host coordinates.
 */
using TELTAFEN.Helpers.Collector;
using TELTAFEN.Model;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELTAFEN.Commands.Radiators.ThermalHead
{
    [Transaction(TransactionMode.Manual)]
    internal class CmdThermalHead : TELTAFENCommand
    {
        public CmdThermalHead() : this("9. Полнота комплектации радиаторов термоголовкой", "Жилая часть", "1. Радиаторы отопления", "Наличие терморегулирующей головки у радиатора. Должна быть повернута в сторону балконной двери")
        {

        }
        /// <summary>
        /// Candidate height parameter names; the largest value found among them, in millimetres, is
        /// compared with the 2500 mm threshold.
        /// </summary>
        private string[] WindowsHeightParamNames { get; } = new string[] { "Высота", "Примерная высота", "Высота проема", "BRU_ОкноВысота" };
        public CmdThermalHead(string name, string groupName, string tabItemName, string description) : base(name, groupName, tabItemName, description)
        {

        }
        protected override bool Exec(UIDocument uiDoc, Document doc)
        {
            // The collectors keep their results in static members, so later commands in the same
            // session reuse them instead of collecting again.
            if (StartCollector.Transforms == null)
                StartCollector.CollectAll(doc);
            if (RoomModelCollector.Collection == null)
                RoomModelCollector.CollectRoomModelCollection(doc, false);
            var log = new LogModel("Полнота комплектации радиаторов термоголовкой", "", "");

            var rooms = RoomModelCollector.Collection;
            bool success = CheckRadiators(rooms, log);

            AddLog(log);

            return success;
        }

        private bool CheckRadiators(IEnumerable<RoomModel> rooms, LogModel log)
        {
            bool success = true;
            // Every radiator in every window system is counted as checkable, including radiators
            // in systems that are never tested below.
            AllCheckableCount = rooms.SelectMany(r => r.WindowSystems.SelectMany(s => s.Radiators)).Count();
            // With no radiators the check is reported as failed, not passed.
            if (AllCheckableCount == 0)
            {
                log.AddToLogProject("Отсутствуют элементы для проверки");
                log.AddToLogReport("Отсутствуют элементы для проверки");
                success = false;
            }
            foreach (var roomModel in rooms)
            {
                // Only systems with at least one radiator and exactly one window qualify, and that
                // window must be taller than 2500 mm; Windows[0] is safe because the count is 1.
                var systemsWithRadiatorsAndOneHighWindow = roomModel.WindowSystems
                    .Where(s => s.Radiators.Count > 0 && s.Windows.Count == 1 &&
                        RoomModelCollector.GetMaxOfParametersWindowInMM(s.Windows[0], WindowsHeightParamNames) > 2500)
                    .ToList();
                
                foreach (var system in systemsWithRadiatorsAndOneHighWindow)
                {
                    // Every radiator of every window system in the room is tested against this
                    // window, so a room with two radiators and one qualifying system can log two
                    // failures and raise NotValidCheckableCount by two.
                    foreach (var radiator in roomModel.WindowSystems.SelectMany(s => s.Radiators))
                    {
                        if (!IsThermalHeadLookToWindow(radiator, system.Windows[0]))
                        {
                            log.AddToLogProject($"В комнате {roomModel.Room.Id.IntegerValue} нарушена комплектность радиатора или ручка радиатора не смотрит в сторону балконной двери");
                            // When the room has no apartment room-number parameter, the
                            // interpolated number is empty.
                            log.AddToLogReport($"В части помещения {roomModel.Room.LookupParameter("ADSK_Номер помещения квартиры")?.AsString()} нарушена комплектность радиатора или ручка радиатора не смотрит в сторону балконной двери");
                            AddFailureId(roomModel.Room.Id);
                            NotValidCheckableCount++;
                            success = false;
                        }
                    }
                }
            }
            return success;
        }

        private bool IsThermalHeadLookToWindow(FamilyInstance radiator, FamilyInstance window)
        {
            // A missing or ambiguous thermal head counts as a failure, the same as a head turned
            // away.
            var thermalHead = GetThermalHead(radiator);
            if (thermalHead == null)
                return false;

            // Transforms are matched by document title, so elements from linked models are mapped
            // into host coordinates; the head shares the radiator's document and therefore its
            // transform.
            var radTransform = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == radiator.Document.Title)?.Transform;
            var winTransform = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == window.Document.Title)?.Transform;

            var radPoint = radTransform.OfPoint((radiator.Location as LocationPoint).Point);
            var winPoint = winTransform.OfPoint((window.Location as LocationPoint).Point);
            var headPoint = radTransform.OfPoint((thermalHead.Location as LocationPoint).Point);

            // Heights are dropped so that only the direction on plan is compared.
            var radPoint2d = new XYZ(radPoint.X, radPoint.Y, 0);
            var winPoint2d = new XYZ(winPoint.X, winPoint.Y, 0);
            var headPoint2d = new XYZ(headPoint.X, headPoint.Y, 0);

            //Ветор к термоголовке
            var radHeadVec = headPoint2d - radPoint2d;
            //Ветор к центру окна
            var radWinVec = winPoint2d - radPoint2d;
            //Угол между векторами
            double angle = radHeadVec.AngleTo(radWinVec);

            // AngleTo gives 0 to π, so this passes when the head lies on the window's side of the
            // radiator. Example: radiator at (0,0), head at (0.1,0), window at (1,1) give 45°,
            // which passes; a head at (-0.1,0) gives 135°, which fails.
            return angle < Math.PI / 2;
        }

        private Element GetThermalHead(FamilyInstance radiator)
        {
            // Thermal heads are looked for among elements that depend on the radiator in the pipe
            // accessory and mechanical equipment categories.
            var multiCatFilter = new ElementMulticategoryFilter(
                new List<BuiltInCategory>() {
                    BuiltInCategory.OST_PipeAccessory,
                    BuiltInCategory.OST_MechanicalEquipment
                });
            var thermalHeads = radiator.GetDependentElements(multiCatFilter)
                .Select(i => radiator.Document.GetElement(i))
                .Where(e => e.Location is LocationPoint)
                .Where(e => {
                    // The marker "термо" is searched in lower case, first in the element name,
                    // then in the family name, then in the type's ADSK_Наименование parameter; the
                    // first match wins.
                    bool inName = e.Name.ToLower().Contains("термо");
                    if(inName) return true;

                    var symbol = (e as FamilyInstance).Symbol;
                    bool inFamilyName = symbol.get_Parameter(BuiltInParameter.ALL_MODEL_FAMILY_NAME).AsString()?.ToLower().Contains("термо") ?? false;
                    if(inFamilyName) return true;

                    return symbol.LookupParameter("ADSK_Наименование")?.AsString()?.ToLower().Contains("термо") ?? false;
                    })
                .ToList();
            // Zero matches or more than one match both give null, so the caller cannot tell which
            // head to measure.
            if (thermalHeads.Count != 1)
                return null;

            return thermalHeads[0];
        }
    }
}
