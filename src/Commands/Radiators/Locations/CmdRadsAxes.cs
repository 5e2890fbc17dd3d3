/*
 * Checks a Revit model for radiators whose body axis does not line up with the axis of a window,
 * or with the axis of the wall section between two windows. Exec fills the shared static
 * collectors if they are empty, then CheckAxesOfWindows walks the window systems of the collected
 * rooms, skips excluded types and low-sill windows, and sends each system to CheckCoaxial (one
 * window) or CheckBetweenWall (two windows). Both helpers move the window point and the radiator
 * centroid into one coordinate system with transforms matched by document title, drop Z, and
 * compare the window facing direction with the window-to-radiator vector. Failures record the
 * radiator id, add log lines and raise the base command's counters.
 */
using TELTAFEN.Model;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TELTAFEN.Helpers.Collector;
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Windows.Media.Media3D;
using TELTAFEN.Extensions;
using System.Linq;
using System.Drawing;
using TELTAFEN.Enums;

namespace TELTAFEN.Commands.Radiators.Locations
{
    [TransactionAttribute(TransactionMode.Manual)]
    class CmdRadsAxes : TELTAFENCommand
    {
        /// <summary>
        /// Sill height limit in millimetres: systems whose first window has a sill at or below 300
        /// mm are skipped.
        /// </summary>
        private int MaxElevForWindowsOnFloor { get; } = 300;
        private string PremisePartNumberPN { get; } = "ADSK_Номер помещения квартиры";

        public CmdRadsAxes() : this("7. Расположение радиаторов. Ось радиаторов соответствует оси окна", "Жилая часть", "1. Радиаторы отопления", "Ось тела радиатора совпадает с осью оконного проема, если окно не витраж и не балконная дверь.\n" +
                "Также ось радиатора совпадает с осью простенка между двумя стандартными оконными проемами")
        { }
        public CmdRadsAxes(string name, string groupName, string tabItemName, string description) : base(name, groupName, tabItemName, description) {}

        protected override bool Exec(UIDocument uiDoc, Document doc)
        {
            // The collectors hold static state shared across commands and are filled only when
            // still null. The helpers below need StartCollector.Transforms to be filled before
            // they run.
            if (StartCollector.Transforms == null) StartCollector.CollectAll(doc);
            if (RoomModelCollector.Collection == null) RoomModelCollector.CollectRoomModelCollection(doc, false);

            List<RoomModel> rooms = RoomModelCollector.Collection;

            LogModel log = new LogModel(this.Description, "", "");
            bool result = CheckAxesOfWindows(rooms, log);

            AddLog(log);

            return result;
        }

        private bool CheckAxesOfWindows(List<RoomModel> rooms, LogModel log)
        {
            bool result = false;

            // The counters live on the base command, so they are reset here before each run.
            this.NotValidCheckableCount = 0;
            this.AllCheckableCount = 0;

            int allRadiatorsCount = rooms
                .SelectMany(r => r.WindowSystems)
                .SelectMany(w => w.Radiators)
                .Count();

            // When there is nothing to check, the method writes a message to both logs and returns
            // false.
            if (allRadiatorsCount == 0 || rooms
                .SelectMany(r => r.WindowSystems)
                .ToList()
                .Count == 0)
            {
                string message = "Отсутсвуют элементы для проверки";
                log.AddToLogProject(message);
                log.AddToLogReport(message);

                return result;
            }

            // Systems of these types are excluded from the axis check.
            List <WindowSystemType> types = new List<WindowSystemType>()
            {
                WindowSystemType.NonCoaxialTwoRads,
                WindowSystemType.NonCoaxialOneRad,
                WindowSystemType.OneOrTwoRads,
            };

            List<WindowSystem> winSysWithWindows = rooms
                .SelectMany(r => r.WindowSystems)
                .ToList();

            foreach (WindowSystem winsys in winSysWithWindows)
            {
                if (winsys.Windows.Count == 0 || winsys.Radiators.Count == 0) continue;
                if (types.Contains(winsys.Type)) continue;
                // Only the first window's sill height is read. It is converted from internal units
                // to millimetres, so 250 mm is skipped and 800 mm is checked.
                if (UnitUtils.ConvertFromInternalUnits(winsys.Windows[0].get_Parameter(BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM).AsDouble(), UnitTypeId.Millimeters) <= MaxElevForWindowsOnFloor) continue;
                int radCount = winsys.Radiators.Count;
                int winCount = winsys.Windows.Count;

                if (radCount == 0 && winCount != 0) continue;
                // Systems with three or more windows go through neither branch. They still add to
                // AllCheckableCount below, but they can never fail.
                if (winCount == 1)
                {
                    bool isCoaxial = CheckCoaxial(winsys, log);
                    // Only the first radiator of the system is tested. The failure counter rises
                    // only when AddFailureId returns true.
                    if (!isCoaxial) if (this.AddFailureId(winsys.Radiators[0].Id)) this.NotValidCheckableCount++;
                }
                else if (winCount == 2)
                {
                    bool isOnWallAxis = CheckBetweenWall(winsys, log);
                    if (!isOnWallAxis) if (this.AddFailureId(winsys.Radiators[0].Id)) this.NotValidCheckableCount++;
                }
                this.AllCheckableCount++;
            }
            // The check passes only when no radiator was recorded as a failure.
            if (this.NotValidCheckableCount > 0) result = false; else result = true;
            return result;
        }

        private bool CheckBetweenWall(WindowSystem winsys, LogModel log)
        {
            // The null-conditional gives a null part number in the messages if the parameter is
            // missing on the parent.
            string premisePartNumber = winsys.Parent.LookupParameter(PremisePartNumberPN)?.AsString();
            FamilyInstance rad = winsys.Radiators[0];
            // The transform is chosen by matching document titles. It is null when no collected
            // entry has the radiator's title.
            Transform radTransform = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == rad.Document.Title)?.Transform;

            Transform winTransform = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == winsys.Windows.FirstOrDefault()?.Document?.Title)?.Transform;

            XYZ point0 = ((winsys.Windows[0].Location as LocationPoint).Point);
            XYZ point1 = ((winsys.Windows[1].Location as LocationPoint).Point);

            // Evaluate with normalized parameter 0.5 gives the midpoint between the two window
            // location points, which marks the wall-section axis.
            XYZ pointWindow = Line.CreateBound(point0, point1).Evaluate(0.5, true);

            pointWindow = winTransform.OfPoint(pointWindow);
            // Z is dropped so that only the plan offset counts, not the height difference between
            // window and radiator.
            pointWindow = new XYZ(pointWindow.X, pointWindow.Y, 0);

            // The radiator's position is the centroid of the solid returned by GetMaxSolid, not
            // its insertion point.
            XYZ pointRadiator = winsys.Radiators[0].GetMaxSolid().ComputeCentroid();
            
            pointRadiator = radTransform.OfPoint(pointRadiator);
            XYZ orientation = winsys.Windows[0].FacingOrientation;
            pointRadiator = new XYZ(pointRadiator.X, pointRadiator.Y, 0);

            XYZ vector = pointWindow - pointRadiator;

            // AngleTo returns radians from 0 to π. Dividing by 0.0175, about one degree in
            // radians, and rounding gives whole degrees.
            double angle = orientation.AngleTo(vector);
            angle = Math.Round(angle / 0.0175, 0);

            // Only exactly 0 or 180 after rounding passes, which means a deviation below about 0.5
            // degrees. For example, 0.01 rad becomes 0.57, which rounds to 1 and fails.
            if (angle == 0 || angle == 180) return true;
            else 
            {
                string logProjectMessage = $"В части помещения {premisePartNumber} id:{winsys.Parent.Id} ось радиатора id:{rad.Id} не совпадает с осью простенка между двумя оконными проемами";
                string logReportMessage = $"В части помещения {premisePartNumber} ось радиатора не совпадает с осью простенка между двумя оконными проемами";
                log.AddToLogProject(logProjectMessage);
                log.AddToLogReport(logReportMessage);
                return false;
            }

        }

        private bool CheckCoaxial(WindowSystem winsys, LogModel log)
        {
            string premisePartNumber = winsys.Parent.LookupParameter(PremisePartNumberPN)?.AsString();
            FamilyInstance rad = winsys.Radiators[0];
            Transform radTransform = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == rad.Document.Title)?.Transform;
            Transform winTransform = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == winsys.Windows.FirstOrDefault()?.Document.Title)?.Transform;
            XYZ pointWindow = ((winsys.Windows[0].Location as LocationPoint).Point);
            pointWindow = winTransform.OfPoint(pointWindow);
            XYZ pointRadiator = winsys.Radiators[0].GetMaxSolid().ComputeCentroid();
            pointRadiator = radTransform.OfPoint(pointRadiator);
            XYZ orientation = winsys.Windows[0].FacingOrientation;
            pointWindow = new XYZ(pointWindow.X, pointWindow.Y, 0);
            pointRadiator = new XYZ(pointRadiator.X, pointRadiator.Y, 0);
            XYZ vector = pointWindow - pointRadiator;

            double angle = orientation.AngleTo(vector);

            angle = Math.Round(angle / 0.0175, 0);

            // This check allows ten degrees. The allowed sideways offset grows with distance from
            // the window: with the radiator 1 m from the window point, a 0.15 m offset gives atan
            // 0.149 rad, which is 8.5 and rounds to 9, a pass; a 0.2 m offset gives 0.197 rad,
            // which is 11.3 and rounds to 11, a fail.
            if ((angle <= 10) || (angle >= 170)) return true;
            else 
            {
                string logProjectMessage = $"В части помещения {premisePartNumber} id:{winsys.Parent.Id} ось радиатора id:{rad.Id} не совпадает с осью оконного проема";
                string logReportMessage = $"В части помещения {premisePartNumber} ось радиатора не совпадает с осью оконного проема";
                log.AddToLogProject(logProjectMessage);
                log.AddToLogReport(logReportMessage);
                return false; 
            };
        }
        private List<WindowSystem> CollectSystems(List<RoomModel> rooms)
        {
            // This list also excludes WithoutWinAndRad, unlike the list in CheckAxesOfWindows.
            List<WindowSystemType> types = new List<WindowSystemType>()
            {
                WindowSystemType.NonCoaxialTwoRads,
                WindowSystemType.NonCoaxialOneRad,
                WindowSystemType.OneOrTwoRads,
                WindowSystemType.WithoutWinAndRad,
            };

            // The sill filter here applies to every window of a system, not just the first.
            var windows = rooms
                 .SelectMany(room => room.WindowSystems)
                 .Where(sys => !types.Contains(sys.Type))
                 .SelectMany(winsys => winsys.Windows)
                 .Where(it => UnitUtils.ConvertFromInternalUnits(it.get_Parameter(BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM).AsDouble(), DisplayUnitType.DUT_MILLIMETERS) > MaxElevForWindowsOnFloor)
                 .ToList()
                 ;
            List<WindowSystem> winSysWithWindows = new List<WindowSystem>();
            List<WindowSystem> allSystems = rooms
                .SelectMany(room => room.WindowSystems)
                .ToList();
            // Each qualifying window is mapped back to the first system that contains it. A system
            // with two qualifying windows is therefore added twice.
            foreach (FamilyInstance window in windows)
            {
                WindowSystem sys = allSystems
                    .Where(s => s.Windows.Contains(window))
                    .FirstOrDefault();
                winSysWithWindows.Add(sys);
            }

            return winSysWithWindows;
        }
    }
}
