/*
 * Checks that each radiator in the rooms from the shared CollectionPP sits at the height its room
 * requires, measured from its level to the radiator's bottom. Rooms are grouped by section number,
 * and within each section their floor numbers are ranked as first, typical or last. That floor
 * type and the room name together choose the required height in millimetres. Each radiator's
 * bottom is then measured from its geometry, rounded, and compared with that height. Mismatches
 * are logged and their ids recorded, and window systems are counted for the check's statistics.
 */
namespace TELTAFEN.Commands.RadiatorsInPP.Locations
{
    using TELTAFEN.Enums;
    using TELTAFEN.Extensions;
    using TELTAFEN.Helpers;
    using TELTAFEN.Helpers.Collector;
    using TELTAFEN.Helpers.Geometry;
    using TELTAFEN.Model;
    using FloorType = TELTAFEN.Enums.FloorType;

    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.UI;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    [Transaction(TransactionMode.Manual)]
    internal class CmdRadsCommonElevation : TELTAFENCommand
    {
        /// <summary>
        /// Passes fixed name, group, tab and description texts to the base; the description becomes
        /// the log title in Exec.
        /// </summary>
        public CmdRadsCommonElevation() : this("3. Расположение радиаторов. Высота от плиты перекрытия до низа радиатора", "МОП", "1. Радиаторы отопления", "Высота от плиты пола до низа радиатора должна быть такой, чтобы расстояние от стяжки до низа радиатора было 150мм") { }


        private int FinishFloorThickness { get; } = 50;

        /// <summary>
        /// Required height in mm that GetElev returns when no room-name and floor-type rule
        /// matches.
        /// </summary>
        private int ProperRadiatorBottomElev { get; } = 300;

        /// <summary>
        /// Room parameter that identifies the room part in log messages; if it is missing, the
        /// messages show an empty value.
        /// </summary>
        private string PremisePartNumberPN = "ADSK_Номер помещения квартиры";

        private int MinDistanceBetRadAndWind { get; } = 100;

        public CmdRadsCommonElevation(string name, string groupName, string tabItemName, string description) : base(name, groupName, tabItemName, description)
        {

        }
        /// <summary>
        /// Fills the shared collection only when it is null, so one built earlier is reused. The
        /// section map is built first because the check looks up every room's floor type in it. The
        /// log is added whatever the result.
        /// </summary>
        protected override bool Exec(UIDocument uiDoc, Document doc)
        {

            if (PPAndRetailRoomModelCollector.CollectionPP == null)
                PPAndRetailRoomModelCollector.CollectRoomModelCollection(doc, false);

            List<RoomModel> roomsPP = PPAndRetailRoomModelCollector.CollectionPP;

            Dictionary<string, Dictionary<double, FloorType>> sectDic = GetSectionDictionary(roomsPP);

            LogModel log = new(Description, "", "");
            bool commandResult = CheckRadiatorsElevation(roomsPP, log, sectDic);
            AddLog(log);

            return commandResult;
        }

        /// <summary>
        /// Maps each section number to its floors' types. Example: a section whose floor numbers
        /// are 1, 2, 3 and 4 gives 1 First, 2 and 3 Typical, and 4 Last. A single floor gets only
        /// First, because i == 0 is tested first. Two floors give First and Last.
        /// </summary>
        private Dictionary<string, Dictionary<double, FloorType>> GetSectionDictionary(List<RoomModel> rooms)
        {
            Dictionary<string, Dictionary<double, FloorType>> dictionary = new();
            // A missing section value becomes the empty string, so such rooms form one section of
            // their own.
            var sections = rooms.GroupBy(r => r.Room.LookupParameter("ADSK_Номер секции").AsString() ?? string.Empty).Select(s => s.Key).ToList();

            foreach (var section in sections)
            {
                Dictionary<double, FloorType> floorDic = new();
                // Rooms with floor number 0 or less are left out. GroupBy keeps the order in which
                // keys first appear, so floors follow the elevation of their lowest room's level.
                var floors = rooms
                    .Where(r => (r.Room.LookupParameter("ADSK_Номер секции").AsString() ?? string.Empty) == section)
                    .Where(r => r.Room.LookupParameter("BRU_Этаж_Число").AsDouble() > 0)
                    .OrderBy(r => r.Room.Level.Elevation)
                    .GroupBy(r => r.Room.LookupParameter("BRU_Этаж_Число").AsDouble())
                    .Select(s => s.Key)
                    .ToList();

                var fCount = floors.Count;
                for (int i = 0; i < floors.Count; i++)
                {
                    if (i == 0)
                        floorDic.Add(floors[i], FloorType.First);
                    else if (i == (fCount - 1))
                        floorDic.Add(floors[i], FloorType.Last);
                    else
                        floorDic.Add(floors[i], FloorType.Typical);
                }

                dictionary.Add(section, floorDic);
            }

            return dictionary;
        }

        /// <summary>
        /// Returns false when there is nothing to check, when any radiator is at the wrong height,
        /// or when measuring any radiator threw.
        /// </summary>
        private bool CheckRadiatorsElevation(List<RoomModel> rooms, LogModel log, Dictionary<string, Dictionary<double, FloorType>> sectDic)
        {
            bool result = false;
            int count = 0;
            bool noParamRads = false;

            var radsCount = rooms.SelectMany(w => w.WindowSystems).SelectMany(w => w.Radiators).Count();

            if (radsCount == 0 || rooms.SelectMany(w => w.WindowSystems).ToList().Count == 0)
            {
                string message = $"Отсутсвуют элементы для проверки";
                log.AddToLogProject(message);
                log.AddToLogReport(message);

                return result;
            }

            // Window systems without radiators are skipped and are not added to AllCheckableCount.
            foreach (var winSys in rooms.SelectMany(w => w.WindowSystems).ToList())
            {
                if (winSys.Radiators.Count() == 0)
                {
                    continue;
                }
                var room = winSys.Parent;
                string roomName = room.get_Parameter(BuiltInParameter.ROOM_NAME).AsString();

                // A room whose section or floor is not in the map gets None, and GetElev then
                // returns the default 300.
                var floorType = GetFloorTypeForRoom(room, sectDic);
                double mustRadHeight = GetElev(floorType, roomName);
                var radiators = winSys.Radiators;
                var premisePartNumber = room.LookupParameter(PremisePartNumberPN)?.AsString();
                // Snapshot of the failure count, used after the inner loop to tell whether this
                // system added failures.
                var failedBefore = count;



                foreach (var radiator in radiators)
                {
                    // Any exception while measuring sets noParamRads and skips that radiator
                    // without a message. This happens, for example, when its level or a qualifying
                    // face is missing.
                    try
                    {
                        var radDoc = radiator.Document;
                        var radLevel = (radDoc.GetElement(radiator.LevelId) as Level);
                        var floorLevel = UnitUtils.ConvertFromInternalUnits(radLevel.ProjectElevation, DisplayUnitType.DUT_MILLIMETERS);

                        var radSolids = radiator.GetSolids();
                        var bottoms = radSolids.Select(it => GeometryHelper.GetFacesFromSolidByMaxNormal(it, -0.99)).SelectMany(faceList => faceList.ToList()).ToList();
                        var tops = radSolids.Select(it => GetFacesFromSolidByMinNormal(it, 0.99)).SelectMany(faceList => faceList.ToList()).ToList();

                        // The bottom height is the origin Z of the largest-area face among the
                        // downward faces, converted to mm.
                        var radLDown = UnitUtils.ConvertFromInternalUnits((bottoms.FirstOrDefault(f => f.Area == bottoms.Max(b => b.Area)) as PlanarFace).Origin.Z, DisplayUnitType.DUT_MILLIMETERS);
                        var radLUpper = UnitUtils.ConvertFromInternalUnits((tops.FirstOrDefault(f => f.Area == tops.Max(b => b.Area)) as PlanarFace).Origin.Z, DisplayUnitType.DUT_MILLIMETERS);

                        // Example: level elevation 3000 mm and bottom 3300.4 mm give 300.4, which
                        // rounds to 300 and matches 300. A result of 301 fails, since the
                        // comparison is exact. Math.Round rounds halves to even, so 300.5 also
                        // gives 300.
                        var radHeight = Math.Round(radLDown - floorLevel);
                        if (radHeight != mustRadHeight)
                        {
                            // The project message carries the room and radiator ids; the report
                            // message leaves them out.
                            string messageProject = $"В части помещения {premisePartNumber} id:{winSys.Parent.Id} высота от плиты до низа радиатора id:{radiator.Id} {radHeight}мм." +
                                $" Стандартное значение {mustRadHeight}мм";

                            string messageReport = $"В части помещения {premisePartNumber} высота от плиты до низа радиатора {radHeight}мм." +
                                $" Стандартное значение {mustRadHeight}мм";

                            log.AddToLogProject(messageProject);
                            log.AddToLogReport(messageReport);
                            AddFailureId(radiator.Id);
                            count++;
                        }
                    }
                    catch { noParamRads = true; }
                }

                // The failing radiators are recorded, and their system is counted once.
                if (count > failedBefore)
                    NotValidCheckableCount++;
                AllCheckableCount++;
            }


            // Even when no height mismatches, a single radiator that threw makes the result false.
            result = count == 0 && !noParamRads;

            return result;
        }

        /// <summary>
        /// Lowercases the name and flags keywords by substring; the first matching rule in order
        /// wins. Example: "Лифтовой холл" becomes "лифтовой холл", which contains both "лифт" and
        /// "холл", so a Typical floor gives 290 and a First floor gives 300. A Last floor matches
        /// only the staircase rule; its other rooms, and None, get the default.
        /// </summary>
        private double GetElev(FloorType floorType, string name)
        {
            var lowerName = name.ToLower();
            var yesHall = lowerName == "Холл";
            var yesHallLift = lowerName.Contains("лифт") && lowerName.Contains("холл");
            var yesCorridor = lowerName.Contains("коридор");
            var yesVestibule = lowerName.Contains("тамбур");
            var yesStaircase = lowerName.Contains("лестничная клетка");
            var yesBathroom = lowerName.Contains("санузел") || lowerName.Contains("с/у");
            if (floorType == FloorType.First & yesHall) return 300;
            else if (floorType == FloorType.First & yesHallLift) return 300;
            else if (floorType == FloorType.First & yesCorridor) return 300;
            else if (floorType == FloorType.First & yesVestibule) return 300;
            else if (floorType == FloorType.First & yesStaircase) return 270;
            else if (floorType == FloorType.First & yesBathroom) return 290;
            else if (floorType == FloorType.Typical & yesHallLift) return 290;
            else if (floorType == FloorType.Typical & yesCorridor) return 380;
            else if (floorType == FloorType.Typical & yesStaircase) return 380;
            else if (floorType == FloorType.Last & yesStaircase) return 380;
            else return ProperRadiatorBottomElev;
        }

        private FloorType GetFloorTypeForRoom(Element room, Dictionary<string, Dictionary<double, FloorType>> sectDic)
        {

            FloorType floorType;
            // A room without a section value is looked up under the empty string, as its section
            // was keyed; a section that is not found gives None.
            string section = room?.LookupParameter("ADSK_Номер секции").AsString() ?? string.Empty;
            // Both values are read from the same parameters as GetSectionDictionary, so the keys
            // match. A null room gives section "" and floor 0, and floor 0 is never stored, so the
            // result is None.
            double floor = room?.LookupParameter("BRU_Этаж_Число").AsDouble() ?? 0;

            if (sectDic.TryGetValue(section, out var flDic) && flDic.TryGetValue(floor, out floorType))
                return floorType;

            return FloorType.None;

        }

        /// <summary>
        /// Copies the face array into a list and evaluates each face's normal at parameter point
        /// (0.5, 0.5). It keeps faces whose normal Z is at least the threshold, or exactly equal to
        /// it when equality is true. Called with 0.99, it picks faces that point up. A curved face
        /// is judged by that one point only.
        /// </summary>
        public static List<Face> GetFacesFromSolidByMinNormal(Solid solid, double minZValueOfNormal, bool equality = false)
        {
            FaceArray fArray = solid.Faces;
            List<Face> faceList = new List<Face>();
            List<Face> facesToReturn = new List<Face>();

            foreach (Face face in fArray)
            {
                faceList.Add(face);
            }
            if (!equality)
            {
                facesToReturn = faceList.Where(it => it.ComputeNormal(new UV(0.5, 0.5)).Z >= minZValueOfNormal).ToList();
            }
            if (equality)
            {
                facesToReturn = faceList.Where(it => it.ComputeNormal(new UV(0.5, 0.5)).Z == minZValueOfNormal).ToList();
            }

            return facesToReturn;
        }
    }
}
