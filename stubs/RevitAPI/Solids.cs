// Stand-in for the Revit API's solids (Autodesk.Revit.DB), written from the add-in's calls. Revit is a
// CAD host that is not rebuilt here. A Solid is held as prisms: a plane polygon region (outer loops
// counter-clockwise, holes clockwise) between two heights, its sides vertical. Every solid that the
// add-in reads or builds is one, so faces, edges, volumes, line intersections and the boolean
// operations are exact; the 2D polygon work under the boolean operations is handed to Clipper2.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;

namespace Autodesk.Revit.DB
{
    internal class Prism
    {
        public PathsD Region;
        public double ZMin, ZMax;
        public Prism(PathsD region, double zMin, double zMax) { Region = region; ZMin = zMin; ZMax = zMax; }
        public double Height => ZMax - ZMin;
    }

    public class Solid : GeometryObject
    {
        internal const int Precision = 6;
        internal const double Eps = 1e-6;
        internal readonly List<Prism> Prisms;

        internal Solid(IEnumerable<Prism> prisms) { Prisms = prisms.Where(p => p.Height > Eps && Math.Abs(Clipper.Area(p.Region)) > Eps).ToList(); }

        /// <summary>A prism from a plan polygon (any winding) between two heights.</summary>
        internal static Solid FromPolygon(IEnumerable<XYZ> polygon, double zMin, double zMax)
        {
            var path = new PathD(polygon.Select(p => new PointD(p.X, p.Y)));
            if (Clipper.Area(path) < 0) path.Reverse();
            return new Solid(new[] { new Prism(new PathsD { path }, Math.Min(zMin, zMax), Math.Max(zMin, zMax)) });
        }

        public double Volume => Prisms.Sum(p => Clipper.Area(p.Region) * p.Height);

        public double SurfaceArea => Faces.Cast<Face>().Sum(f => f.Area);

        public XYZ ComputeCentroid()
        {
            double v = 0, x = 0, y = 0, z = 0;
            foreach (Prism p in Prisms)
            {
                foreach (PathD path in p.Region)
                {
                    // Each loop adds its signed area's first moments; holes subtract.
                    for (int i = 0; i < path.Count; i++)
                    {
                        PointD a = path[i], b = path[(i + 1) % path.Count];
                        double cross = a.x * b.y - b.x * a.y;
                        double area = cross / 2 * p.Height;
                        v += area;
                        x += (a.x + b.x) / 3 * area;
                        y += (a.y + b.y) / 3 * area;
                        z += (p.ZMin + p.ZMax) / 2 * area;
                    }
                }
            }
            return v == 0 ? XYZ.Zero : new XYZ(x / v, y / v, z / v);
        }

        public FaceArray Faces
        {
            get
            {
                // Only the solid's boundary: a top or bottom less what the prism touching it covers,
                // and a side carried on over the same plan edge of the prism above.
                var faces = new FaceArray();
                var sides = new List<PlanarFace>();
                foreach (Prism p in Prisms)
                {
                    foreach (bool top in new[] { true, false })
                    {
                        double z = top ? p.ZMax : p.ZMin;
                        PathsD region = p.Region;
                        foreach (Prism q in Prisms.Where(q => Math.Abs((top ? q.ZMin : q.ZMax) - z) <= Eps))
                            region = Clipper.Difference(region, q.Region, FillRule.NonZero, Precision);
                        if (Math.Abs(Clipper.Area(region)) > Eps) faces.Append(PlanarFace.Horizontal(region, z, top));
                    }
                    foreach (PathD path in p.Region)
                        for (int i = 0; i < path.Count; i++)
                        {
                            PlanarFace side = PlanarFace.Side(path[i], path[(i + 1) % path.Count], p.ZMin, p.ZMax);
                            if (sides.Any(f => f.CarryUp(side))) continue;
                            sides.Add(side);
                            faces.Append(side);
                        }
                }
                return faces;
            }
        }

        public EdgeArray Edges
        {
            get
            {
                var edges = new EdgeArray();
                // Each prism gives its own edges, three per plan vertex. Edges shared by stacked
                // prisms therefore come twice, and edges that lie inside the solid are listed too,
                // whereas Revit lists each edge of the solid's boundary once.
                foreach (Prism p in Prisms)
                    foreach (PathD path in p.Region)
                        for (int i = 0; i < path.Count; i++)
                        {
                            PointD a = path[i], b = path[(i + 1) % path.Count];
                            edges.Append(new Edge(new XYZ(a.x, a.y, p.ZMax), new XYZ(b.x, b.y, p.ZMax)));
                            edges.Append(new Edge(new XYZ(a.x, a.y, p.ZMin), new XYZ(b.x, b.y, p.ZMin)));
                            edges.Append(new Edge(new XYZ(a.x, a.y, p.ZMin), new XYZ(a.x, a.y, p.ZMax)));
                        }
                return edges;
            }
        }

        internal static bool Inside(PathsD region, double x, double y)
        {
            // Non-zero winding over all loops: holes wind the other way.
            int winding = 0;
            foreach (PathD path in region)
            {
                var r = Clipper.PointInPolygon(new PointD(x, y), path, Precision);
                if (r == PointInPolygonResult.IsOn) return true;
                if (r == PointInPolygonResult.IsInside) winding += Clipper.Area(path) > 0 ? 1 : -1;
            }
            return winding != 0;
        }

        /// <summary>The stretches of a straight curve that lie inside the solid, as curve parameters.</summary>
        internal List<(double, double)> InsideIntervals(Curve curve)
        {
            XYZ a = curve.GetEndPoint(0), b = curve.GetEndPoint(1);
            double len = a.DistanceTo(b);
            var intervals = new List<(double, double)>();
            foreach (Prism p in Prisms)
            {
                // Clip by height first, then by the plan region.
                double t0 = 0, t1 = 1;
                if (Math.Abs(b.Z - a.Z) < 1e-12)
                {
                    if (a.Z < p.ZMin - Eps || a.Z > p.ZMax + Eps) continue;
                }
                else
                {
                    double u0 = (p.ZMin - a.Z) / (b.Z - a.Z), u1 = (p.ZMax - a.Z) / (b.Z - a.Z);
                    t0 = Math.Max(t0, Math.Min(u0, u1));
                    t1 = Math.Min(t1, Math.Max(u0, u1));
                    if (t1 <= t0) continue;
                }
                var cuts = new List<double> { t0, t1 };
                double dx = b.X - a.X, dy = b.Y - a.Y;
                foreach (PathD path in p.Region)
                    for (int i = 0; i < path.Count; i++)
                    {
                        PointD c = path[i], d = path[(i + 1) % path.Count];
                        double ex = d.x - c.x, ey = d.y - c.y;
                        double den = dx * ey - dy * ex;
                        if (Math.Abs(den) < 1e-12) continue;
                        double t = ((c.x - a.X) * ey - (c.y - a.Y) * ex) / den;
                        double s = ((c.x - a.X) * dy - (c.y - a.Y) * dx) / den;
                        if (s >= -1e-9 && s <= 1 + 1e-9 && t > t0 && t < t1) cuts.Add(t);
                    }
                cuts.Sort();
                for (int i = 0; i + 1 < cuts.Count; i++)
                {
                    double m = (cuts[i] + cuts[i + 1]) / 2;
                    if (cuts[i + 1] - cuts[i] > 1e-12 && Inside(p.Region, a.X + dx * m, a.Y + dy * m))
                        intervals.Add((cuts[i] * len, cuts[i + 1] * len));
                }
            }
            // Stretches that touch are joined.
            var merged = new List<(double, double)>();
            foreach (var iv in intervals.OrderBy(i => i.Item1))
            {
                if (merged.Count > 0 && iv.Item1 <= merged[merged.Count - 1].Item2 + Eps)
                    merged[merged.Count - 1] = (merged[merged.Count - 1].Item1, Math.Max(merged[merged.Count - 1].Item2, iv.Item2));
                else merged.Add(iv);
            }
            return merged.Where(iv => iv.Item2 - iv.Item1 > Eps).ToList();
        }

        /// <summary>
        /// The options are ignored, and the curve is taken as the straight line between its end
        /// points, so an arc would be cut as its chord. Revit follows the curve itself.
        /// </summary>
        public SolidCurveIntersection IntersectWithCurve(Curve curve, SolidCurveIntersectionOptions options)
        {
            XYZ a = curve.GetEndPoint(0), b = curve.GetEndPoint(1);
            XYZ dir = (b - a).Normalize();
            var inside = InsideIntervals(curve);
            return new SolidCurveIntersection(inside.Select(iv => (Curve)Line.CreateBound(a + dir * iv.Item1, a + dir * iv.Item2)).ToList());
        }
    }

    /// <summary>The segments inside the solid are given, as Revit gives them by default.</summary>
    public class SolidCurveIntersectionOptions { }

    public class SolidCurveIntersection : IEnumerable<Curve>
    {
        private readonly List<Curve> _segments;
        internal SolidCurveIntersection(List<Curve> segments) { _segments = segments; }
        public int SegmentCount => _segments.Count;
        public Curve GetCurveSegment(int index) => _segments[index];
        public IEnumerator<Curve> GetEnumerator() => _segments.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Edge : GeometryObject
    {
        private readonly XYZ _a, _b;
        internal Edge(XYZ a, XYZ b) { _a = a; _b = b; }
        public Curve AsCurve() => Line.CreateBound(_a, _b);
    }

    public class EdgeArray : ApiArray<Edge> { }

    public class EdgeArrayArray : ApiArray<EdgeArray> { }

    public class FaceArray : ApiArray<Face> { }

    public abstract class Face : GeometryObject
    {
        public abstract double Area { get; }
        public abstract EdgeArrayArray EdgeLoops { get; }
        public abstract XYZ ComputeNormal(UV point);
        public abstract IntersectionResult Project(XYZ point);
        public abstract SetComparisonResult Intersect(Curve curve);
        public SetComparisonResult Intersect(Curve curve, out IntersectionResultArray results)
        {
            results = new IntersectionResultArray();
            var r = Intersect(curve);
            if (r == SetComparisonResult.Overlap && this is PlanarFace pf)
            {
                XYZ a = curve.GetEndPoint(0), b = curve.GetEndPoint(1);
                double den = (b - a).DotProduct(pf.FaceNormal);
                if (Math.Abs(den) > 1e-12)
                    results.Append(new IntersectionResult { XYZPoint = a + (b - a) * ((pf.Origin - a).DotProduct(pf.FaceNormal) / den) });
            }
            return r;
        }
    }

    /// <summary>A prism's face: a horizontal top or bottom face, or a vertical side rectangle.</summary>
    public class PlanarFace : Face
    {
        private PathsD _region;          // horizontal faces
        private XYZ _a, _b;              // side faces: the plan edge from a to b
        private double _z0, _z1;

        public XYZ FaceNormal { get; private set; }
        public XYZ Origin { get; private set; }
        public XYZ XVector { get; private set; }

        /// <summary>
        /// Horizontal faces get no XVector, so it stays null on a top or bottom face, whereas Revit
        /// gives every planar face one.
        /// </summary>
        internal static PlanarFace Horizontal(PathsD region, double z, bool top)
        {
            PointD o = region[0][0];
            return new PlanarFace
            {
                _region = region, _z0 = z, _z1 = z,
                FaceNormal = top ? XYZ.BasisZ : -XYZ.BasisZ,
                Origin = new XYZ(o.x, o.y, z)
            };
        }

        internal static PlanarFace Side(PointD a, PointD b, double z0, double z1)
        {
            XYZ pa = new XYZ(a.x, a.y, 0), pb = new XYZ(b.x, b.y, 0);
            XYZ dir = (pb - pa).Normalize();
            return new PlanarFace
            {
                _a = pa, _b = pb, _z0 = z0, _z1 = z1,
                FaceNormal = new XYZ(dir.Y, -dir.X, 0),
                Origin = new XYZ(a.x, a.y, z0),
                XVector = dir
            };
        }

        /// <summary>Takes in the side above it on the same plan edge, if that is what the given side is.</summary>
        internal bool CarryUp(PlanarFace above)
        {
            if (Math.Abs(_z1 - above._z0) > Solid.Eps || !_a.IsAlmostEqualTo(above._a, Solid.Eps) || !_b.IsAlmostEqualTo(above._b, Solid.Eps)) return false;
            _z1 = above._z1;
            return true;
        }

        public override double Area => _region != null ? Math.Abs(Clipper.Area(_region)) : _a.DistanceTo(_b) * (_z1 - _z0);

        public override EdgeArrayArray EdgeLoops
        {
            get
            {
                var loops = new EdgeArrayArray();
                if (_region != null)
                {
                    foreach (PathD path in _region)
                    {
                        var loop = new EdgeArray();
                        int n = path.Count;
                        for (int i = 0; i < n; i++)
                        {
                            PointD a = path[i], b = path[(i + 1) % n];
                            // A face's loops run counter-clockwise about its normal, so a bottom face's run the other way.
                            if (FaceNormal.Z < 0) { a = path[(n - i) % n]; b = path[n - 1 - i]; }
                            loop.Append(new Edge(new XYZ(a.x, a.y, _z0), new XYZ(b.x, b.y, _z0)));
                        }
                        loops.Append(loop);
                    }
                }
                else
                {
                    XYZ p0 = _a + XYZ.BasisZ * _z0, p1 = _b + XYZ.BasisZ * _z0, p2 = _b + XYZ.BasisZ * _z1, p3 = _a + XYZ.BasisZ * _z1;
                    var loop = new EdgeArray();
                    loop.Append(new Edge(p0, p1)); loop.Append(new Edge(p1, p2)); loop.Append(new Edge(p2, p3)); loop.Append(new Edge(p3, p0));
                    loops.Append(loop);
                }
                return loops;
            }
        }

        public override XYZ ComputeNormal(UV point) => FaceNormal;

        private bool Contains(XYZ p)
        {
            if (_region != null) return Solid.Inside(_region, p.X, p.Y);
            double s = (new XYZ(p.X, p.Y, 0) - _a).DotProduct(XVector);
            return s >= -Solid.Eps && s <= _a.DistanceTo(_b) + Solid.Eps && p.Z >= _z0 - Solid.Eps && p.Z <= _z1 + Solid.Eps;
        }

        public override IntersectionResult Project(XYZ point)
        {
            double d = (point - Origin).DotProduct(FaceNormal);
            XYZ p = point - FaceNormal * d;
            if (!Contains(p)) return null;
            return new IntersectionResult { XYZPoint = p, Distance = Math.Abs(d) };
        }

        public override SetComparisonResult Intersect(Curve curve)
        {
            XYZ a = curve.GetEndPoint(0), b = curve.GetEndPoint(1);
            double da = (a - Origin).DotProduct(FaceNormal), db = (b - Origin).DotProduct(FaceNormal);
            if (Math.Abs(da - db) < 1e-12)
                return Math.Abs(da) < Solid.Eps && (Contains(a) || Contains(b)) ? SetComparisonResult.Subset : SetComparisonResult.Disjoint;
            double t = da / (da - db);
            if (curve.IsBound && (t < -1e-9 || t > 1 + 1e-9)) return SetComparisonResult.Disjoint;
            return Contains(a + (b - a) * t) ? SetComparisonResult.Overlap : SetComparisonResult.Disjoint;
        }
    }

    public enum BooleanOperationsType { Union = 0, Difference = 1, Intersect = 2 }

    public static class BooleanOperationsUtils
    {
        public static Solid ExecuteBooleanOperation(Solid solid0, Solid solid1, BooleanOperationsType type)
        {
            // Cut both solids into slabs at every height where one of their prisms starts or ends;
            // in each slab the operation is a 2D one on the plan regions.
            var heights = new List<double>();
            foreach (double z in solid0.Prisms.Concat(solid1.Prisms).SelectMany(p => new[] { p.ZMin, p.ZMax }).OrderBy(z => z))
                if (heights.Count == 0 || z - heights[heights.Count - 1] > Solid.Eps) heights.Add(z);
            var slabs = new List<Prism>();
            for (int i = 0; i + 1 < heights.Count; i++)
            {
                double z0 = heights[i], z1 = heights[i + 1];
                PathsD a = RegionAt(solid0, z0, z1), b = RegionAt(solid1, z0, z1);
                PathsD r;
                switch (type)
                {
                    case BooleanOperationsType.Union: r = Clipper.Union(a, b, FillRule.NonZero, Solid.Precision); break;
                    case BooleanOperationsType.Intersect: r = Clipper.Intersect(a, b, FillRule.NonZero, Solid.Precision); break;
                    default: r = Clipper.Difference(a, b, FillRule.NonZero, Solid.Precision); break;
                }
                if (Math.Abs(Clipper.Area(r)) <= Solid.Eps) continue;
                Prism last = slabs.Count > 0 ? slabs[slabs.Count - 1] : null;
                // A slab that carries on the one below with the same region makes one prism with it.
                if (last != null && Math.Abs(last.ZMax - z0) <= Solid.Eps
                    && Math.Abs(Clipper.Area(Clipper.Xor(last.Region, r, FillRule.NonZero, Solid.Precision))) <= Solid.Eps)
                    last.ZMax = z1;
                else slabs.Add(new Prism(r, z0, z1));
            }
            return new Solid(slabs);
        }

        private static PathsD RegionAt(Solid solid, double z0, double z1)
        {
            var paths = new PathsD();
            foreach (Prism p in solid.Prisms.Where(p => p.ZMin <= z0 + Solid.Eps && p.ZMax >= z1 - Solid.Eps))
                paths = paths.Count == 0 ? new PathsD(p.Region) : Clipper.Union(paths, p.Region, FillRule.NonZero, Solid.Precision);
            return paths;
        }
    }

    public static class SolidUtils
    {
        /// <summary>
        /// Scaling or shear in plan is accepted as long as Z stays vertical, while Revit requires a
        /// conformal transform and throws otherwise. Rotations that tilt Z, which Revit takes,
        /// throw here.
        /// </summary>
        public static Solid CreateTransformed(Solid solid, Transform transform)
        {
            if (!transform.KeepsVertical)
                throw new Exceptions.InvalidOperationException("The stand-in's solids are prisms: only rotations about Z and translations keep them.");
            return new Solid(solid.Prisms.Select(p =>
            {
                var region = new PathsD(p.Region.Select(path => new PathD(path.Select(q =>
                {
                    XYZ t = transform.OfPoint(new XYZ(q.x, q.y, 0));
                    return new PointD(t.X, t.Y);
                }))));
                // A mirror turns the loops around; they are turned back so that outer loops stay counter-clockwise.
                if (transform.BasisX.CrossProduct(transform.BasisY).Z < 0) foreach (PathD path in region) path.Reverse();
                return new Prism(region, p.ZMin + transform.Origin.Z, p.ZMax + transform.Origin.Z);
            }));
        }
    }

    public class SolidOptions
    {
        public ElementId MaterialId { get; set; }
        public ElementId GraphicsStyleId { get; set; }
        public SolidOptions(ElementId materialId, ElementId graphicsStyleId) { MaterialId = materialId; GraphicsStyleId = graphicsStyleId; }
    }

    public static class GeometryCreationUtilities
    {
        /// <summary>
        /// A loft between a loop and its shifted copy. Shifted up or down, the loop's plan polygon
        /// makes the prism; shifted sideways, a loop in a vertical plane sweeps its plan segment along
        /// the shift, between the loop's lowest and highest points.
        /// </summary>
        public static Solid CreateLoftGeometry(IList<CurveLoop> profileLoops, SolidOptions solidOptions)
        {
            // Only the first loop's start points and the offset from its first point to the last
            // loop's first point are used, so arcs count as chords. Loops in between, the last
            // loop's own shape and the solid options are ignored, whereas Revit lofts through
            // every loop and applies the material and graphics style.
            List<XYZ> loop = profileLoops[0].Select(c => c.GetEndPoint(0)).ToList();
            XYZ shift = profileLoops[profileLoops.Count - 1].First().GetEndPoint(0) - loop[0];
            double zMin = loop.Min(p => p.Z), zMax = loop.Max(p => p.Z);
            XYZ plan = new XYZ(shift.X, shift.Y, 0);
            if (plan.GetLength() < Solid.Eps)
                return Solid.FromPolygon(loop, zMin, zMin + shift.Z);
            if (Math.Abs(shift.Z) > Solid.Eps || zMax - zMin < Solid.Eps)
                throw new Exceptions.InvalidOperationException("The stand-in's solids are prisms: this loft would not be one.");
            // The loop stands in a vertical plane: its plan is a segment, swept along the shift.
            XYZ axis = new XYZ(loop[1].X - loop[0].X, loop[1].Y - loop[0].Y, 0);
            if (axis.GetLength() < Solid.Eps) axis = loop.Select(p => new XYZ(p.X - loop[0].X, p.Y - loop[0].Y, 0)).OrderByDescending(v => v.GetLength()).First();
            axis = axis.Normalize();
            double sMin = loop.Min(p => (p - loop[0]).DotProduct(axis)), sMax = loop.Max(p => (p - loop[0]).DotProduct(axis));
            XYZ a = new XYZ(loop[0].X, loop[0].Y, 0) + axis * sMin, b = new XYZ(loop[0].X, loop[0].Y, 0) + axis * sMax;
            return Solid.FromPolygon(new[] { a, b, b + plan, a + plan }, zMin, zMax);
        }
    }
}
