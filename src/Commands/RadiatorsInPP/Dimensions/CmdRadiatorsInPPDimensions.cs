/*
 * Checks that each radiator in common-area rooms has a size listed as standard for its room type.
 * Exec fills the shared PP room collection if needed, and CheckRadiators pairs each radiator's
 * room type with its size and looks the pair up among the standards from StartCollector, logging
 * and recording every mismatch.
 */
using TELTAFEN.Helpers.Collector;
using TELTAFEN.Model;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;

namespace TELTAFEN.Commands.RadiatorsInPP.Dimensions
{
    [Transaction(TransactionMode.ReadOnly)]
    internal class CmdRadiatorsInPPDimensions : TELTAFENCommand
    {
        public CmdRadiatorsInPPDimensions() : this(
            "2. Габариты радиаторов",
            "МОП",
            "1. Радиаторы отопления",
            "Типоразмеры радиаторов (маркировка) соответствуют стандарту для МОП")
        { }

        public CmdRadiatorsInPPDimensions(
            string name,
            string groupName,
            string tabItemName,
            string description)
            : base(name, groupName, tabItemName, description)
        { }

        protected override bool Exec(UIDocument uiDoc, Document doc)
        {
            // The collection is static and filled only once, so later commands reuse it instead of
            // collecting rooms again.
            if (PPAndRetailRoomModelCollector.CollectionPP == null) PPAndRetailRoomModelCollector.CollectRoomModelCollection(doc, false);

            var rooms = PPAndRetailRoomModelCollector.CollectionPP;
            var log = new LogModel("Габариты радиаторов по ЛК или МОП", "", "");

            var result = CheckRadiators(rooms, log);

            AddLog(log);
            return result;
        }

        private bool CheckRadiators(IEnumerable<RoomModel> rooms, LogModel log)
        {
            var result = true;

            rooms = rooms.Where(r => r.WindowSystems.SelectMany(s => s.Radiators).Count() != 0);
            // The checkable total counts radiators, not rooms: rooms with 3 and 2 radiators give
            // 5.
            AllCheckableCount = rooms.SelectMany(r => r.WindowSystems.SelectMany(s => s.Radiators)).Count();
            if (AllCheckableCount == 0)
            {
                log.AddToLogProject("Радиаторы в МОПах отсутствуют");
                log.AddToLogReport("Радиаторы в МОПах отсутствуют");
                // Having no radiators at all counts as a failed check.
                return false;
            }

            var radiatorsForPPByStandart = StartCollector.CollectRadiatorsForPPStandarts();

            foreach (var r in rooms)
            {
                var radiators = r.WindowSystems.SelectMany(s => s.Radiators).ToList();
                // Only a room named exactly "Лестничная клетка" is a staircase (ЛК); any other
                // name, or none, falls to МОП.
                var typeRoom = r.Room.get_Parameter(BuiltInParameter.ROOM_NAME).AsString() == "Лестничная клетка" ? "ЛК" : "МОП";

                foreach (var rad in radiators)
                {
                    var dimensions = RoomModelCollector.GetDimensionsOfRadiatorAsTuple(rad);
                    // Dimensions (22, 500, 800) give the key "22-500-800", which is compared with
                    // the standard sizes.
                    var size = $"{dimensions.Item1}-{dimensions.Item2}-{dimensions.Item3}";

                    DTO.RadiatorsForPPDTO radiatorForPP = new DTO.RadiatorsForPPDTO(typeRoom, size);

                    if (radiatorsForPPByStandart.Contains(radiatorForPP)) continue;
                    log.AddToLogProject($"Радиатор {rad.Id.IntegerValue} имеет нестандартную маркировку");
                    log.AddToLogReport($"В части помещения {r.Room.LookupParameter("ADSK_Номер помещения квартиры")?.AsString()} радиатор имеет нестандартную маркировку");
                    // The invalid count rises only when AddFailureId returns true, while the
                    // result fails for every mismatch.
                    if (AddFailureId(rad.Id)) NotValidCheckableCount++;
                    result = false;
                }
            }
            return result;

        }
    }
}
