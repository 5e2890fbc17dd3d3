// Stand-in for the Revit API's geometry (Autodesk.Revit.DB), written from the add-in's calls. Revit is
// a CAD host that is not rebuilt here: points, vectors, transforms and straight curves are computed
// for real, and every solid is held as prisms (a plane polygon between two heights, vertical sides),
// as every solid that the add-in reads or builds is one. See Solids.cs for the solids.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public XYZ() { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double this[int i] => i == 0 ? X : i == 1 ? Y : Z;

        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);

        public XYZ Add(XYZ o) => new XYZ(X + o.X, Y + o.Y, Z + o.Z);
        public XYZ Subtract(XYZ o) => new XYZ(X - o.X, Y - o.Y, Z - o.Z);
        public XYZ Multiply(double k) => new XYZ(X * k, Y * k, Z * k);
        public XYZ Divide(double k) => new XYZ(X / k, Y / k, Z / k);
        public XYZ Negate() => new XYZ(-X, -Y, -Z);
        public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public double GetLength() => Math.Sqrt(DotProduct(this));
        public double DistanceTo(XYZ o) => Subtract(o).GetLength();
        public XYZ Normalize() { double l = GetLength(); return l < 1e-12 ? new XYZ(0, 0, 0) : Divide(l); }
        public bool IsZeroLength() => GetLength() < 1e-9;
        public bool IsUnitLength() => Math.Abs(GetLength() - 1) < 1e-9;
        public bool IsAlmostEqualTo(XYZ o) => IsAlmostEqualTo(o, 1e-9);
        public bool IsAlmostEqualTo(XYZ o, double tolerance) => DistanceTo(o) <= tolerance;
        public double AngleTo(XYZ o)
        {
            double c = DotProduct(o) / (GetLength() * o.GetLength());
            return Math.Acos(Math.Max(-1, Math.Min(1, c)));
        }

        public static XYZ operator +(XYZ a, XYZ b) => a.Add(b);
        public static XYZ operator -(XYZ a, XYZ b) => a.Subtract(b);
        public static XYZ operator -(XYZ a) => a.Negate();
        public static XYZ operator *(XYZ a, double k) => a.Multiply(k);
        public static XYZ operator *(double k, XYZ a) => a.Multiply(k);
        public static XYZ operator /(XYZ a, double k) => a.Divide(k);

        public override string ToString() =>
            string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F9}, {1:F9}, {2:F9})", Clean(X), Clean(Y), Clean(Z));
        private static double Clean(double v) => Math.Abs(v) < 5e-10 ? 0 : v;
    }

    public class UV
    {
        public double U { get; }
        public double V { get; }
        public UV() { }
        public UV(double u, double v) { U = u; V = v; }
    }

    public class Transform
    {
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;

        public Transform() { }
        public Transform(Transform source)
        {
            Origin = source.Origin; BasisX = source.BasisX; BasisY = source.BasisY; BasisZ = source.BasisZ;
        }

        public static Transform Identity => new Transform();
        public bool IsIdentity => Origin.IsZeroLength() && BasisX.IsAlmostEqualTo(XYZ.BasisX)
            && BasisY.IsAlmostEqualTo(XYZ.BasisY) && BasisZ.IsAlmostEqualTo(XYZ.BasisZ);

        public static Transform CreateTranslation(XYZ vector) => new Transform { Origin = vector };

        public static Transform CreateRotation(XYZ axis, double angle) => CreateRotationAtPoint(axis, angle, XYZ.Zero);

        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            XYZ k = axis.Normalize();
            double c = Math.Cos(angle), s = Math.Sin(angle);
            XYZ Rotate(XYZ v) => v * c + k.CrossProduct(v) * s + k * (k.DotProduct(v) * (1 - c));
            var t = new Transform { BasisX = Rotate(XYZ.BasisX), BasisY = Rotate(XYZ.BasisY), BasisZ = Rotate(XYZ.BasisZ) };
            t.Origin = origin - t.OfVector(origin);
            return t;
        }

        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);

        public Transform Multiply(Transform right) => new Transform
        {
            Origin = OfPoint(right.Origin),
            BasisX = OfVector(right.BasisX),
            BasisY = OfVector(right.BasisY),
            BasisZ = OfVector(right.BasisZ)
        };
        public static Transform operator *(Transform left, Transform right) => left.Multiply(right);

        public Transform Inverse
        {
            get
            {
                // The inverse of the 3x3 basis is its adjugate over its determinant.
                XYZ a = BasisX, b = BasisY, c = BasisZ;
                double det = a.DotProduct(b.CrossProduct(c));
                XYZ r0 = b.CrossProduct(c) / det, r1 = c.CrossProduct(a) / det, r2 = a.CrossProduct(b) / det;
                var inv = new Transform
                {
                    BasisX = new XYZ(r0.X, r1.X, r2.X),
                    BasisY = new XYZ(r0.Y, r1.Y, r2.Y),
                    BasisZ = new XYZ(r0.Z, r1.Z, r2.Z)
                };
                inv.Origin = -inv.OfVector(Origin);
                return inv;
            }
        }

        /// <summary>The angle of a rotation about the Z axis that this transform makes in plan.</summary>
        internal double PlanAngle => Math.Atan2(BasisX.Y, BasisX.X);
        internal bool KeepsVertical => BasisZ.IsAlmostEqualTo(XYZ.BasisZ, 1e-7) && Math.Abs(BasisX.Z) < 1e-7 && Math.Abs(BasisY.Z) < 1e-7;
    }

    public enum SetComparisonResult { Disjoint = 2, Overlap = 4, Subset = 8, Superset = 16, Equal = 64 }

    public class IntersectionResult
    {
        public XYZ XYZPoint { get; set; }
        public double Parameter { get; set; }
        public double Distance { get; set; }
    }

    public class IntersectionResultArray : ApiArray<IntersectionResult> { }

    /// <summary>What the API's array classes share: a list that is appended to, counted, indexed and enumerated.</summary>
    public abstract class ApiArray<T> : IEnumerable<T>
    {
        private readonly List<T> _items = new List<T>();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public T get_Item(int index) => _items[index];
        public void Append(T item) => _items.Add(item);
        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class GeometryObject
    {
        /// <summary>
        /// Fixed at true for every object in this stub, including solids built by
        /// GeometryCreationUtilities and transformed copies, whereas Revit gives true only for
        /// geometry read from an element.
        /// </summary>
        public bool IsElementGeometry => true;
    }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
        public abstract double Length { get; }
        public bool IsBound { get; protected set; } = true;
        public abstract XYZ Evaluate(double parameter, bool normalized);
        public abstract Curve CreateTransformed(Transform transform);
        public abstract IntersectionResult Project(XYZ point);
        public double Distance(XYZ point) => Project(point).Distance;
        public abstract SetComparisonResult Intersect(Curve curve, out IntersectionResultArray results);
        public SetComparisonResult Intersect(Curve curve) => Intersect(curve, out _);
    }

    public class Line : Curve
    {
        private readonly XYZ _start, _end;
        private Line(XYZ start, XYZ end, bool bound) { _start = start; _end = end; IsBound = bound; }

        public static Line CreateBound(XYZ start, XYZ end)
        {
            // Only segments shorter than 1e-6 feet are refused here. Revit refuses any curve
            // shorter than its short-curve tolerance, which is far larger, so much shorter
            // segments pass in this stub.
            if (start.DistanceTo(end) < 1e-6) throw new Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance.");
            return new Line(start, end, true);
        }
        public static Line CreateUnbound(XYZ origin, XYZ direction) => new Line(origin, origin + direction.Normalize(), false);

        public XYZ Origin => _start;
        public XYZ Direction => (_end - _start).Normalize();
        public override double Length => IsBound ? _start.DistanceTo(_end) : double.PositiveInfinity;
        public override XYZ GetEndPoint(int index) => index == 0 ? _start : _end;
        public override XYZ Evaluate(double parameter, bool normalized) =>
            _start + Direction * (normalized ? parameter * _start.DistanceTo(_end) : parameter);
        public override Curve CreateTransformed(Transform t) => new Line(t.OfPoint(_start), t.OfPoint(_end), IsBound);

        public override IntersectionResult Project(XYZ point)
        {
            double len = _start.DistanceTo(_end);
            double s = (point - _start).DotProduct(Direction);
            if (IsBound) s = Math.Max(0, Math.Min(len, s));
            XYZ p = _start + Direction * s;
            return new IntersectionResult { XYZPoint = p, Parameter = s, Distance = p.DistanceTo(point) };
        }

        public override SetComparisonResult Intersect(Curve curve, out IntersectionResultArray results)
        {
            results = new IntersectionResultArray();
            const double tol = 1e-6;
            // Only lines are handled: any other curve fails this cast with InvalidCastException,
            // whereas Revit intersects arcs and other curves as well.
            var other = (Line)curve;
            XYZ d1 = _end - _start, d2 = other._end - other._start, r = other._start - _start;
            XYZ n = d1.CrossProduct(d2);
            if (n.GetLength() < tol * d1.GetLength() * d2.GetLength())
            {
                // Parallel: collinear lines overlap along a stretch, other parallel lines are disjoint.
                if (r.CrossProduct(d1).GetLength() > tol * d1.GetLength()) return SetComparisonResult.Disjoint;
                if (!IsBound || !other.IsBound) return SetComparisonResult.Equal;
                double a0 = 0, a1 = d1.GetLength();
                double b0 = r.DotProduct(Direction), b1 = (other._end - _start).DotProduct(Direction);
                if (b0 > b1) { double x = b0; b0 = b1; b1 = x; }
                if (b1 < a0 - tol || b0 > a1 + tol) return SetComparisonResult.Disjoint;
                if (Math.Abs(a0 - b0) < tol && Math.Abs(a1 - b1) < tol) return SetComparisonResult.Equal;
                if (b1 - b0 < tol || a1 - a0 < tol || Math.Min(a1, b1) - Math.Max(a0, b0) < tol)
                {
                    results.Append(new IntersectionResult { XYZPoint = _start + Direction * Math.Max(a0, b0) });
                    return SetComparisonResult.Overlap;
                }
                if (b0 <= a0 + tol && b1 >= a1 - tol) return SetComparisonResult.Subset;
                if (a0 <= b0 + tol && a1 >= b1 - tol) return SetComparisonResult.Superset;
                return SetComparisonResult.Overlap;
            }
            // Skew or crossing: the closest points of the two lines must meet.
            double nn = n.DotProduct(n);
            double t = r.CrossProduct(d2).DotProduct(n) / nn;
            double u = r.CrossProduct(d1).DotProduct(n) / nn;
            XYZ p1 = _start + d1 * t, p2 = other._start + d2 * u;
            if (p1.DistanceTo(p2) > tol) return SetComparisonResult.Disjoint;
            double e1 = tol / d1.GetLength(), e2 = tol / d2.GetLength();
            if (IsBound && (t < -e1 || t > 1 + e1)) return SetComparisonResult.Disjoint;
            if (other.IsBound && (u < -e2 || u > 1 + e2)) return SetComparisonResult.Disjoint;
            results.Append(new IntersectionResult { XYZPoint = p1, Parameter = t * d1.GetLength() });
            return SetComparisonResult.Overlap;
        }
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> _curves = new List<Curve>();
        /// <summary>
        /// Neither Append nor Create checks that each curve starts where the previous one ends, so
        /// a broken loop is accepted here. Revit's CurveLoop throws for curves that are not
        /// contiguous.
        /// </summary>
        public void Append(Curve curve) => _curves.Add(curve);
        public int NumberOfCurves() => _curves.Count;
        public static CurveLoop Create(IList<Curve> curves)
        {
            var loop = new CurveLoop();
            foreach (Curve c in curves) loop.Append(c);
            return loop;
        }
        public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CurveArray : ApiArray<Curve> { }

    public enum ViewDetailLevel { Undefined = 0, Coarse = 1, Medium = 2, Fine = 3 }

    public class Options
    {
        public bool ComputeReferences { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Medium;
        public View View { get; set; }
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> _objects;
        public GeometryElement(IEnumerable<GeometryObject> objects) { _objects = objects.ToList(); }
        public IEnumerator<GeometryObject> GetEnumerator() => _objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        /// <summary>
        /// Only solids are transformed: curves, nested instances and any other objects come back
        /// unmoved, whereas Revit transforms all the geometry. Solids also throw here unless the
        /// transform keeps Z vertical.
        /// </summary>
        public GeometryElement GetTransformed(Transform t) =>
            new GeometryElement(_objects.Select(o => o is Solid s ? SolidUtils.CreateTransformed(s, t) : o));
    }

    /// <summary>
    /// A family's geometry placed by a transform: the symbol geometry is in the family's own
    /// coordinates, the instance geometry in the model's.
    /// </summary>
    public class GeometryInstance : GeometryObject
    {
        private readonly GeometryElement _symbolGeometry;
        public Transform Transform { get; }
        public GeometryInstance(GeometryElement symbolGeometry, Transform transform)
        {
            _symbolGeometry = symbolGeometry;
            Transform = transform;
        }
        public GeometryElement GetInstanceGeometry() => _symbolGeometry.GetTransformed(Transform);
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.Exception
    {
        public ApplicationException(string message) : base(message) { }
    }
    public class ArgumentsInconsistentException : ApplicationException
    {
        public ArgumentsInconsistentException(string message) : base(message) { }
    }
    public class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }
}
