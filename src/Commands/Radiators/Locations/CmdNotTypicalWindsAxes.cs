/*
 * Checks the clearances of radiators beside floor-level windows and balcony blocks in the cached
 * room models, logging each failure. Exec reads the static room cache, keeps the window systems
 * that have at least one window whose elevation is at most 300 mm, and passes them to
 * CheckSystems. For each system, CheckSystems logs a missing radiator or runs two geometric probes
 * per radiator. The first probe looks for a room-boundary wall within 99 mm of either end of the
 * radiator, and the second for an opening reveal within 99 mm of the radiator's length. Both
 * probes rely on StartCollector.Transforms, matched by document title, to move geometry between
 * linked documents and the host.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using TELTAFEN.Commands;
using TELTAFEN.Model;
using TELTAFEN.Extensions;
using TELTAFEN.Helpers.Collector;
using TELTAFEN.Helpers.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Group = Autodesk.Revit.DB.Group;

namespace TELTAFEN.Commands.Radiators.Locations
{
    [Transaction(TransactionMode.Manual)]
    class CmdNotTypicalWindsAxes : TELTAFENCommand
    {
        /// <summary>
        /// Threshold in millimetres: a window whose instance elevation, converted from internal
        /// units, is at or below 300 counts as a floor window.
        /// </summary>
        private int MaxElevForWindowsOnFloor { get; } = 300;
        string PremisePartNumberPN { get; } = "ADSK_Номер помещения квартиры";
        /// <summary>
        /// Required clearance in millimetres. The probes use 99 mm (MinDistToRads - 1), so a face
        /// exactly 100 mm away is not hit and passes.
        /// </summary>
        int MinDistToRads { get; } = 100;

        /// <summary>
        /// Supplies the command's name, group, tab and description; the description also heads the
        /// log created in Exec.
        /// </summary>
        public CmdNotTypicalWindsAxes() : this("8. Расположение радиаторов. Расположение радиаторов у окон в пол и балконных блоков", "Жилая часть", "1. Радиаторы отопления", "Если окно не стандартное - минимально от проема до радиатора 100 мм, а от стены до радиатора минимально 100 мм") { }

        public CmdNotTypicalWindsAxes(string name, string groupName, string tabItemName, string description) : base(name, groupName, tabItemName, description)
        {
        }

        protected override bool Exec(UIDocument uiDoc, Document doc)
        {
            // The room cache is shared static state. It is built only when missing, so later runs
            // reuse the rooms collected earlier.
            if (RoomModelCollector.Collection == null)
                RoomModelCollector.CollectRoomModelCollection(doc, false);

            List<RoomModel> collection = RoomModelCollector.Collection;
            var winSystemsOnFloor = GetWinsystemsOnFloor(collection);
            var log = new LogModel(Description, "", "");
            bool res = CheckSystems(winSystemsOnFloor, log);
            // The log is added even when nothing was found, so the "no elements to check" notice
            // still reaches the user.
            AddLog(log);
            return res;
        }

        private List<WindowSystem> GetWinsystemsOnFloor(List<RoomModel> rooms)
        {
            // A whole window system is kept when any one of its windows passes the elevation test,
            // so other windows in it are not tested.
            var winSystems = rooms.SelectMany(room => room.WindowSystems).Where(ws => ws.Windows.Any(IsWindowOnFloor)).ToList();
            return winSystems;
        }

        /// <summary>
        /// Returns true only when no system failed. With an empty input it logs a notice and
        /// returns false, so an empty run counts as a failed check.
        /// </summary>
        private bool CheckSystems(List<WindowSystem> winSystemsOnFloor, LogModel log)
        {
            bool res = false;
            NotValidCheckableCount = 0;

            if (winSystemsOnFloor.Count == 0)
            {
                var logMessage = "Отсутсвуют элементы для проверки";
                log.AddToLogProject(logMessage);
                log.AddToLogReport(logMessage);
                return res;
            }

            foreach (var ws in winSystemsOnFloor)
            {
                // Empty if the parent element lacks the apartment room-number parameter.
                var partNumber = ws.Parent.LookupParameter(PremisePartNumberPN)?.AsString();

                // A system without radiators counts once as checked and once as failed, and is
                // then skipped; no failure id is added because there is no radiator element.
                if (ws.Radiators.Count == 0)
                {
                    var logProjectMessage = $"В части помещения {partNumber} id:{ws.Parent.Id.IntegerValue} отсутствует радиатор у окна в пол";
                    var logReportMessage = $"В части помещения {partNumber} отсутствует радиатор у окна в пол";
                    AllCheckableCount++;
                    log.AddToLogProject(logProjectMessage);
                    log.AddToLogReport(logReportMessage);
                    NotValidCheckableCount++;
                    continue;
                }

                // Only the first window's orientations are used for every radiator in the system.
                var windFacingOrient = ws.Windows[0].FacingOrientation;
                var windHandOrient = ws.Windows[0].HandOrientation;
                var winPoint = (ws.Windows[0].Location as LocationPoint).Point;
                winPoint = new XYZ(winPoint.X, winPoint.Y, 0);
                foreach (var rad in ws.Radiators)
                {
                    // Both checks run for each radiator, so a single radiator can log both the
                    // wall and the opening message.
                    bool distBetweenRadAndWallResult = CheckDistBetweenRadAndRoomWalls(ws, rad, windHandOrient, log);
                    if (distBetweenRadAndWallResult == false)
                    {
                        var logProjMessage = $"В части помещения {partNumber} id:{ws.Parent.Id} " +
                            $"расстояние от стены до радиатора id:{rad.Id} меньше стандартного значения {MinDistToRads}мм";

                        var logRepMessage = $"В части помещения {partNumber} расстояние от стены до радиатора меньше стандартного значения - {MinDistToRads}мм";

                        log.AddToLogProject(logProjMessage);
                        log.AddToLogReport(logRepMessage);
                        this.AddFailureId(rad.Id);
                    }

                    bool distBetweenRadAndWindResult = CheckDistBetweenRadAndWind(ws.BaseWall, rad, windFacingOrient, windHandOrient, log);
                    if (distBetweenRadAndWindResult == false)
                    {
                        var logProjMessage = $"В части помещения {partNumber} id:{ws.Parent.Id} " +
                            $"расстояние от проема до радиатора id:{rad.Id} меньше стандартного значения {MinDistToRads}мм";

                        var logRepMessage = $"В части помещения {partNumber} расстояние от проема до радиатора меньше стандартного значения {MinDistToRads}мм";

                        log.AddToLogProject(logProjMessage);
                        log.AddToLogReport(logRepMessage);
                        this.AddFailureId(rad.Id);
                    }

                    // The first failing radiator marks the system as failed once and stops the
                    // loop, so later radiators in that system are neither checked nor logged.
                    if (distBetweenRadAndWallResult == false | distBetweenRadAndWindResult == false)
                    {
                        NotValidCheckableCount++;
                        break;
                    }

                }
                AllCheckableCount++;
            }
            // Example: three systems with one failure leave NotValidCheckableCount at 1, so the
            // result is false.
            return NotValidCheckableCount <= 0;
        }

        /// <summary>
        /// Returns false when a 99 mm probe from either end face of the radiator enters the solid
        /// of any wall that bounds the room. The probe is built in the radiator's document, moved
        /// to the host with radTransform, and then into the room's document with the inverse room
        /// transform, where the wall solids live.
        /// </summary>
        private bool CheckDistBetweenRadAndRoomWalls(WindowSystem winsys, FamilyInstance rad, XYZ handOrient, LogModel log)
        {

            Room room = winsys.Parent as Room;
            Document doc = winsys.Parent.Document;


            List<Curve> baseWallCurve = new List<Curve>();
            List<Element> elems = new List<Element>();
            // All boundary loops are scanned, inner ones included. Segments are resolved in the
            // room's document, and only those whose element is a Wall contribute a solid.
            IList<IList<BoundarySegment>> segments = room.GetBoundarySegments(new SpatialElementBoundaryOptions());

            foreach (var loops in segments)
            {
                foreach (var seg in loops)
                {
                    try
                    {
                        var e = doc.GetElement(seg.ElementId);
                        if (e is Wall)
                        {
                            baseWallCurve.Add(seg.GetCurve());
                            elems.Add(e);
                        }
                    }
                    catch (Exception) { }
                }
            }

            // Transforms are matched by document title, so two documents sharing a title resolve
            // to whichever entry comes first.
            var radTransform = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == rad.Document.Title)?.Transform;
            var roomTransform = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == room.Document.Title)?.Transform;
            var inverseRoomTransform = roomTransform.Inverse;

            List<Face> radiatorSideFaces = null;
            List<Solid> solids = null;

            // The solid with the largest surface area is taken as the radiator body; on a tie the
            // first such solid wins.
            Solid radiatorSolid = rad.GetSolids().FirstOrDefault(sol => sol.SurfaceArea == rad.GetSolids().Max(s => s.SurfaceArea));

            // Only planar faces whose normal matches or opposes the window's hand orientation are
            // kept, so the probes run along the wall from the radiator's ends.
            radiatorSideFaces = radiatorSolid.GetFacesFromSolidByMinNormal(-0.01).Where(f =>
            {
                if ((f as PlanarFace) != null)
                    return (f as PlanarFace).FaceNormal.IsInverse(handOrient) || (f as PlanarFace).FaceNormal.IsEqual(handOrient, 5);
                else
                    return false;
            }).ToList();
            // Each wall contributes only the first solid in its geometry. A wall without one
            // yields null, which throws inside the try below and is skipped.
            solids = elems.Select(w => w.get_Geometry(new Options()).Where(g => g is Solid).Cast<Solid>().FirstOrDefault()).ToList();

            foreach (Face face in radiatorSideFaces)
            {
                var radFacePoint = (face as PlanarFace).Origin;
                var radFaceNormal = (face as PlanarFace).FaceNormal;

                // Example: 100 − 1 = 99 mm is about 0.3248 ft in internal units, so the probe
                // reaches 99 mm outward from the face origin along its normal.
                var shiftVec = radFaceNormal * UnitUtils.ConvertToInternalUnits(MinDistToRads - 1, UnitTypeId.Millimeters);
                var pointShiftedFromFace = radFacePoint.Add(shiftVec);
                var line = Line.CreateBound(radFacePoint, pointShiftedFromFace);
                // The order matters: the first transform takes the line from the radiator's
                // document to the host, and the inverse takes it into the room's document.
                // Dropping either step leaves the probe in different coordinates from the wall
                // solids.
                line = (Line)line.CreateTransformed(radTransform);
                line = (Line)line.CreateTransformed(inverseRoomTransform);

                foreach (Solid wallSolid in solids)
                {
                    try
                    {
                        // A wall solid whose centroid can't be computed is skipped by the catch.
                        var centroid = wallSolid.ComputeCentroid();
                        SolidCurveIntersection sci = wallSolid.IntersectWithCurve(line, new SolidCurveIntersectionOptions());

                        // Any intersection segment means a wall lies within 99 mm of that radiator
                        // end.
                        if (sci.SegmentCount != 0)
                        {
                            return false;
                        }
                    }
                    catch (Exception) { }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false when a probe line, set 99 mm in from a reveal face of the wall opening,
        /// crosses the segment joining the radiator's two end faces. Both lines are moved to host
        /// coordinates and passed through LiftToZero before they are intersected.
        /// </summary>
        private bool CheckDistBetweenRadAndWind(Wall wall, FamilyInstance rad, XYZ faceWindOrient, XYZ handWindOrient, LogModel log)
        {
            var wallSolid = wall.get_Geometry(new Options()).Where(g => g is Solid).Cast<Solid>().FirstOrDefault();

            var radTransform = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == rad.Document.Title)?.Transform;
            var wallTransform = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == wall.Document.Title)?.Transform;

            // Wall faces whose normal matches or opposes the window's hand orientation are kept:
            // these are the opening reveals and the wall ends.
            List<Face> windowWallFaces = wallSolid.GetFacesFromSolidByMinNormal().Where(f => (f as PlanarFace).FaceNormal.IsInverse(handWindOrient) || (f as PlanarFace).FaceNormal.IsEqual(handWindOrient, 5)).ToList();
            // Dropping the faces with the largest area is meant to leave only the reveal faces of
            // the wall opening and skip the long wall ends. When every candidate face has the same
            // area, as with only the reveals of a wall joined at its ends, all of them are kept.
            if (windowWallFaces.Select(f => f.Area).Distinct().Count() > 1)
                windowWallFaces = windowWallFaces.Where(f => f.Area != windowWallFaces.Max(face => face.Area)).ToList();

            List<Solid> solids = rad.GetSolids();
            // The radiator body is chosen here by largest volume, not by surface area as in the
            // wall-clearance check.
            Solid radiatorSolid = solids.FirstOrDefault(s => s.Volume == solids.Max(sol => sol.Volume));

            var radSideFacesWithParalelFacesOnWallAndWinSys = radiatorSolid.GetFacesFromSolidByMinNormal(-0.01).Where(f =>
            {
                if ((f as PlanarFace) != null)
                    return (f as PlanarFace).FaceNormal.IsInverse(handWindOrient) || (f as PlanarFace).FaceNormal.IsEqual(handWindOrient, 5);
                else
                    return false;
            }).ToList();

            // The two largest matching faces are taken as the radiator's ends. With fewer than
            // two, the method returns false, and the caller logs that as an opening-clearance
            // failure.
            if (radSideFacesWithParalelFacesOnWallAndWinSys.Count >= 2)
                radSideFacesWithParalelFacesOnWallAndWinSys = radSideFacesWithParalelFacesOnWallAndWinSys
               .OrderByDescending(f => f.Area)
               .Take(2).ToList();
            else
                return false;

            Curve connLine = null;
            try
            {
                // The connecting line joins the origins of the two end faces, so it spans the
                // radiator's length along the wall.
                var from = (radSideFacesWithParalelFacesOnWallAndWinSys.FirstOrDefault() as PlanarFace)?.Origin;
                var to = (radSideFacesWithParalelFacesOnWallAndWinSys.LastOrDefault() as PlanarFace)?.Origin;
                connLine = Line.CreateBound(from, to);
                connLine = connLine.CreateTransformed(radTransform);
                connLine = connLine.LiftToZero();

            }
            catch
            {
                // When CreateBound throws, connLine stays null and the check fails. When a later
                // step throws, the last line already assigned is used.
                if (connLine == null)
                    return false;
            }

            foreach (Face windFace in windowWallFaces)
            {
                var faceOrigin = (windFace as PlanarFace).Origin;
                var faceNormal = (windFace as PlanarFace).FaceNormal;

                // From the reveal's origin, the point steps 99 mm against the face normal. A 2000
                // mm line is then drawn through it, 1000 mm each way along the window's facing
                // orientation, so it cuts across the radiator's line whenever a radiator end lies
                // within 99 mm of the reveal.
                var shiftVec = -faceNormal * UnitUtils.ConvertToInternalUnits(MinDistToRads - 1, UnitTypeId.Millimeters);
                var pointShiftedFromWindow = faceOrigin.Add(shiftVec);

                shiftVec = faceWindOrient * UnitUtils.ConvertToInternalUnits(1000, UnitTypeId.Millimeters);
                var probeStart = pointShiftedFromWindow.Add(shiftVec);

                shiftVec = -faceWindOrient * UnitUtils.ConvertToInternalUnits(1000, UnitTypeId.Millimeters);
                var probeEnd = pointShiftedFromWindow.Add(shiftVec);

                Curve line = Line.CreateBound(probeStart, probeEnd);
                line = line.CreateTransformed(wallTransform);
                line = line.LiftToZero();

                foreach (var rad_s in solids)
                {
                    var result = line.Intersect(connLine, out IntersectionResultArray intr);
                    // An Overlap result from Curve.Intersect means the two lines cross, so the
                    // radiator is too close to the opening.
                    if (result == SetComparisonResult.Overlap)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Probes 99 mm from the radiator faces that lie along the window's facing orientation into
        /// a single given wall solid. No document transform is applied, so the radiator and the
        /// wall are compared in the radiator's own coordinates.
        /// </summary>
        private bool CheckDistBetweenRadAndWall(Solid wallSolid, FamilyInstance rad, XYZ faceWindOrient, LogModel log)
        {
            var solids = rad.GetSolids();
            Solid radiatorSolid = solids.FirstOrDefault(sol => sol.SurfaceArea == solids.Max(s => s.SurfaceArea));

            List<Face> radiatorSideFaces = radiatorSolid.GetFacesFromSolidByMinNormal().Where(f => (f as PlanarFace).FaceNormal.IsInverse(faceWindOrient) || (f as PlanarFace).FaceNormal.IsEqual(faceWindOrient, 5)).ToList();

            foreach (Face face in radiatorSideFaces)
            {
                var radFacePoint = (face as PlanarFace).Origin;
                var radFaceNormal = (face as PlanarFace).FaceNormal;

                var shiftVec = radFaceNormal * UnitUtils.ConvertToInternalUnits(MinDistToRads - 1, DisplayUnitType.DUT_MILLIMETERS);
                var pointShiftedFromFace = radFacePoint.Add(shiftVec);
                var line = Line.CreateBound(radFacePoint, pointShiftedFromFace);

                SolidCurveIntersection sci = wallSolid.IntersectWithCurve(line, new SolidCurveIntersectionOptions());

                if (sci.SegmentCount != 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// For each given window, adds the first system that contains it. A window found in no
        /// system adds null, and a system holding two such windows is added twice.
        /// </summary>
        private List<WindowSystem> GetWindowSystemsOnFloor(List<RoomModel> rooms, List<FamilyInstance> windowsOnFloor)
        {
            List<WindowSystem> winSystemsOnFloor = new List<WindowSystem>();

            var winSystems = rooms.SelectMany(room => room.WindowSystems).ToList();
            WindowSystem winsys;
            foreach (var window in windowsOnFloor)
            {
                winsys = winSystems.Where(sys => sys.Windows.Contains(window)).FirstOrDefault();
                winSystemsOnFloor.Add(winsys);
            }
            return winSystemsOnFloor;
        }

        private List<FamilyInstance> GetWindowsOnFloor(List<RoomModel> collection)
        {
            // Flattens the windows of every system in every room and keeps those at or below the
            // floor-window elevation.
            var windows = collection.SelectMany(room => room.WindowSystems).SelectMany(winsys => winsys.Windows).Where(IsFloorWindow).ToList();
            return windows;
        }

        /// <summary>
        /// Example: an elevation of 0.98425 ft converts to 300 mm and passes because the test is
        /// inclusive; 301 mm fails.
        /// </summary>
        bool IsWindowOnFloor(FamilyInstance w) => UnitUtils.ConvertFromInternalUnits(w.get_Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM).AsDouble(), UnitTypeId.Millimeters) <= MaxElevForWindowsOnFloor;
        /// <summary>
        /// Applies the same elevation test as IsWindowOnFloor and is used by GetWindowsOnFloor.
        /// </summary>
        bool IsFloorWindow(FamilyInstance it) => UnitUtils.ConvertFromInternalUnits(it.get_Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM).AsDouble(), UnitTypeId.Millimeters) <= MaxElevForWindowsOnFloor;
    }
}
