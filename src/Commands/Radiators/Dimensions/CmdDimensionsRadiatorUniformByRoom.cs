/*
 * Checks that all radiators in one room share the same height and depth, read as Item1 and Item2
 * of RoomModelCollector.GetDimensionsOfRadiatorAsTuple. Only rooms whose window systems hold more
 * than one radiator in total are checked. Each radiator is compared with the first one, and a zero
 * dimension is reported as unfilled. A room with any problem adds its id to the failures and may
 * raise NotValidCheckableCount.
 */
using System.Collections.Generic;
using System.Linq;
using TELTAFEN.Helpers.Collector;
using TELTAFEN.Model;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace TELTAFEN.Commands.Radiators.Dimensions
{
    [Transaction(TransactionMode.Manual)]
    class CmdDimensionsRadiatorUniformByRoom : TELTAFENCommand
    {
        public CmdDimensionsRadiatorUniformByRoom()
            : this("3. Габариты радиаторов по комнате (одинаковые высота и толщина)", "Жилая часть", "1. Радиаторы отопления", "В пределах одного помещения следует предусматривать радиаторы единой глубины и высоты, переменной длины.")
        { }

        public CmdDimensionsRadiatorUniformByRoom(string name, string groupName, string tabItemName, string description) 
            : base(name, groupName, tabItemName, description)
        { }

        protected override bool Exec(UIDocument uiDoc, Document doc)
        {
            if (StartCollector.Transforms == null)
                StartCollector.CollectAll(doc);

            if (RoomModelCollector.Collection == null)
                RoomModelCollector.CollectRoomModelCollection(doc, false);


            var log = new LogModel("Габариты радиаторов по комнате", "", "");

            var rooms = RoomModelCollector.Collection;
            var success = CheckRadiators(rooms, log);

            AddLog(log);
            return success;
        }

        private bool CheckRadiators(IEnumerable<RoomModel> rooms, LogModel log)
        {
            var success = true;

            // This is a deferred query that is enumerated both by Count and by the foreach below,
            // so the radiator counting runs twice.
            var roomsWithSevRads = rooms.Where(r => r.WindowSystems.SelectMany(s => s.Radiators).Count() > 1);

            AllCheckableCount = roomsWithSevRads.Count();

            if (AllCheckableCount == 0)
            {
                log.AddToLogProject($"Отсутствуют помещения с несколькими радиаторами");
                log.AddToLogReport($"Отсутствуют помещения с несколькими радиаторами");
                success = false;
            }

            foreach (var room in roomsWithSevRads)
            {
                var isCurrSuccess = true;
                // Radiators are pooled across all window systems of the room, because the rule
                // applies per room, not per system.
                var radiators = room.WindowSystems.SelectMany(s => s.Radiators).ToList();

                if (radiators.Count == 0) { continue; }

                var firstRadDims = RoomModelCollector.GetDimensionsOfRadiatorAsTuple(radiators[0]);

                // A zero height or depth is taken as an unfilled parameter. The radiator id is
                // added to the failures, but the room still goes on to the comparisons.
                if (firstRadDims.Item1 == 0 || firstRadDims.Item2 == 0)
                {
                    log.AddToLogProject($"У радиатора {radiators[0].Id.IntegerValue} не заполнены параметры высоты и/или глубины");
                    log.AddToLogReport($"В части помещения {room.Room.LookupParameter("ADSK_Номер помещения квартиры")?.AsString()} радиатор  имеет незаполненные параметры высоты и/или глубины");
                    AddFailureId(radiators[0].Id);
                    isCurrSuccess = false;
                }

                // radiators[0] was checked above, so the loop starts from the second one.
                foreach (var rad in radiators.Skip(1))
                {
                    var radDims = RoomModelCollector.GetDimensionsOfRadiatorAsTuple(rad);
                    if (radDims.Item1 == 0 || radDims.Item2 == 0)
                    {
                        log.AddToLogProject($"У радиатора {rad.Id.IntegerValue} не заполнены параметры высоты и/или глубины");
                        log.AddToLogReport($"В части помещения {room.Room.LookupParameter("ADSK_Номер помещения квартиры")?.AsString()} радиатор имеет незаполненные параметры высоты и/или глубины");
                        AddFailureId(rad.Id);
                        isCurrSuccess = false;
                    }

                    // Example: a first radiator of (500, 100) and another of (500, 120) differ in
                    // depth, so the room is flagged. A radiator with a zero dimension also fails
                    // here unless the first radiator has the same zero.
                    if (firstRadDims.Item1 != radDims.Item1 || firstRadDims.Item2 != radDims.Item2)
                    {
                        log.AddToLogProject($"В комнате {room.Room.Id.IntegerValue} установлены разные по высоте и глубине радиаторы");
                        log.AddToLogReport($"В части помещения {room.Room.LookupParameter("ADSK_Номер помещения квартиры")?.AsString()} установлены разные по высоте и глубине радиаторы");
                        // No id is added for the mismatching radiator; only the room id is added
                        // below.
                        isCurrSuccess = false;
                    }
                }

                // isCurrSuccess gathers every problem in the room, so the room raises
                // NotValidCheckableCount at most once, and only when AddFailureId returns true.
                if (!isCurrSuccess)
                {
                    if (AddFailureId(room.Room.Id)) NotValidCheckableCount++;
                    success = false;
                }
            }

            return success;
        }
    }
}
