// Stand-in for the Revit API's elements (Autodesk.Revit.DB and .DB.Architecture), written from the
// add-in's calls. Revit is a CAD host that is not rebuilt here: elements come from a model file
// (ModelFile.cs), with their parameters, locations and geometry computed from that data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Imitates Revit elements whose data come from a model file. Each element keeps the parameters
    /// the file sets in a dictionary and computes missing built-in ones, locations and solids from
    /// its own fields, finding types, levels and hosts through its Document by id. Walls subtract
    /// their hosted inserts' boxes from their solid, and rooms derive area, boundaries and point
    /// tests from their loops.
    /// </summary>
    public class ElementId : IComparable<ElementId>
    {
        public int IntegerValue { get; }
        public long Value => IntegerValue;
        public ElementId(int id) { IntegerValue = id; }
        /// <summary>
        /// Values outside the int range are cut to 32 bits here, unlike Revit, whose ElementId
        /// keeps the full 64-bit value.
        /// </summary>
        public ElementId(long id) { IntegerValue = (int)id; }
        public ElementId(BuiltInCategory category) { IntegerValue = (int)category; }
        public static ElementId InvalidElementId => new ElementId(-1);
        public override bool Equals(object obj) => obj is ElementId o && o.IntegerValue == IntegerValue;
        public override int GetHashCode() => IntegerValue;
        public int CompareTo(ElementId other) => IntegerValue.CompareTo(other.IntegerValue);
        public static bool operator ==(ElementId a, ElementId b) => ReferenceEquals(a, b) || (a is object && a.Equals(b));
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public override string ToString() => IntegerValue.ToString(CultureInfo.InvariantCulture);
    }

    public class Category
    {
        public ElementId Id { get; }
        public string Name { get; }
        public BuiltInCategory BuiltInCategory => (BuiltInCategory)Id.IntegerValue;
        /// <summary>
        /// Name is the enum name without its OST_ prefix, whereas Revit gives the category's
        /// display name in the interface language.
        /// </summary>
        internal Category(BuiltInCategory category) { Id = new ElementId(category); Name = category.ToString().Replace("OST_", ""); }
    }

    public enum StorageType { None = 0, Integer = 1, Double = 2, String = 3, ElementId = 4 }

    public class Definition
    {
        public string Name { get; }
        internal Definition(string name) { Name = name; }
    }

    public class Parameter
    {
        private readonly object _value;
        internal Parameter(string name, object value)
        {
            Definition = new Definition(name);
            _value = value;
            StorageType = value is string ? StorageType.String : value is int ? StorageType.Integer
                : value is double ? StorageType.Double : value is ElementId ? StorageType.ElementId : StorageType.None;
        }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public bool HasValue => _value != null;
        /// <summary>
        /// Every parameter is writable here, whereas Revit reports computed built-in parameters
        /// such as volume as read-only.
        /// </summary>
        public bool IsReadOnly => false;
        public string AsString() => _value as string;
        public double AsDouble() => _value is double d ? d : 0;
        public int AsInteger() => _value is int i ? i : 0;
        public ElementId AsElementId() => _value as ElementId ?? ElementId.InvalidElementId;
        /// <summary>The value as the user sees it: lengths in millimetres.</summary>
        public string AsValueString()
        {
            switch (_value)
            {
                // Every double is shown as rounded millimetres, whatever it measures, whereas
                // Revit formats by the project's units and the parameter's kind; a volume of 1
                // cubic foot reads 305 here.
                case double d: return Math.Round(UnitUtils.ConvertFromInternalUnits(d, DisplayUnitType.DUT_MILLIMETERS)).ToString(CultureInfo.InvariantCulture);
                case int i: return i.ToString(CultureInfo.InvariantCulture);
                case ElementId id: return id.ToString();
                default: return _value as string;
            }
        }
    }

    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element element);
    }

    public class Element
    {
        internal readonly Dictionary<string, object> Parameters = new Dictionary<string, object>();
        internal BuiltInCategory? CategoryValue;
        internal ElementId TypeId = ElementId.InvalidElementId;
        internal List<ElementId> Dependents = new List<ElementId>();
        internal ElementId HostId = ElementId.InvalidElementId;
        internal ElementId SuperComponentId = ElementId.InvalidElementId;

        public ElementId Id { get; internal set; }
        public virtual string Name { get; set; } = "";
        public Document Document { get; internal set; }
        public Category Category => CategoryValue.HasValue ? new Category(CategoryValue.Value) : null;
        public ElementId LevelId { get; internal set; } = ElementId.InvalidElementId;
        public Location Location { get; internal set; }

        public ElementId GetTypeId() => TypeId;

        /// <summary>Built-in parameters as a user of the Russian interface names them.</summary>
        private static readonly Dictionary<string, BuiltInParameter> DisplayNames = new Dictionary<string, BuiltInParameter>
        {
            { "Имя", BuiltInParameter.ROOM_NAME }
        };

        /// <summary>
        /// A name matches any key the model file set, including built-in enum names such as
        /// ROOM_NAME, whereas Revit matches display names only, so such a lookup finds a value here
        /// and null in Revit.
        /// </summary>
        public Parameter LookupParameter(string name)
        {
            if (Parameters.TryGetValue(name, out object value)) return new Parameter(name, value);
            return DisplayNames.TryGetValue(name, out BuiltInParameter bip) && this is Room ? get_Parameter(bip) : null;
        }

        public Parameter get_Parameter(BuiltInParameter parameter)
        {
            string name = parameter.ToString();
            if (Parameters.TryGetValue(name, out object value)) return new Parameter(name, value);
            object derived = BuiltInValue(parameter);
            return derived == null ? null : new Parameter(name, derived);
        }

        /// <summary>Built-in parameters that the model file does not set, computed from the element.</summary>
        internal virtual object BuiltInValue(BuiltInParameter parameter)
        {
            ElementType type = Document?.GetElement(TypeId) as ElementType;
            switch (parameter)
            {
                case BuiltInParameter.ALL_MODEL_FAMILY_NAME:
                case BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM:
                    return this is ElementType t ? t.FamilyName : type?.FamilyName;
                case BuiltInParameter.ALL_MODEL_TYPE_NAME:
                case BuiltInParameter.SYMBOL_NAME_PARAM:
                    return this is ElementType ? Name : type?.Name;
                case BuiltInParameter.SYMBOL_FAMILY_AND_TYPE_NAMES_PARAM:
                case BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM:
                    return this is ElementType t2 ? $"{t2.FamilyName}: {t2.Name}" : type == null ? null : $"{type.FamilyName}: {type.Name}";
                case BuiltInParameter.HOST_VOLUME_COMPUTED:
                    return get_Geometry(new Options())?.OfType<Solid>().Sum(s => s.Volume);
                case BuiltInParameter.ALL_MODEL_TYPE_MARK:
                    return type?.LookupParameter(parameter.ToString())?.AsString();
            }
            return null;
        }

        public virtual GeometryElement get_Geometry(Options options) => null;

        /// <summary>
        /// The element itself and those that depend on it (nested and hosted parts, and those the model
        /// file lists), those that pass the filter.
        /// </summary>
        public IList<ElementId> GetDependentElements(ElementFilter filter) =>
            new[] { this }.Concat(Document.Elements.Where(e => e.HostId == Id || e.SuperComponentId == Id))
                .Concat(Dependents.Select(Document.GetElement).Where(e => e != null)).Distinct()
                .Where(e => filter == null || filter.Passes(e)).Select(e => e.Id).ToList();

        public override string ToString() => $"{GetType().Name} {Id}";
    }

    public abstract class Location { }

    public class LocationPoint : Location
    {
        public XYZ Point { get; internal set; }
        public double Rotation { get; internal set; }
    }

    public class LocationCurve : Location
    {
        public Curve Curve { get; internal set; }
    }

    public class Level : Element
    {
        public double Elevation { get; internal set; }
        public double ProjectElevation => Elevation;
    }

    public enum ViewType { Undefined = 0, FloorPlan = 1, CeilingPlan = 2, Elevation = 3, ThreeD = 4, Section = 5, Schedule = 6 }

    public class View : Element
    {
        internal HashSet<int> Shown = new HashSet<int>();
        public ViewType ViewType { get; internal set; } = ViewType.FloorPlan;
    }

    public class ElementType : Element
    {
        public string FamilyName { get; internal set; } = "";
    }

    public class Family : Element { }

    public class FamilySymbol : ElementType
    {
        /// <summary>
        /// Each call builds a new Family with the symbol's id negated, which the document does not
        /// hold, so GetElement on its Id gives null; in Revit it is the family element stored in
        /// the document.
        /// </summary>
        public Family Family => new Family { Name = FamilyName, Document = Document, Id = new ElementId(-Id.IntegerValue) };
        /// <summary>
        /// Always true here, whereas a Revit symbol can be inactive and must be activated before
        /// use.
        /// </summary>
        public bool IsActive => true;
    }

    public enum WallKind { Unknown = -1, Basic = 0, Curtain = 1, Stacked = 2 }

    public class WallType : ElementType
    {
        public WallKind Kind { get; internal set; } = WallKind.Basic;
        public double Width { get; internal set; }
    }

    public class FloorType : ElementType { }

    /// <summary>An element placed at a point, with a box for its geometry in its own coordinates.</summary>
    public class FamilyInstance : Element
    {
        internal XYZ BoxMin, BoxMax;

        public FamilySymbol Symbol => Document.GetElement(TypeId) as FamilySymbol;
        public Element Host => Document.GetElement(HostId);
        public Element SuperComponent => Document.GetElement(SuperComponentId);
        public XYZ FacingOrientation { get; internal set; } = XYZ.BasisY;
        public XYZ HandOrientation { get; internal set; } = XYZ.BasisX;
        public Room Room => Document.GetRoomAtPoint((Location as LocationPoint)?.Point ?? XYZ.Zero);

        /// <summary>From the family's coordinates (hand, facing, up) to the model's.</summary>
        public Transform GetTransform() => new Transform
        {
            Origin = (Location as LocationPoint)?.Point ?? XYZ.Zero,
            BasisX = HandOrientation,
            BasisY = FacingOrientation,
            BasisZ = XYZ.BasisZ
        };

        public override GeometryElement get_Geometry(Options options)
        {
            if (BoxMin == null || BoxMax == null) return new GeometryElement(new GeometryObject[0]);
            Solid box = Solid.FromPolygon(new[]
            {
                new XYZ(BoxMin.X, BoxMin.Y, 0), new XYZ(BoxMax.X, BoxMin.Y, 0),
                new XYZ(BoxMax.X, BoxMax.Y, 0), new XYZ(BoxMin.X, BoxMax.Y, 0)
            }, BoxMin.Z, BoxMax.Z);
            return new GeometryElement(new GeometryObject[] { new GeometryInstance(new GeometryElement(new[] { box }), GetTransform()) });
        }

        internal override object BuiltInValue(BuiltInParameter parameter)
        {
            double? elevation = (Location as LocationPoint)?.Point.Z - (Document.GetElement(LevelId) as Level)?.Elevation;
            switch (parameter)
            {
                case BuiltInParameter.INSTANCE_ELEVATION_PARAM:
                case BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM:
                case BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM:
                    return elevation;
                case BuiltInParameter.INSTANCE_HEAD_HEIGHT_PARAM:
                    return elevation + BoxMax?.Z;
            }
            return base.BuiltInValue(parameter);
        }
    }

    public class Wall : Element
    {
        internal double Height;
        internal double BaseOffset;
        internal bool FlippedValue;

        public WallType WallType => Document.GetElement(TypeId) as WallType;
        public double Width => WallType?.Width ?? 0;
        public bool Flipped => FlippedValue;
        /// <summary>The wall's outside: the location line's direction turned a quarter clockwise, or the other way when flipped.</summary>
        public XYZ Orientation
        {
            get
            {
                XYZ d = ((Line)((LocationCurve)Location).Curve).Direction;
                XYZ o = d.CrossProduct(XYZ.BasisZ).Normalize();
                return Flipped ? -o : o;
            }
        }

        /// <summary>
        /// All four flags are ignored and only hosted family instances are returned, whereas Revit
        /// adds openings, shadows and embedded walls as the flags ask.
        /// </summary>
        public IList<ElementId> FindInserts(bool addRectOpenings, bool includeShadows, bool includeEmbeddedWalls, bool includeSharedEmbeddedInserts) =>
            Document.Elements.OfType<FamilyInstance>().Where(e => e.HostId == Id).Select(e => e.Id).ToList();

        public override GeometryElement get_Geometry(Options options)
        {
            Curve c = ((LocationCurve)Location).Curve;
            XYZ a = c.GetEndPoint(0), b = c.GetEndPoint(1);
            XYZ n = Orientation * (Width / 2);
            double z0 = ((Document.GetElement(LevelId) as Level)?.Elevation ?? a.Z) + BaseOffset;
            Solid solid = Solid.FromPolygon(new[] { a + n, b + n, b - n, a - n }, z0, z0 + Height);
            // Each insert cuts its opening through the wall: its box's stretch along the wall and its heights.
            XYZ d = (b - a).Normalize();
            foreach (FamilyInstance insert in Document.Elements.OfType<FamilyInstance>().Where(e => e.HostId == Id && e.BoxMin != null))
            {
                Transform t = insert.GetTransform();
                var corners = new[] { insert.BoxMin, insert.BoxMax, new XYZ(insert.BoxMin.X, insert.BoxMax.Y, 0), new XYZ(insert.BoxMax.X, insert.BoxMin.Y, 0) }
                    .Select(p => (t.OfPoint(p) - a).DotProduct(d)).ToList();
                XYZ s0 = a + d * corners.Min(), s1 = a + d * corners.Max(), m = n * 1.01;
                double zb = t.Origin.Z + insert.BoxMin.Z, zt = t.Origin.Z + insert.BoxMax.Z;
                solid = BooleanOperationsUtils.ExecuteBooleanOperation(solid, Solid.FromPolygon(new[] { s0 + m, s1 + m, s1 - m, s0 - m }, zb, zt), BooleanOperationsType.Difference);
            }
            return new GeometryElement(new GeometryObject[] { solid });
        }

        internal override object BuiltInValue(BuiltInParameter parameter)
        {
            if (parameter == BuiltInParameter.WALL_USER_HEIGHT_PARAM) return Height;
            return base.BuiltInValue(parameter);
        }
    }

    public class Floor : Element
    {
        internal List<XYZ> Outline = new List<XYZ>();
        internal double Top;
        internal double Thickness;

        public FloorType FloorType => Document.GetElement(TypeId) as FloorType;

        public override GeometryElement get_Geometry(Options options) =>
            new GeometryElement(new GeometryObject[] { Solid.FromPolygon(Outline, Top - Thickness, Top) });

        internal override object BuiltInValue(BuiltInParameter parameter)
        {
            if (parameter == BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM) return Thickness;
            return base.BuiltInValue(parameter);
        }
    }

    /// <summary>A link to another model file, placed by a transform.</summary>
    public class RevitLinkInstance : Element
    {
        internal string LinkPath;
        internal Transform LinkTransform = Transform.Identity;
        public Document GetLinkDocument() => LinkPath == null ? null : Document.OpenLinked(LinkPath);
        public Transform GetTransform() => LinkTransform;
    }

    public class DirectShape : Element
    {
        internal List<GeometryObject> Shape = new List<GeometryObject>();
        /// <summary>
        /// No transaction is needed here, whereas Revit throws when this is called outside a
        /// started transaction.
        /// </summary>
        public static DirectShape CreateElement(Document document, ElementId categoryId)
        {
            var ds = new DirectShape { CategoryValue = (BuiltInCategory)categoryId.IntegerValue };
            document.Add(ds);
            return ds;
        }
        public void SetShape(IList<GeometryObject> shape) => Shape = shape.ToList();
        public override GeometryElement get_Geometry(Options options) => new GeometryElement(Shape);
    }

    public class ElementSet : System.Collections.IEnumerable
    {
        private readonly List<Element> _elements = new List<Element>();
        public int Size => _elements.Count;
        public bool IsEmpty => _elements.Count == 0;
        public void Insert(Element e) => _elements.Add(e);
        public System.Collections.IEnumerator GetEnumerator() => _elements.GetEnumerator();
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class BoundarySegment
    {
        private readonly Curve _curve;
        internal BoundarySegment(Curve curve, ElementId elementId, ElementId linkElementId)
        {
            _curve = curve; ElementId = elementId; LinkElementId = linkElementId;
        }
        /// <summary>The bounding element, or the link instance when it stands in a linked model.</summary>
        public ElementId ElementId { get; }
        /// <summary>The bounding element inside the linked model, else InvalidElementId.</summary>
        public ElementId LinkElementId { get; }
        public Curve GetCurve() => _curve;
    }

    public class Room : SpatialElement
    {
        internal List<List<(XYZ Point, ElementId Element, ElementId LinkElement)>> Loops = new List<List<(XYZ, ElementId, ElementId)>>();
        internal double BaseOffset;

        public double UnboundedHeight { get; internal set; }
        public Level Level => Document.GetElement(LevelId) as Level;
        public override string Name
        {
            get => LookupParameter("ROOM_NAME")?.AsString() ?? base.Name;
            set => base.Name = value;
        }
        public string Number => LookupParameter("ROOM_NUMBER")?.AsString() ?? "";
        private double Base => (Level?.Elevation ?? 0) + BaseOffset;

        public double Area
        {
            get
            {
                double area = 0;
                foreach (var loop in Loops)
                    for (int i = 0; i < loop.Count; i++)
                    {
                        XYZ a = loop[i].Point, b = loop[(i + 1) % loop.Count].Point;
                        area += (a.X * b.Y - b.X * a.Y) / 2;
                    }
                return Math.Abs(area);
            }
        }

        /// <summary>
        /// The options are ignored, so every boundary location gives the same segments at the
        /// room's base, whereas Revit places them on the finish, centre or core line asked for.
        /// </summary>
        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options) =>
            Loops.Select(loop => (IList<BoundarySegment>)loop.Select((v, i) => new BoundarySegment(
                Line.CreateBound(new XYZ(v.Point.X, v.Point.Y, Base), new XYZ(loop[(i + 1) % loop.Count].Point.X, loop[(i + 1) % loop.Count].Point.Y, Base)),
                v.Element, v.LinkElement)).ToList()).ToList();

        /// <summary>Inside the boundary loops (holes left out) and between the room's base and its unbounded height.</summary>
        public bool IsPointInRoom(XYZ point)
        {
            if (point.Z < Base - 1e-6 || point.Z > Base + UnboundedHeight + 1e-6) return false;
            int winding = 0;
            foreach (var loop in Loops)
            {
                bool inside = false;
                for (int i = 0, j = loop.Count - 1; i < loop.Count; j = i++)
                {
                    XYZ a = loop[i].Point, b = loop[j].Point;
                    if ((a.Y > point.Y) != (b.Y > point.Y) && point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                        inside = !inside;
                }
                if (inside) winding++;
            }
            return winding % 2 == 1;
        }

        internal override object BuiltInValue(BuiltInParameter parameter)
        {
            if (parameter == BuiltInParameter.ROOM_NAME) return base.Name;
            return base.BuiltInValue(parameter);
        }
    }
}

namespace Autodesk.Revit.DB
{
    public class SpatialElement : Element { }

    public enum SpatialElementBoundaryLocation { Finish = 0, Center = 1, CoreBoundary = 2, CoreCenter = 3 }

    public class SpatialElementBoundaryOptions
    {
        public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; } = SpatialElementBoundaryLocation.Finish;
    }
}
