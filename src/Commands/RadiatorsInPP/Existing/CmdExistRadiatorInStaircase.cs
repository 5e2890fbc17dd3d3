/*
 * Checks that each building section has at least one staircase radiator on floors 1 to 4 standing
 * at floor height. Rooms from the shared PP collection are grouped by section number. A section
 * fails when none of its rooms on those floors has a radiator, or when any such radiator sits more
 * than 3.28084 feet above its level. Each failing section adds one to the invalid count, and
 * offending radiators are logged and recorded by id.
 */
using TELTAFEN.Helpers.Collector;
using TELTAFEN.Model;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELTAFEN.Commands.RadiatorsInPP.Existing
{
    [Transaction(TransactionMode.ReadOnly)]
    internal class CmdExistRadiatorInStaircase : TELTAFENCommand
    {
        public CmdExistRadiatorInStaircase() : this(
            "1. Наличие радиатора отопления в ЛК",
            "МОП",
            "1. Радиаторы отопления",
            "Хотя бы один радиатор отопления заложен в лестничной клетке в диапазоне с 1 этажа по 4 этаж включительно")
        { }

        public CmdExistRadiatorInStaircase(
            string name,
            string groupName,
            string tabItemName,
            string description)
            : base(name, groupName, tabItemName, description)
        { }

        protected override bool Exec(UIDocument uiDoc, Document doc)
        {
            // Fills the shared room collection only when no earlier command has done so.
            if (PPAndRetailRoomModelCollector.CollectionPP == null) PPAndRetailRoomModelCollector.CollectRoomModelCollection(doc, false);

            var log = new LogModel("Наличие отопительных приборов в ЛК", "", "");

            var rooms = PPAndRetailRoomModelCollector.CollectionPP;

            var result = CheckRadiators(rooms, log);

            AddLog(log);
            return result;
        }

        private bool CheckRadiators(IEnumerable<RoomModel> rooms, LogModel log)
        {
            var result = true;

            // Sections are keyed by the room's section-number parameter read as a double and
            // ordered ascending, so the checkable total is the number of sections and the logs run
            // section by section.
            var groupBySectionIdRooms = rooms.GroupBy(r => r.Room.LookupParameter("BRU_Секция_Число").AsDouble()).OrderBy(g => g.Key);
            AllCheckableCount = groupBySectionIdRooms.Count();
            if (AllCheckableCount == 0)
            {
                log.AddToLogProject("Отсутствуют ЛК для проверки");
                log.AddToLogReport("Отсутствуют ЛК для проверки");
                return false;
            }
            var radiatorsCount = rooms.SelectMany(r => r.WindowSystems.SelectMany(ws => ws.Radiators)).Count();
            if (radiatorsCount == 0)
            {
                log.AddToLogProject("В ЛК отсутствуют радиаторы");
                log.AddToLogReport("В ЛК отсутствуют радиаторы");
                // With no radiator in any room, every section is invalid: three sections give an
                // invalid count of 3.
                NotValidCheckableCount = AllCheckableCount;
                return false;
            }


            foreach (var sectionRooms in groupBySectionIdRooms)
            {
                // Only the radiators of floors 1 to 4 count.
                var radiators = sectionRooms.Where(r => r.Room.LookupParameter("BRU_Этаж_Число").AsDouble() >= 1 && r.Room.LookupParameter("BRU_Этаж_Число").AsDouble() <= 4)
                    .SelectMany(r => r.WindowSystems.SelectMany(ws => ws.Radiators));

                // A section without any radiator on those floors fails as a whole and counts once
                // toward the invalid total.
                if (radiators.Count() == 0)
                {
                    log.AddToLogProject($"В секции {sectionRooms.Key} с 1 по 4 этажи включительно отсутсвует радиатор на ЛК");
                    log.AddToLogReport($"В секции {sectionRooms.Key} с 1 по 4 этажи включительно отсутсвует радиатор на ЛК");
                    NotValidCheckableCount += 1;
                    result = false;
                    continue;
                }

                var isValid = true;

                foreach (var rad in radiators)
                {
                    var doc = rad.Document;
                    var level = doc.GetElement(rad.LevelId) as Level;
                    var levelElevation = level.Elevation;
                    // Height is the Z of the radiator's insertion point, measured against its own
                    // level's elevation rather than the room's floor parameter.
                    var radElevation = (rad.Location as LocationPoint).Point.Z;
                    // Revit lengths are in feet: a radiator at Z 10.0 on a level at 6.0 is 4.0
                    // higher, above the limit, and is reported as being on an inter-floor landing.
                    if (radElevation - levelElevation > 3.28084)
                    {
                        log.AddToLogProject($"В секции {sectionRooms.Key} на этаже {level.Name} радиатор {rad.Id.IntegerValue} располагается на межэтажной площадке");
                        log.AddToLogReport($"В секции {sectionRooms.Key} на этаже {level.Name} радиатор располагается на межэтажной площадке");
                        AddFailureId(rad.Id);
                        isValid = false; continue;
                    }

                }
                // A section counts once as invalid however many of its radiators are too high, and
                // all of them are logged first.
                if (!isValid) { NotValidCheckableCount++; result = false; continue; }
            }

            return result;

        }
    }
}
