// Stand-in for the Revit API's document, element collector, filters, units and transactions
// (Autodesk.Revit.DB), written from the add-in's calls. Revit is a CAD host that is not rebuilt here:
// a Document is read from a model file of this stand-in's own (see ModelFile.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Imitates Revit's document, element collectors, filters, unit conversion and transactions
    /// over elements read from a model file. A Document keeps its elements in a list and an id map,
    /// each collector method narrows that list at once, and units convert through a feet-per-unit
    /// factor. Transactions here only record their status and guard nothing, unlike Revit, which
    /// throws when a document is changed outside a started transaction.
    /// </summary>
    public class Document
    {
        private static readonly Dictionary<string, Document> Linked = new Dictionary<string, Document>();
        internal readonly List<Element> Elements = new List<Element>();
        private readonly Dictionary<int, Element> _byId = new Dictionary<int, Element>();

        public string Title { get; internal set; } = "";
        public string PathName { get; internal set; } = "";
        public bool IsLinked { get; internal set; }
        public View ActiveView { get; set; }

        /// <summary>Reads a model file (the stand-in's own format).</summary>
        public static Document Open(string path) => ModelFile.Load(path);

        /// <summary>A linked model is opened once per file and shared by all its link instances.</summary>
        internal Document OpenLinked(string path)
        {
            string full = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(PathName) ?? "", path));
            if (!File.Exists(full)) return null;
            if (!Linked.TryGetValue(full, out Document doc))
            {
                doc = ModelFile.Load(full);
                doc.IsLinked = true;
                Linked[full] = doc;
            }
            return doc;
        }

        internal void Add(Element element)
        {
            if (element.Id == null) element.Id = new ElementId(_byId.Count == 0 ? 1 : _byId.Keys.Max() + 1);
            element.Document = this;
            Elements.Add(element);
            _byId[element.Id.IntegerValue] = element;
        }

        public Element GetElement(ElementId id) => id != null && _byId.TryGetValue(id.IntegerValue, out Element e) ? e : null;

        public Room GetRoomAtPoint(XYZ point) => Elements.OfType<Room>().FirstOrDefault(r => r.IsPointInRoom(point));

        public override string ToString() => Title;
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> _elements;

        /// <summary>
        /// Enumerating this with no filter applied yields every element here, whereas Revit throws
        /// InvalidOperationException for a collector with no filter.
        /// </summary>
        public FilteredElementCollector(Document document)
        {
            _elements = document.Elements;
        }

        /// <summary>
        /// An id that is not a view gives an empty collector here, whereas Revit throws
        /// ArgumentException.
        /// </summary>
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            var view = document.GetElement(viewId) as View;
            _elements = document.Elements.Where(e => view != null && view.Shown.Contains(e.Id.IntegerValue));
        }

        /// <summary>
        /// An empty id collection gives an empty collector here, whereas Revit throws
        /// ArgumentException.
        /// </summary>
        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
        {
            var ids = new HashSet<int>(elementIds.Select(i => i.IntegerValue));
            _elements = document.Elements.Where(e => ids.Contains(e.Id.IntegerValue));
        }

        private FilteredElementCollector Where(Func<Element, bool> predicate)
        {
            _elements = _elements.Where(predicate).ToList();
            return this;
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category) => Where(e => e.CategoryValue == category);
        public FilteredElementCollector OfClass(Type type) => Where(e => type.IsInstanceOfType(e));
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));
        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.Passes);
        public IList<Element> ToElements() => _elements.ToList();
        public IEnumerator<Element> GetEnumerator() => _elements.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly BuiltInCategory _category;
        private readonly bool _inverted;
        public ElementCategoryFilter(BuiltInCategory category) : this(category, false) { }
        public ElementCategoryFilter(BuiltInCategory category, bool inverted) { _category = category; _inverted = inverted; }
        internal override bool Passes(Element element) => (element.CategoryValue == _category) != _inverted;
    }

    public class ElementMulticategoryFilter : ElementFilter
    {
        private readonly HashSet<BuiltInCategory> _categories;
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) { _categories = new HashSet<BuiltInCategory>(categories); }
        internal override bool Passes(Element element) => element.CategoryValue.HasValue && _categories.Contains(element.CategoryValue.Value);
    }

    public class LogicalOrFilter : ElementFilter
    {
        private readonly List<ElementFilter> _filters;
        public LogicalOrFilter(ElementFilter filter1, ElementFilter filter2) { _filters = new List<ElementFilter> { filter1, filter2 }; }
        public LogicalOrFilter(IList<ElementFilter> filters) { _filters = filters.ToList(); }
        internal override bool Passes(Element element) => _filters.Any(f => f.Passes(element));
    }

    public enum DisplayUnitType { DUT_MILLIMETERS = 0, DUT_METERS = 1, DUT_DECIMAL_FEET = 2, DUT_CENTIMETERS = 3 }

    public class ForgeTypeId
    {
        internal readonly DisplayUnitType Unit;
        internal ForgeTypeId(DisplayUnitType unit) { Unit = unit; }
        public string TypeId => Unit.ToString();
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Millimeters => new ForgeTypeId(DisplayUnitType.DUT_MILLIMETERS);
        public static ForgeTypeId Meters => new ForgeTypeId(DisplayUnitType.DUT_METERS);
        public static ForgeTypeId Centimeters => new ForgeTypeId(DisplayUnitType.DUT_CENTIMETERS);
        public static ForgeTypeId Feet => new ForgeTypeId(DisplayUnitType.DUT_DECIMAL_FEET);
    }

    /// <summary>Lengths are held in feet inside, as Revit holds them.</summary>
    public static class UnitUtils
    {
        private static double FeetPer(DisplayUnitType unit)
        {
            switch (unit)
            {
                case DisplayUnitType.DUT_MILLIMETERS: return 1 / 304.8;
                case DisplayUnitType.DUT_CENTIMETERS: return 1 / 30.48;
                case DisplayUnitType.DUT_METERS: return 1 / 0.3048;
                default: return 1;
            }
        }
        public static double ConvertToInternalUnits(double value, DisplayUnitType unit) => value * FeetPer(unit);
        public static double ConvertToInternalUnits(double value, ForgeTypeId unit) => value * FeetPer(unit.Unit);
        public static double ConvertFromInternalUnits(double value, DisplayUnitType unit) => value / FeetPer(unit);
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unit) => value / FeetPer(unit.Unit);
    }

    public enum TransactionStatus { Uninitialized = 0, Started = 1, RolledBack = 2, Committed = 3 }

    public class Transaction : IDisposable
    {
        public Transaction(Document document, string name) { Document = document; Name = name; }
        public Document Document { get; }
        public string Name { get; }
        public TransactionStatus Status { get; private set; } = TransactionStatus.Uninitialized;
        public TransactionStatus Start() => Status = TransactionStatus.Started;
        public TransactionStatus Commit() => Status = TransactionStatus.Committed;
        public TransactionStatus RollBack() => Status = TransactionStatus.RolledBack;
        public void Dispose() { if (Status == TransactionStatus.Started) RollBack(); }
    }
}
