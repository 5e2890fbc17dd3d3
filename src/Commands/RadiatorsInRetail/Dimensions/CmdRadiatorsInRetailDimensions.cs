/*
 * Checks that every radiator in the retail rooms from the shared collector has a standard size.
 * Each radiator's three dimensions are joined as "a-b-c" and looked up among the dimension strings
 * of the collected standards. All zeros is reported as nonstandard marking, and any other missing
 * string as nonstandard size. AllCheckableCount holds the number of radiators.
 * NotValidCheckableCount rises only when AddFailureId returns true.
 */
namespace TELTAFEN.Commands.RadiatorsInRetail.Dimensions
{

    using TELTAFEN.Helpers.Collector;
    using TELTAFEN.Model;

    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    [Transaction(TransactionMode.Manual)]
    internal class CmdRadiatorsInRetailDimensions : TELTAFENCommand
    {
        public CmdRadiatorsInRetailDimensions() : this("2. Габариты радиаторов", "Коммерция", "1. Радиаторы отопления", "Типоразмеры радиаторов соответствуют стандарту") { }

        public CmdRadiatorsInRetailDimensions(string name, string groupName, string tabItemName, string description) : base(name, groupName, tabItemName, description)
        {
        }
        protected override bool Exec(UIDocument uiDoc, Document doc)
        {
            // The retail collection is built only when it is null, so an earlier one is reused.
            if (PPAndRetailRoomModelCollector.CollectionRetail == null)
                PPAndRetailRoomModelCollector.CollectRoomModelCollection(doc, false);

            LogModel log = new("Габариты радиаторов в ритейле", "", "");
            List<RoomModel> rooms = PPAndRetailRoomModelCollector.CollectionRetail;
            bool commandResult = CheckRadiators(rooms, log);
            AddLog(log);

            return commandResult;
        }

        bool CheckRadiators(IEnumerable<RoomModel> rooms, LogModel log)
        {
            var result = true;
            // This is a deferred query, evaluated again at each use below.
            var roomsWithRadiator = rooms.Where(r => r.WindowSystems.SelectMany(s => s.Radiators).Count() != 0);

            // Counts radiators, not rooms or window systems.
            AllCheckableCount = roomsWithRadiator.SelectMany(r => r.WindowSystems.SelectMany(s => s.Radiators)).Count();

            // With no radiators the result is false and the loop below has nothing to visit.
            if (AllCheckableCount == 0)
            {
                log.AddToLogProject("Отсутствуют радиаторы в ритейлах");
                log.AddToLogReport("Отсутствуют радиаторы в ритейлах");
                NotValidCheckableCount = 0;
                result = false;
            }

            if (rooms.SelectMany(r => r.WindowSystems.SelectMany(s => s.Radiators)).Count() == 0)
            {
                log.AddToLogProject("Отсутствуют радиаторы в ритейлах");
                log.AddToLogReport("Отсутствуют радиаторы в ритейлах");
                NotValidCheckableCount = AllCheckableCount;
                result = false;
            }

            var standarts = StartCollector.CollectRadiatorsForRetailStandarts();
            foreach (var room in roomsWithRadiator)
            {
                var rads = room.WindowSystems.SelectMany(w => w.Radiators).ToList();
                bool localResult = true;

                foreach (var rad in rads)
                {
                    var dim = RoomModelCollector.GetDimensionsOfRadiatorAsTuple(rad);

                    string dimText = $"{dim.Item1}-{dim.Item2}-{dim.Item3}";

                    // A tuple of all zeros yields "0-0-0". It is logged as nonstandard marking and
                    // never compared with the standards.
                    if (dimText == "0-0-0")
                    {
                        log.AddToLogProject($"Радиатор {rad.Id.IntegerValue} имеет нестандартную маркировку");
                        log.AddToLogReport($"В части помещения {room.Room.LookupParameter("ADSK_Номер помещения квартиры")?.AsString()} радиатор имеет нестандартную маркировку");
                        if (AddFailureId(rad.Id))
                            NotValidCheckableCount++;

                        localResult = false;
                        continue;
                    }

                    // Exact string match. Example: a tuple (1, 2, 3) becomes "1-2-3" and passes
                    // only if some standard's dimensions equals "1-2-3".
                    if (!standarts.Select(s => s.dimensions).Contains(dimText))
                    {
                        if (standarts.Any(s => s.dimensions == dimText))
                            continue;

                        log.AddToLogProject($"Радиатор {rad.Id.IntegerValue} имеет нестандартный размер");
                        log.AddToLogReport($"В части помещения {room.Room.LookupParameter("ADSK_Номер помещения квартиры")?.AsString()} радиатор имеет нестандартный размер");
                        if (AddFailureId(rad.Id))
                            NotValidCheckableCount++;

                        localResult = false;
                        continue;
                    }
                }

                // A single failing radiator in any room makes the whole check false, but every
                // radiator is still visited and logged.
                if (!localResult)
                    result = false;
            }


            return result;
        }
    }
}
