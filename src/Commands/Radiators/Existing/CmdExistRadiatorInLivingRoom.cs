/*
 * Checks that each room with a window on a base wall of its window systems also has a radiator on
 * that wall, and that rooms on a name exclusion list have no radiators at all. Exec fills the
 * shared static data in StartCollector and RoomModelCollector only when it is still null, so room
 * models gathered by an earlier command are reused, then hands the rooms to CheckRadiators.
 * CheckRadiators writes project and report messages into one LogModel, marks failing rooms through
 * AddFailureId and sets the inherited AllCheckableCount and NotValidCheckableCount. Exec then
 * registers the log and returns the pass flag.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TELTAFEN.Extensions;
using TELTAFEN.Helpers.Collector;
using TELTAFEN.Model;
using System.Collections.Generic;
using System.Linq;

using Document = Autodesk.Revit.DB.Document;
using ElementId = Autodesk.Revit.DB.ElementId;

namespace TELTAFEN.Commands.Radiators.Existing
{
    /// <summary>
    /// Команда проверки наличия радиатора отопления в каждой комнате
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    class CmdExistRadiatorInLivingRoom : TELTAFENCommand
    {
        /// <summary>
        /// The parameterless constructor supplies the fixed name, group, tab and description shown
        /// for this check.
        /// </summary>
        public CmdExistRadiatorInLivingRoom() : this("1. Наличие радиатора отопления в комнате", "Жилая часть",
            "1. Радиаторы отопления", "Радиатор отопления заложен в каждой комнате у каждой наруж. стены, если на наруж. стене есть хотя бы одно окно")
        { }

        /// <param name="name">Имя команды</param>
        /// <param name="groupName">Имя группы команд, вкладки и т.д.</param>
        /// <param name="tabItemName">Название пункта "вкладка"</param>
        /// <param name="description">Описание команды</param>
        public CmdExistRadiatorInLivingRoom(string name, string groupName, string tabItemName, string description) : base(name, groupName, tabItemName, description)
        {
        }

        /// <iCode>
        /// Радиатор отопления заложен в каждой комнате у каждой наруж. стены, 
        /// если на наруж. стене есть хотя бы одно окно.
        /// </iCode>
        protected override bool Exec(UIDocument uiDoc, Document doc)
        {
            // Each collector runs only when its static result is still null, so data gathered by
            // an earlier command is reused rather than rebuilt.
            if (StartCollector.Transforms == null) StartCollector.CollectAll(doc);
            if (RoomModelCollector.Collection == null) RoomModelCollector.CollectRoomModelCollection(doc, false);

            // One log collects every message of this check, and Exec adds it whatever the outcome.
            var log = new LogModel("Радиатор отопления у каждой наружной стены", "", "");

            var rooms = RoomModelCollector.Collection;
            var isSuccess = CheckRadiators(rooms, log);

            AddLog(log);
            return isSuccess;
        }

        /// <summary>
        /// Проверка что в помещении есть радиаторы отопления у каждой внешней стены с оконными проемами
        /// </summary>
        /// <param name="log">Лог</param>
        /// <returns>true, если выполнено</returns>
        private bool CheckRadiators(IEnumerable<RoomModel> rooms, LogModel log)
        {
            // Starts as passed, and each failure below only sets it to false, so every room is
            // still checked and logged.
            var isSuccess = true;

            // Rooms are matched on the exact ROOM_NAME text, so a name that differs in any
            // character, or a null name, is checked as a normal room.
            var ignoreRooms = new string[]
            {
                "Балкон", "Лоджия (холодная)", "Постирочная", "Терраса", "Терраса на земле"
            };

            // Помещения, в которых радиаторы не нужны
            var skipRooms = rooms.Where(r => ignoreRooms.Contains(r.Room.get_Parameter(BuiltInParameter.ROOM_NAME)
                .AsString()));
            // Both queries are lazy, so the name filter runs again each time skipRooms or okRooms
            // is enumerated; Except also drops duplicate room models.
            var okRooms = rooms.Except(skipRooms);

            // В этих помещениях не должно быть радиаторов
            foreach (var room in skipRooms.Where(r => r.WindowSystems.Count(s => s.Radiators.Count != 0) != 0))
            {
                // An excluded room fails when any of its window systems holds a radiator; it is
                // marked with AddFailureId but does not change NotValidCheckableCount.
                log.AddToLogProject($"В части помещения {room.Room.Id.IntegerValue} не должно быть радиаторов");
                log.AddToLogReport("В части помещения " + room.Room.LookupParameter("ADSK_Номер помещения квартиры")
                    ?.AsString() + " не должно быть радиаторов");
                AddFailureId(room.Room.Id);
                isSuccess = false;
            }

            // Counts the rooms that have at least one window system with a base wall and a window;
            // e.g. three rooms where only two have such a system give 2.
            AllCheckableCount = okRooms
                    .Count(r => r.WindowSystems
                    .Count(ws => ws.BaseWall != null && ws.Windows.Count != 0) != 0);
            // With nothing to check, the command fails instead of passing with an empty result.
            if (AllCheckableCount == 0)
            {
                log.AddToLogProject("Отсутствуют оконные системы с базовой стеной и окном");
                log.AddToLogReport("Отсутствуют помещения с окнами во внешних стенах");
                isSuccess = false;
            }

            // В этих помещениях есть радиаторы у наружных стен
            foreach (var roomModel in okRooms)
            {
                // Для каждого помещения получаем наружные стены с оконными проемами
                var walls = roomModel.WindowSystems
                    .Where(ws => ws.BaseWall != null && ws.Windows.Count != 0)
                    .Select(s => s.BaseWall);

                // The walls query is lazy and is enumerated again inside the grouping below; a
                // wall that is the base of two window systems appears twice in it.
                foreach (var baseWall in walls)
                {
                    // A curved wall's location curve is not a Line: it has no direction, and it
                    // is grouped with no other wall.
                    var baseCurve = (baseWall.Location as LocationCurve).Curve;
                    var baseDirection = (baseCurve as Line)?.Direction;

                    // Groups the current wall with every listed wall that runs in the same or
                    // opposite direction and has an end point within 1 foot (Revit internal units)
                    // of the current wall's curve. A facade split into collinear segments is
                    // therefore checked as one. The current wall falls into its own group because
                    // its ends lie on its own curve at distance 0.
                    var parallelWalls = walls.Where(w =>
                    {
                        var direction = ((w.Location as LocationCurve).Curve as Line)?.Direction;
                        if (direction == null || baseDirection == null) return w.Id.IntegerValue == baseWall.Id.IntegerValue;
                        return direction.IsEqual(baseDirection, 5) || direction.IsInverse(baseDirection);
                    }).Where(w =>
                    {
                        var curve = (w.Location as LocationCurve).Curve;
                        return baseCurve.Distance(curve.GetEndPoint(0)) < 1 || baseCurve.Distance(curve.GetEndPoint(1)) < 1;
                    }).ToList();



                    // With one wall in the group, its own window system decides; two or more,
                    // which includes the same wall listed twice, pool the windows and radiators of
                    // all grouped walls.
                    switch (parallelWalls.Count)
                    {
                        case 1:
                            {
                                // First finds a match because the wall came from one of this
                                // room's window systems; only that first system's windows and
                                // radiators are looked at.
                                var ows = roomModel.WindowSystems.First(s => s.BaseWall?.Id.IntegerValue == baseWall.Id.IntegerValue);
                                if (ows.Windows.Count != 0 && ows.Radiators.Count == 0)
                                {
                                    log.AddToLogProject(
                                        $"В комнате {roomModel.Room.Id.IntegerValue} отсутствует радиатор у наружной стены с окном");
                                    log.AddToLogReport("В части помещения " + roomModel.Room
                                        .LookupParameter("ADSK_Номер помещения квартиры")?.AsString() +
                                        " отсутствует радиатор у наружной стены с окном");
                                    // NotValidCheckableCount grows only when AddFailureId returns
                                    // true for this room's id.
                                    if (AddFailureId(roomModel.Room.Id))
                                        NotValidCheckableCount++;
                                    isSuccess = false;
                                }

                                // continue moves straight on to the room's next wall.
                                continue;
                            }
                        default:
                            {
                                // Собираем rad и window
                                var wallIds = parallelWalls.Select(w => w.Id.IntegerValue).ToList();


                                // Example: a facade split into walls A and B, with a window and no
                                // radiator on A and a window with a radiator on B, pools to 2
                                // windows and 1 radiator and passes.
                                var windowSystems = roomModel.WindowSystems
                                    .Where(s => s.BaseWall != null)
                                    .Where(s => wallIds.Contains(s.BaseWall.Id.IntegerValue));

                                var windows = windowSystems.SelectMany(s => s.Windows)
                                    .ToList();
                                var rads = windowSystems.SelectMany(s => s.Radiators)
                                    .ToList();

                                // Each wall of a group runs this same pooled test, so a failing
                                // group can log its message once per wall.
                                if (windows.Count > 0 && rads.Count == 0)
                                {
                                    log.AddToLogProject(
                                        $"В комнате {roomModel.Room.Id.IntegerValue} отсутствует радиатор у наружной стены с окном");
                                    log.AddToLogReport("В части помещения " + roomModel.Room
                                        .LookupParameter("ADSK_Номер помещения квартиры")?.AsString() +
                                        $" отсутствует радиатор у наружной стены с окном");
                                    if (AddFailureId(roomModel.Room.Id))
                                        NotValidCheckableCount++;
                                    isSuccess = false;
                                }

                                break;
                            }
                    }
                }
            }

            // False if any excluded room had a radiator, no room was checkable, or any wall group
            // had windows but no radiator.
            return isSuccess;
        }
    }
}
