/*
 * Checks a Revit model, including its loaded links, for windows on both sides of an arch. Exec
 * gathers windows that are not nested in another family, and floor slabs whose type name contains
 * "плита". It takes the first slab tagged "Арка" and lofts its selected faces into one union
 * solid. Shifting that solid both ways along the normal of its largest vertical face yields two
 * strips, one for each side of the arch. Each window is probed with a 2 m line, and the check
 * passes only if every strip is hit by some window.
 */
using TELTAFEN.Helpers;
using TELTAFEN.Helpers.Collector;
using TELTAFEN.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Data;
using System.Windows.Media;
using Transform = Autodesk.Revit.DB.Transform;
using TELTAFEN.Windows;
using System.Windows;
using TELTAFEN.Helpers.Geometry;

namespace TELTAFEN.Commands.Other.Arch
{
    [Transaction(TransactionMode.Manual)]
    class CmdWindowsToArch : TELTAFENCommand
    {
        /// <summary>
        /// Parameterless constructor that supplies the check's fixed display name, group, tab and
        /// description to the base command.
        /// </summary>
        public CmdWindowsToArch() : this(
            "1. Наличие окон в арке",
            "Прочее",
            "4. Прочее",
            "В арке необходимо наличие окон с обеих сторон")
        { }
        /// <summary>
        /// Passes the display metadata straight to the TELTAFENCommand base.
        /// </summary>
        public CmdWindowsToArch(string name, string groupName, string tabItemName, string description)
            : base(name, groupName, tabItemName, description) { }

        protected override bool Exec(UIDocument uiDoc, Document doc)
        {
            // The transforms are collected lazily on the first run. Both window lines and arch
            // edges are later looked up in this list by document title, so it must be filled
            // before either step.
            if (StartCollector.Transforms is null)
                StartCollector.CollectAll(doc);

            LogModel logModel = new LogModel("В арке необходимо наличие окон с обеих сторон", "", "");
            var windows = CollectAllWindows(doc);
            var floors = CollectAllFloors(doc);
            var archSolids = GetArchSolids(floors, doc);

            // The result of the check is returned from Exec, and the log is recorded whether or
            // not the check passed.
            var isValid = CheckWindowsInArch(windows, archSolids, logModel);
            AddLog(logModel);

            return isValid;
        }

        /// <summary>
        /// Counts how many arch strips are hit by at least one window's probe line. It then sets
        /// the base counters and log messages for one of four outcomes: no arch, no windows, one
        /// side missing, or valid.
        /// </summary>
        private bool CheckWindowsInArch(List<FamilyInstance> windows, List<Solid> archSolids, LogModel log)
        {
            bool isValid = false;
            int checkCount = 0;
            int validCount = 0;

            foreach (var solid in archSolids)
            {
                foreach (var window in windows)
                {
                    // The same title-based lookup is used for the arch edges in GetArchSolids, so
                    // the probe line and the strips are compared in the same coordinates.
                    var transform = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == window.Document.Title)?.Transform;

                    var location = window.Location as LocationPoint;
                    var startPoint = location?.Point;
                    // A window without a point location cannot be probed and is skipped.
                    if (startPoint is null)
                        continue;
                    // One metre is converted to internal units (feet). The line therefore runs 1 m
                    // in front of and 1 m behind the insertion point, 2 m in total, so it crosses
                    // a strip on either side of the window.
                    var offset = window.FacingOrientation * UnitUtils.ConvertToInternalUnits(1, DisplayUnitType.DUT_METERS);
                    var frontEnd = startPoint.Add(offset);
                    offset = -window.FacingOrientation * UnitUtils.ConvertToInternalUnits(1, DisplayUnitType.DUT_METERS);
                    var backEnd = startPoint.Add(offset);
                    var line = Line.CreateBound(backEnd, frontEnd);
                    line = (Line)line.CreateTransformed(transform);
                    try
                    {
                        // Any exception from the intersection is swallowed, so that window simply
                        // counts as a miss.
                        var intersectResult = solid.IntersectWithCurve(line, new SolidCurveIntersectionOptions());
                        if(intersectResult.SegmentCount != 0)
                        {
                            // Counts strips, not windows. The break stops at the first hit, so
                            // checkCount never exceeds archSolids.Count. With two strips it is 0,
                            // 1 or 2.
                            checkCount ++;
                            break;
                        }
                    } catch(Exception)
                    {

                    }

                }
            }

            // An empty list comes from GetArchSolids when no slab carries the "Арка" value.
            // Nothing is then counted as checkable.
            if (archSolids == null || (archSolids?.Count() == 0))
            {
                AllCheckableCount = 0;
                NotValidCheckableCount = 0;
                const string message = "Не найдены арка";
                log.AddToLogProject(message);
                log.AddToLogReport(message);
            }

            else if(checkCount == 0)
            {
                AllCheckableCount = 1;
                NotValidCheckableCount = 1;
                const string message = "Не найдены окна в арке";
                log.AddToLogProject(message);
                log.AddToLogReport(message);
            }

            else if (checkCount < archSolids.Count)
            {
                AllCheckableCount = 1;
                NotValidCheckableCount = 1;
                const string message = "Не найдены окна слева/справа от арки";
                log.AddToLogProject(message);
                log.AddToLogReport(message);
            }
            else
            {
                // Every strip was hit by a window, so there is one checkable item and no invalid
                // ones.
                AllCheckableCount = 1;
                NotValidCheckableCount = 0;
                isValid = true;
            }

            return isValid;
        }

        /// <summary>
        /// Builds the arch volume from the first slab whose ADSK_Группирование equals "Арка". Only
        /// the first solid of that slab is used.
        /// </summary>
        private List<Solid> GetArchSolids(List<Element> plates, Document doc = null)
        {
            Solid unionSolid = null;
            
            var archFloor = plates.Where(it => it?.LookupParameter("ADSK_Группирование")?.AsString() == "Арка").FirstOrDefault();
            if (archFloor == null)
                return new List<Solid>();
            var solids = archFloor.GetSolid();
            // Faces are taken through the helper with threshold 0.8, so only faces that meet that
            // normal limit are lofted.
            var upperFaces = solids.FirstOrDefault().GetFacesFromSolidByMinNormal(0.8, false);
            var transform = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == archFloor.Document.Title)?.Transform;

            foreach (var face in upperFaces)
            {
                var edges = face.GetCurveListFromFace();
                edges = TransformCurveList(edges, transform);

                // A face whose edges cannot be ordered into a closed loop is skipped rather than
                // failing the whole check.
                try
                {
                    edges = GeometryHelper.OrderForLoop(edges);
                }
                catch (Exception)
                {

                    continue;
                }

                // Each face loop is lofted by 4200 (in the helper's units), and the lofts are
                // merged into one solid by Boolean union.
                double loftingZOffset = 4200;
                var solid = GeometryHelper.CreateLoftingSolidByCurveList(edges, loftingZOffset);
                if (unionSolid is null)
                    unionSolid = solid;
                else
                {
                    unionSolid = BooleanOperationsUtils.ExecuteBooleanOperation(unionSolid, solid, BooleanOperationsType.Union);

                }
            }
            // The shift is given in millimetres and converted in CreateRightLeftSolids.
            var moveByMM = 500;
            var rightLeftSolids = CreateRightLeftSolids(unionSolid, moveByMM);
            return rightLeftSolids;
        }

        /// <summary>
        /// Returns new transformed copies of the curves, leaving the input list unchanged.
        /// </summary>
        private List<Curve> TransformCurveList(List<Curve> edges, Transform transfToLocalPoint)
        {
            List<Curve> result = new List<Curve>();
            edges.ForEach(e => result.Add(e.CreateTransformed(transfToLocalPoint)));
            return result;
        }

        /// <summary>
        /// Returns two strips, each of thickness 2 × moveBy, that straddle the two opposite side
        /// faces. Example: take a solid 6000 mm wide along the normal and a shift of 500 mm. The
        /// right copy spans 500..6500 and the left copy spans −500..5500. rightStrip is then
        /// 5500..6500 and leftStrip is −500..500.
        /// </summary>
        public static List<Solid> CreateRightLeftSolids(Solid unionSolid, double moveBy)
        {

            var moveByFt = UnitUtils.ConvertToInternalUnits(moveBy, DisplayUnitType.DUT_MILLIMETERS);

            //Ищем боковую грань, для которой верно условие Z_нормали=0 и площадь которой равна площади самой большой боковой грани
            var faces = unionSolid.GetFacesFromSolidByMinNormal(0, false);
            // The normal is sampled at the face's mid UV, and its Z is rounded, so near-vertical
            // faces count as side faces.
            var sideFaces = faces.Where(it => Math.Round(it.ComputeNormal(new UV(0.5, 0.5)).Z) == 0).ToList();            
            // Rounded areas are compared so that the largest side face is found despite
            // floating-point noise. The first match wins on ties.
            var sideFace = sideFaces.Where(it => Math.Round(it.Area) == Math.Round(sideFaces.Max(face => face.Area))).FirstOrDefault();
            var vectorNormal = sideFace.ComputeNormal(new UV(0.5, 0.5));

            //Получаем нормаль грани, смещаем объекты в обе стороны и рассчитываем соответствующие разности
            var moveVector = vectorNormal * moveByFt;
            var moveVectorBack = vectorNormal * -moveByFt;

            var transform = Transform.CreateTranslation(moveVector);
            var transformBack = Transform.CreateTranslation(moveVectorBack);

            var solidRight = SolidUtils.CreateTransformed(unionSolid, transform);
            var solidLeft = SolidUtils.CreateTransformed(unionSolid, transformBack);

            // Difference order matters. Right minus left keeps the band around the far face, and
            // left minus right keeps the band around the near face.
            var rightStrip = BooleanOperationsUtils.ExecuteBooleanOperation(solidRight, solidLeft, BooleanOperationsType.Difference);
            var leftStrip = BooleanOperationsUtils.ExecuteBooleanOperation(solidLeft, solidRight, BooleanOperationsType.Difference);

            var resultSolids = new List<Solid>() { rightStrip, leftStrip };

            return resultSolids;
        }
        /// <summary>
        /// Gathers windows from the host and from every link whose document is loaded. Windows
        /// nested in another family (non-null SuperComponent) are dropped.
        /// </summary>
        public static List<FamilyInstance> CollectAllWindows(Document Doc)
        {
            var result = new List<FamilyInstance>();

            var collector = new FilteredElementCollector(Doc);
            // RevitLinkInstance elements whose link document is not loaded return null here and
            // are excluded.
            var links = collector.OfClass(typeof(RevitLinkInstance)).WhereElementIsNotElementType().Cast<RevitLinkInstance>()
                .Where(e => e.GetLinkDocument() != null);

            var docresult = new FilteredElementCollector(Doc)
                .OfCategory(BuiltInCategory.OST_Windows).WhereElementIsNotElementType().Cast<FamilyInstance>()
                .Where(w => w.SuperComponent == null).ToList();
            result.AddRange(docresult);

            foreach (var link in links)
            {
                var linkResult = new FilteredElementCollector(link.GetLinkDocument())
                    .OfCategory(BuiltInCategory.OST_Windows).WhereElementIsNotElementType().Cast<FamilyInstance>()
                    .Where(w => w.SuperComponent == null).ToList();
                result.AddRange(linkResult);
            }

            return result;
        }
        /// <summary>
        /// The category filter admits floors and structural foundations. Only Floor elements whose
        /// type name contains "плита" are kept, taken from the host and from loaded links.
        /// </summary>
        public static List<Element> CollectAllFloors(Document Doc)
        {
            var result = new List<Element>();
            var floorsFilter = new ElementCategoryFilter(BuiltInCategory.OST_Floors);
            var foundationsFilter = new ElementCategoryFilter(BuiltInCategory.OST_StructuralFoundation);
            var filterCategory = new LogicalOrFilter(floorsFilter, foundationsFilter);
            var collector = new FilteredElementCollector(Doc);
            var links = collector.OfClass(typeof(RevitLinkInstance)).WhereElementIsNotElementType().Cast<RevitLinkInstance>()
                .Where(e => e.GetLinkDocument() != null);

            var docresult = new FilteredElementCollector(Doc)
                .WherePasses(filterCategory).WhereElementIsNotElementType().Where(it => it is Floor)
                .Where(it => (it as Floor).FloorType.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.ALL_MODEL_TYPE_NAME)?.AsString()?.Contains("плита") == true).ToList();
            result.AddRange(docresult);

            foreach (var link in links)
            {
                var linkResult = new FilteredElementCollector(link.GetLinkDocument())
                    .WherePasses(filterCategory).WhereElementIsNotElementType().Where(it => it is Floor)
                    .Where(it => (it as Floor).FloorType.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.ALL_MODEL_TYPE_NAME)?.AsString()?.Contains("плита") == true).ToList();
                result.AddRange(linkResult);
            }

            return result;

        }


    }
}
