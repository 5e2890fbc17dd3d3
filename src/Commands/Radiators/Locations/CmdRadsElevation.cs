/*
 * Checks that each radiator under a window sits at the expected height above its level and leaves
 * enough space below the wall top, and logs every radiator that fails. Exec builds the shared
 * RoomModelCollector.Collection only if it is still null, then maps each section to its floor
 * types, then runs the check. The check reads that map to choose the expected bottom height for
 * each room. It resets and updates the inherited NotValidCheckableCount and AllCheckableCount once
 * per window system. Heights come from the solid faces of each element that point up or down, and
 * wall points are moved between documents through StartCollector.Transforms.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using TELTAFEN.Enums;
using TELTAFEN.Extensions;
using TELTAFEN.Helpers;
using TELTAFEN.Helpers.Collector;
using TELTAFEN.Helpers.Geometry;
using TELTAFEN.Model;
using FloorType = TELTAFEN.Enums.FloorType;
using LogSenderLibrary;

namespace TELTAFEN.Commands.Radiators.Locations
{
    [Transaction(TransactionMode.Manual)]
    internal class CmdRadsElevation : TELTAFENCommand
    {
        private int FinishFloorThickness { get; } = 50;
        /// <summary>
        /// Expected bottom height in mm used when a room's floor type is neither First nor Typical.
        /// </summary>
        private int ProperRadiatorBottomElev { get; } = 150;
        private string PremisePartNumberPN = "ADSK_Номер помещения квартиры";
        /// <summary>
        /// Smallest allowed gap in mm between the radiator top and the wall top below the window; a
        /// smaller rounded gap fails.
        /// </summary>
        private int MinDistanceBetRadAndWind { get; } = 100;

        /// <summary>
        /// A window whose sill height in mm is at or below this value is not checked.
        /// </summary>
        private int MaxElevForWindowsOnFloor { get; } = 300;

        public CmdRadsElevation() : this("6. Расположение радиаторов. Высота расположения радиаторов относительно окна и стяжки",
            "Жилая часть", "1. Радиаторы отопления",
            $"Высота от плиты пола до низа радиатора должна быть такой, чтобы\nрасстояние от стяжки до низа радиатора было 150мм,\nподоконное пространство не менее 100мм") { }

        public CmdRadsElevation(string name, string groupName, string tabItemName, string description) : base(name, groupName, tabItemName, description) { }

        protected override bool Exec(UIDocument uiDoc, Document doc)
        {
            // The collection is static and shared, so it is built only when empty; a collection
            // left by an earlier command is reused as is.
            if (RoomModelCollector.Collection == null)
                RoomModelCollector.CollectRoomModelCollection(doc, false);
            var rooms = RoomModelCollector.Collection;
            var sectDic = GetSectionDictionary(rooms);
            var log = new LogModel(Description, "", "");
            bool result = CheckRadiatorsElevation(rooms, log, sectDic);
            AddLog(log);
            return result;
        }

        /// <summary>
        /// Builds a map from each section value to its floors, keyed by the floor-number parameter.
        /// The lowest floor is marked First and every other floor Typical. For example, floors 1, 2
        /// and 3 in one section give {1: First, 2: Typical, 3: Typical}. A null section value is
        /// grouped as the empty string.
        /// </summary>
        private Dictionary<string, Dictionary<double, FloorType>> GetSectionDictionary(List<RoomModel> rooms)
        {
            Dictionary<string, Dictionary<double, FloorType>> sectionDictionary = new Dictionary<string, Dictionary<double, FloorType>>();
            var sections = rooms.GroupBy(r => r.Room.LookupParameter("ADSK_Номер секции").AsString() ?? string.Empty).Select(s => s.Key)
                .ToList();
            foreach (string section in sections)
            {
                Dictionary<double, FloorType> floorTypes = new Dictionary<double, FloorType>();
                // Rooms with floor number 0 are left out, so they later resolve to FloorType.None.
                // Sorting by level elevation before GroupBy keeps the groups in order of first
                // appearance, which puts the lowest floor at index 0.
                var floors = rooms
                    .Where(r => (r.Room.LookupParameter("ADSK_Номер секции").AsString() ?? string.Empty) == section)
                    .Where(r => r.Room.LookupParameter("BRU_Этаж_Число").AsDouble() != 0)
                    .OrderBy(r => r.Room.Level.Elevation)
                    .GroupBy(r => r.Room.LookupParameter("BRU_Этаж_Число").AsDouble()).Select(s => s.Key).ToList();
                for (int i = 0; i < floors.Count; i++)
                {
                    if (i == 0) floorTypes.Add(floors[i], FloorType.First);
                    else floorTypes.Add(floors[i], FloorType.Typical);
                }
                sectionDictionary.Add(section, floorTypes);
            }
            return sectionDictionary;
        }

        private bool CheckRadiatorsElevation(List<RoomModel> rooms, LogModel log, Dictionary<string, Dictionary<double, FloorType>> sectDic)
        {
            // Stays false, so this value is returned only on the early exit below when there is
            // nothing to check.
            bool result = false;
            NotValidCheckableCount = 0;
            AllCheckableCount = 0;

            // Exits when there are no window systems at all or none of them has radiators.
            if (rooms.SelectMany(r => r.WindowSystems).SelectMany(w => w.Radiators).Count() == 0 || rooms.SelectMany(r => r.WindowSystems).ToList().Count == 0)
            {
                string logDataProject = "Отсутсвуют элементы для проверки";
                log.AddToLogProject(logDataProject);
                log.AddToLogReport(logDataProject);
                return result;
            }

            List<WindowSystemType> skipWinSys = new List<WindowSystemType>
            {
                WindowSystemType.NonCoaxialTwoRads,
                WindowSystemType.NonCoaxialOneRad,
                WindowSystemType.OneOrTwoRads,
            };

            // A window system is counted as checked once, no matter how many radiators it holds.
            foreach (var winsys in rooms.SelectMany(r => r.WindowSystems).ToList())
            {
                // A system with no windows or no radiators is skipped and not counted.
                if (winsys.Windows.Count() == 0 || winsys.Radiators.Count() == 0) continue;

                if (skipWinSys.Contains( winsys.Type)) continue;

                // Windows with a sill height of 300 mm or less are skipped. Only the first window
                // of the system is read.
                if (UnitUtils.ConvertFromInternalUnits(winsys.Windows[0].get_Parameter(BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM).AsDouble(),UnitTypeId.Millimeters) <= MaxElevForWindowsOnFloor) continue;

                var room = winsys.Parent;
                var floorType = GetFloorTypeForRoom(room, sectDic);
                // The expected bottom height follows the floor type: 390 for First, 350 for
                // Typical, else 150.
                var elev = GetElev(floorType);
                var radiators = winsys.Radiators;
                string premisePartNumber = winsys.Parent.LookupParameter(PremisePartNumberPN)?.AsString();
                // The transform of the document that holds the first window, matched by document
                // title; it is used below to carry the wall point out of that document.
                var transform = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == winsys.Windows.FirstOrDefault().Document.Title)?.Transform;
                foreach (var rad in radiators)
                {
                    try
                    {
                        // The inverse transform of the radiator's own document, used to bring the
                        // wall point into the radiator's coordinates.
                        var radTransform = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == rad.Document.Title)?.Transform.Inverse;
                        var radLevelElevation = UnitUtils.ConvertFromInternalUnits((rad.Document.GetElement(rad.LevelId) as Level).ProjectElevation, DisplayUnitType.DUT_MILLIMETERS);
                        // Downward faces make up the radiator bottom, and faces whose normal Z is
                        // at least 0.99 make up its top.
                        var radBottoms = rad.GetSolids().Select(it => GeometryHelper.GetFacesFromSolidByMaxNormal(it, -0.99))
                            .SelectMany(faceList => faceList.ToList()).ToList();
                        var radTops = rad.GetSolids().Select(it => GetFacesFromSolidByMinNormal(it, 0.99))
                            .SelectMany(faceList => faceList.ToList()).ToList();

                        // Of the matching faces, the one with the largest area gives the Z value,
                        // converted to mm.
                        var radBottomZ = UnitUtils.ConvertFromInternalUnits((radBottoms.FirstOrDefault(f => f.Area == radBottoms.Max(b => b.Area)) as PlanarFace).Origin.Z, DisplayUnitType.DUT_MILLIMETERS);
                        var radTopZ = UnitUtils.ConvertFromInternalUnits((radTops.FirstOrDefault(f => f.Area == radTops.Max(b => b.Area)) as PlanarFace).Origin.Z, DisplayUnitType.DUT_MILLIMETERS);

                        // Rounded to whole mm and compared exactly with the expected height. For
                        // example, a bottom at 3390.4 on a level at 3000 gives 390, which passes
                        // on a First floor.
                        var bottomHeight = Math.Round(radBottomZ - radLevelElevation);
                        if (bottomHeight != elev)
                        {
                            string logDataProject = $"В части помещения {premisePartNumber} id:{winsys.Parent.Id} высота от плиты до низа радиатора id:{rad.Id} {bottomHeight}мм." +
                                                      $" Стандартное значение {elev}мм";
                            string logDataReport = $"В части помещения {premisePartNumber} высота от плиты до низа радиатора {bottomHeight}мм." +
                                                     $" Стандартное значение {elev}мм";
                            log.AddToLogProject(logDataProject);
                            log.AddToLogReport(logDataReport);
                            AddFailureId(rad.Id);
                        }

                        // Uses the first solid in the wall geometry. A threshold of 1 keeps only
                        // faces whose normal points straight up, and the smallest of those is
                        // taken as the wall top.
                        var solid = winsys.BaseWall.get_Geometry(new Options()).Where(g => g is Solid).FirstOrDefault() as Solid;
                        var wallTops = GetFacesFromSolidByMinNormal(solid, 1);
                        var wallTopOrigin = (wallTops.FirstOrDefault(f => f.Area == wallTops.Min(b => b.Area)) as PlanarFace).Origin;
                        // The point is moved from the window's document into the radiator's
                        // coordinates, so its Z can be compared with radTopZ.
                        wallTopOrigin = transform.OfPoint(wallTopOrigin);
                        wallTopOrigin = radTransform.OfPoint(wallTopOrigin);
                        var wallTopZ =
                            UnitUtils.ConvertFromInternalUnits(wallTopOrigin.Z, DisplayUnitType.DUT_MILLIMETERS);

                        // For example, a wall top at 1000 and a radiator top at 920 give 80, which
                        // is below 100 and fails.
                        var sillSpace = Math.Round(wallTopZ - radTopZ);
                        if (sillSpace < MinDistanceBetRadAndWind)
                        {
                            string logDataProject = $"В части помещения {premisePartNumber} id:{winsys.Parent.Id} подоконное пространство {sillSpace}мм." +
                                                      $" Стандартное значение {MinDistanceBetRadAndWind}мм";
                            string logDataReport = $"В части помещения {premisePartNumber} подоконное пространство {sillSpace}мм." +
                                                     $" Стандартное значение {MinDistanceBetRadAndWind}мм";
                            log.AddToLogProject(logDataProject);
                            log.AddToLogReport(logDataReport);
                            AddFailureId(rad.Id);
                        }

                        // At the first failing radiator the system is counted as invalid once, and
                        // the remaining radiators of that system are not checked.
                        if (sillSpace<MinDistanceBetRadAndWind || bottomHeight !=elev)
                        {
                            NotValidCheckableCount++;
                            break;
                        }

                    }
                    catch (Exception e)
                    {
                        // A radiator that could not be measured fails its system rather than
                        // passing unchecked.
                        log.AddToLogProject($"В части помещения {premisePartNumber} id:{winsys.Parent.Id} радиатор id:{rad.Id} не проверен: {e.Message}");
                        // If any step of the measurement throws, for example when a face or level
                        // is missing, the radiator is logged and marked as failed.
                        log.AddToLogReport($"В части помещения {premisePartNumber} радиатор не проверен");
                        AddFailureId(rad.Id);
                        NotValidCheckableCount++;
                        break;
                    }
                    
                }
                // Counts every system that reaches this point, whether it passed or failed.
                AllCheckableCount++;
            }

            // The check passes only when no checked system failed.
            if (NotValidCheckableCount > 0) return false;
            return true;
        }

        private double GetElev(FloorType floorType)
        {
            // The values are in mm; a floor type other than First or Typical falls back to
            // ProperRadiatorBottomElev.
            if (floorType == FloorType.First) return 390;
            else if (floorType == FloorType.Typical) return 350;
            else return ProperRadiatorBottomElev;
        }

        /// <summary>
        /// Looks up the section first and then the floor number. A null room gives the empty
        /// section and floor 0, and floor 0 is never in the map, so the result is None.
        /// </summary>
        private FloorType GetFloorTypeForRoom(Element room, Dictionary<string, Dictionary<double, FloorType>> sectDic)
        {
            FloorType floorType;
            var sectNum = room?.LookupParameter("ADSK_Номер секции").AsString() ?? string.Empty;
            var floorNum = room?.LookupParameter("BRU_Этаж_Число").AsDouble() ?? 0;
            if (sectDic.TryGetValue(sectNum, out var flor) && flor.TryGetValue(floorNum, out floorType)) return floorType;
            else return FloorType.None;
        }

        /// <summary>
        /// Returns the faces whose normal at UV (0.5, 0.5) has a Z at least the threshold, or
        /// exactly equal to it when equality is true. A unit normal's Z cannot exceed 1, so a
        /// threshold of 1 keeps only faces that point straight up.
        /// </summary>
        public static List<Face> GetFacesFromSolidByMinNormal(Solid solid, double minZValueOfNormal, bool equality = false)
        {
            FaceArray faces = solid.Faces;
            List<Face> faceList = new List<Face>();
            List<Face> newFaceList = new List<Face>();
            foreach (Face f in faces)
            {
                faceList.Add(f);
            }
            if (!equality)
                newFaceList = faceList.Where(it =>
                it.ComputeNormal(new UV(0.5, 0.5)).Z >= minZValueOfNormal).ToList();
            if (equality)
                newFaceList = faceList.Where(it =>
                it.ComputeNormal(new UV(0.5, 0.5)).Z == minZValueOfNormal).ToList();
            return newFaceList;
        }
    }
}
