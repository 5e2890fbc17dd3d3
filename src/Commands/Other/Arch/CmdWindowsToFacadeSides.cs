/*
 * Checks that every facade side of each building section has at least one window, across the host
 * model and its loaded links. Thick floors are gathered and the lowest one per section is taken as
 * that section's footprint. Each long edge of its bottom outline is lofted into a solid, and sides
 * touching another section's slab are dropped. A line through each window along its facing
 * direction is then intersected with the remaining side solids. Every step works in host
 * coordinates via the link transforms in StartCollector, which Exec fills on first use.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TELTAFEN.Extensions;
using TELTAFEN.Helpers.Collector;
using TELTAFEN.Helpers.Geometry;
using TELTAFEN.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Document = Autodesk.Revit.DB.Document;
using Line = Autodesk.Revit.DB.Line;
using Level = Autodesk.Revit.DB.Level;

namespace TELTAFEN.Commands.Other.Arch
{
    [Transaction(TransactionMode.Manual)]
    class CmdWindowsToFacadeSides : TELTAFENCommand
    {
        /// <summary>
        /// Parameterless constructor used to register the command, passing its fixed display name,
        /// group, tab and description to the general constructor.
        /// </summary>
        public CmdWindowsToFacadeSides() :
            this("2. Наличие окон на всех сторонах фасада", "Прочее", "4. Прочее",
                "У каждой секции со всех сторон фасада должно быть хотя бы одно окно")
        {
        }

        public CmdWindowsToFacadeSides(string name, string groupName, string tabItemName, string description) : base(name, groupName, tabItemName, description)
        {
        }

        /// <summary>
        /// Minimum floor thickness in millimetres; CollectAllFloors keeps only floors at least this
        /// thick, so thin slabs never define a section footprint.
        /// </summary>
        private static int MinThickness = 500;

        /// <summary>
        /// Runs the whole check and returns true only when every recognised facade side has a
        /// window; the log is always added, whether or not the check passed.
        /// </summary>
        protected override bool Exec(UIDocument uiDoc, Document doc)
        {
            // The transforms are filled once and reused; every later lookup of a link transform by
            // document title depends on this step.
            if (StartCollector.Transforms == null) StartCollector.CollectAll(doc);
            #region Имя логгера для Debug

            string nameLogger = "Наличие окон у каждой стороны секций";
            string nameItem = "";
            string nameGroup = "";

            #endregion

            var log = new LogModel(nameLogger, nameItem, nameGroup);
            var allWindows = CollectAllWindows(doc);


            var allFloors = CollectAllFloors(doc);
            // One floor per section: the key is the section number and the value is the
            // lowest-level slab.
            var structSectFloors = GetStructSectFloors(allFloors);
            // Turns each section's slab into the side solids that the window test runs against.
            var solidsSect = GetFacadeSolids(structSectFloors);
            var noErrors = CheckWindowsInSectionDivide(allWindows, solidsSect, log);

            AddLog(log);

            return noErrors;
        }

        /// <summary>
        /// Counts one checkable element per side solid and returns true only if all were hit by
        /// some window and at least one side existed. Example: a section whose slab has four edges
        /// of 5500 mm or more, one of which touches another section's slab, yields three sides; if
        /// windows hit only two, the section is logged and NotValidCheckableCount becomes 1.
        /// </summary>
        private bool CheckWindowsInSectionDivide(List<FamilyInstance> windows, Dictionary<string, List<Solid>> solidsSect, LogModel log)
        {
            bool noErrors = false;
            // The total is counted before the loop so the final comparison covers the sides of all
            // sections together.
            AllCheckableCount = solidsSect.Values.SelectMany(l => l).Count();
            var numberOfCorrectCheckableElements = 0;
            foreach (var solidDict in solidsSect)
            {
                var sectionNumber = solidDict.Key;
                var solids = solidDict.Value;
                var count = solids.Count;
                var sidesWithWindows = 0;


                foreach (var solid in solids)
                { 
                    foreach (var window in windows)
                    {
                        // Windows without a point location are skipped and never count toward any
                        // side.
                        var point = (window.Location as LocationPoint)?.Point;
                        if (point is null) continue;
                        var transform =StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == window.Document.Title)?.Transform;

                        // The probe reaches 2000 mm in front of and behind the insertion point, so
                        // the 4000 mm line crosses a side solid even when the window point sits
                        // inside the wall's thickness.
                        var width = UnitUtils.ConvertToInternalUnits(2000, DisplayUnitType.DUT_MILLIMETERS);
                        var vector = window.FacingOrientation * width;
                        var frontEnd = point.Add(vector);

                        vector = -window.FacingOrientation * width;
                        var backEnd = point.Add(vector);

                        Curve line = Line.CreateBound(backEnd, frontEnd);
                        // The probe is built in the window's own document coordinates and moved
                        // into the host's, matching the side solids.
                        line = line.CreateTransformed(transform);
                        // A failed intersection is swallowed, so that window simply does not count
                        // for this side and the search goes on.
                        try
                        {
                            var intersection = solid.IntersectWithCurve(line, new SolidCurveIntersectionOptions());
                            if (intersection.SegmentCount != 0)
                            {
                                sidesWithWindows++;
                                numberOfCorrectCheckableElements++;
                                // One window is enough for a side; breaking here keeps
                                // sidesWithWindows at most one per solid, so count ==
                                // sidesWithWindows means every side of the section passed.
                                break;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // Both values are counted per section, so the message names the section whose
                // sides are not all covered.
                if (count != sidesWithWindows)
                {
                    var message = $"На фасадной стороне {sectionNumber} не найдены окна";
                    log.AddToLogProject(message);
                    log.AddToLogReport(message);
                }
            }

            NotValidCheckableCount = AllCheckableCount - numberOfCorrectCheckableElements;
            // No sides at all, from no qualifying slabs or no long edges, counts as a failure with
            // its own message rather than as a pass.
            if (AllCheckableCount == 0)
            {
                var message = "Не удалось распознать стороны секций";
                log.AddToLogProject(message);
                log.AddToLogReport(message);
                noErrors = false;
            }
            else if (AllCheckableCount == numberOfCorrectCheckableElements)
                noErrors = true;

            return noErrors;
        }


        /// <summary>
        /// For each section, lofts a solid on each long bottom edge of its slab and keeps only
        /// edges not shared with another section, so the result holds the outward facade sides
        /// only.
        /// </summary>
        private Dictionary<string, List<Solid>> GetFacadeSolids(Dictionary<string, Element> structSectFloors)
        {
            var result = new Dictionary<string, List<Solid>>();
            foreach (var sect in structSectFloors)
            {
                var solids = new List<Solid>();
                var sectNumber = sect.Key;
                var plate = sect.Value;
                // Only the first solid with positive volume is used, which skips empty geometry
                // items.
                var plateSolid = GeometryHelper.GetSolid(plate).Where(pl => pl.Volume > 0).FirstOrDefault();
                var face = GeometryHelper.GetFacesFromSolidByMaxNormal(plateSolid, -0.99, false).FirstOrDefault();
                var curves = GeometryHelper.GetCurveListFromFace(face);
                var transform = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == plate.Document.Title)?.Transform;
                foreach (var curve in curves)
                {
                    // Edges shorter than 5500 mm are treated as too short to be a facade side and
                    // are skipped.
                    if (UnitUtils.ConvertFromInternalUnits(curve.Length, DisplayUnitType.DUT_MILLIMETERS) < 5500)
                        continue;
                    bool nearOtherPlate = false;
                    // The side's base is a rectangle: the edge plus a copy shifted by the negated
                    // perpendicular, closed by two connecting lines.
                    var perpendicular = curve.GetPerpendicular();
                    var vector = perpendicular * -1;
                    var startPoint = curve.GetEndPoint(0);
                    var endPoint = curve.GetEndPoint(1);
                    var secondEndPoint = endPoint.Add(vector);
                    var secondStartPoint = startPoint.Add(vector);
                    // Each of the four lines is moved into host coordinates before lofting, since
                    // the other slabs are compared there too.
                    Curve newCurve1 =  Line.CreateBound(startPoint, endPoint);
                    newCurve1 = newCurve1.CreateTransformed(transform);
                    Curve newCurve2 =  Line.CreateBound(endPoint, secondEndPoint);
                    newCurve2 = newCurve2.CreateTransformed(transform);
                    Curve newCurve3 =  Line.CreateBound(secondEndPoint, secondStartPoint);
                    newCurve3 = newCurve3.CreateTransformed(transform);
                    Curve newCurve4 =  Line.CreateBound(secondStartPoint, startPoint);
                    newCurve4 = newCurve4.CreateTransformed(transform);

                    var newCurves = new List<Curve>()
                    {
                        newCurve1,
                        newCurve2,
                        newCurve3,
                        newCurve4,
                    };

                    var newSolid = GeometryHelper.CreateLoftingSolidByCurveList(newCurves,100000);

                    // Any overlap with another section's slab marks this edge as shared between
                    // sections, and it is dropped.
                    foreach (var elem in structSectFloors.Values.ToList())
                    {
                        // Ids are compared to skip the slab that produced this edge.
                        if (elem.Id.IntegerValue == plate.Id.IntegerValue) continue;
                        nearOtherPlate = NearOtherPlate(newSolid, elem);
                        if (nearOtherPlate) break;
                    }

                    if (nearOtherPlate) continue;
                    solids.Add(newSolid);
                }

                result.Add(sectNumber,solids);
            }

            return result;
        }
        /// <summary>
        /// Returns true when the side solid and the other slab's first positive-volume solid
        /// overlap with positive volume.
        /// </summary>
        private bool NearOtherPlate(Solid newSolid, Element plate)
        {
            var plateSolid = GeometryHelper.GetSolid(plate).Where(pl => pl.Volume > 0).FirstOrDefault();
            // The side's solid is in host coordinates, so the other slab is moved there too.
            plateSolid = SolidUtils.CreateTransformed(plateSolid, StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == plate.Document.Title)?.Transform);
            var result =
                BooleanOperationsUtils.ExecuteBooleanOperation(newSolid, plateSolid, BooleanOperationsType.Intersect);
            if (result.Volume > 0) return true;
            return false;
        }

        /// <summary>
        /// Picks, for each section number, a slab on the lowest level; if several slabs share that
        /// elevation, the first is taken.
        /// </summary>
        private Dictionary<string, Element> GetStructSectFloors(List<Element> plates)
        {
            var result = new Dictionary<string, Element>();
            // Grouping makes keys unique, so Add below cannot see a duplicate; floors from
            // CollectAllFloors always have this parameter set, since the parking filter drops
            // those without it.
            var secGroups = plates.GroupBy(p => p.LookupParameter("ADSK_Номер секции").AsString()).ToList();
            
            foreach (var group in secGroups)
            {
                var minElev = group.ToList().Min(pl => (pl.Document.GetElement(pl.LevelId) as Level).Elevation);
                var element = group.ToList().Where(pl =>
                    (pl.Document.GetElement(pl.LevelId) as Level).Elevation == minElev).FirstOrDefault();
                result.Add(group.Key, element);
            }

            return result;
        }

        /// <summary>
        /// Returns windows from the host and from every link whose document is loaded; windows
        /// nested in another family are left out so each physical window is tested once.
        /// </summary>
        public static List<FamilyInstance> CollectAllWindows(Document Doc)
        {
            var result = new List<FamilyInstance>();
            //Файлы связей 
            FilteredElementCollector LinkedFilesQCollector = new FilteredElementCollector(Doc);
            var Links = LinkedFilesQCollector.OfClass(typeof(RevitLinkInstance)).WhereElementIsNotElementType()
                .Cast<RevitLinkInstance>().Where(e => e.GetLinkDocument() != null);

            var LocWindows = new FilteredElementCollector(Doc)
                .OfCategory(BuiltInCategory.OST_Windows)
                .WhereElementIsNotElementType().Cast<FamilyInstance>().Where(w => w.SuperComponent == null).ToList();

            result.AddRange(LocWindows);

            foreach (var link in Links)
            {
                var linkWindows = new FilteredElementCollector(link.GetLinkDocument())
                    .OfCategory(BuiltInCategory.OST_Windows)
                    .WhereElementIsNotElementType().Cast<FamilyInstance>().Where(w => w.SuperComponent == null).ToList();
                result.AddRange(linkWindows);
            }

            return result;
        }

        /// <summary>
        /// Returns floors from the host and loaded links that may serve as section slabs, with the
        /// same filters applied in both places.
        /// </summary>
        public static List<Element> CollectAllFloors(Document Doc)
        {
            var result = new List<Element>();
            //Необходимые категории
            ElementCategoryFilter elementCategoryFilter1 = new ElementCategoryFilter(BuiltInCategory.OST_Floors);
            ElementCategoryFilter elementCategoryFilter2 = new ElementCategoryFilter(BuiltInCategory.OST_StructuralFoundation);
            // Elements must be in the floors or structural foundation category and also be Floor
            // objects, have a computed volume over 3500 in internal units, a section number not
            // containing "паркинг" in any case, and a thickness of at least MinThickness.
            LogicalOrFilter categoryListFilter = new LogicalOrFilter(elementCategoryFilter1, elementCategoryFilter2);

            //Файлы связей 
            FilteredElementCollector LinkedFilesQCollector = new FilteredElementCollector(Doc);
            var Links = LinkedFilesQCollector.OfClass(typeof(RevitLinkInstance)).WhereElementIsNotElementType()
                .Cast<RevitLinkInstance>().Where(e => e.GetLinkDocument() != null);

            //Коллектор локальных полов
            var LocFloors = new FilteredElementCollector(Doc)
                .WherePasses(categoryListFilter)
                .WhereElementIsNotElementType().Where(it => it is Floor)
                .Where(it => it.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED).AsDouble() > 3500)
                .Where(it => it.LookupParameter("ADSK_Номер секции")?.AsString()?.ToLower().Contains("паркинг") ==
                             false)
                .Where(it => UnitUtils.ConvertFromInternalUnits(
                    it.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM)
                        .AsDouble(), DisplayUnitType.DUT_MILLIMETERS) >= CmdWindowsToFacadeSides.MinThickness)
                .ToList();
            result.AddRange(LocFloors);
            //Поиск перекрытий в связях
            foreach (var Link in Links)
            {
                // Floors in links keep their link-local coordinates; they are moved into the host
                // only when their geometry is used.
                var LinkFloors = new FilteredElementCollector(Link.GetLinkDocument())
                    .WherePasses(categoryListFilter)
                    .WhereElementIsNotElementType().Where(it => it is Floor)
                    .Where(it => it.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED).AsDouble() > 3500)
                    .Where(it => it.LookupParameter("ADSK_Номер секции")?.AsString()?.ToLower().Contains("паркинг") ==
                                 false)
                    .Where(it => UnitUtils.ConvertFromInternalUnits(
                        it.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM)
                            .AsDouble(), DisplayUnitType.DUT_MILLIMETERS) >= CmdWindowsToFacadeSides.MinThickness)
                    .ToList();
                result.AddRange(LinkFloors);
            }

            return result;
        }
    }
}
