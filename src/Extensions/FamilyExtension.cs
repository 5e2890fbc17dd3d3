/*
 * Geometry helpers for Revit family instances. GetSolids and GetMaxSolid read coarse-detail
 * geometry, including non-visible objects, from the instance's transformed symbol geometry and
 * from the element's own geometry, and return null instead of throwing. InFrontOfOtherFI builds a
 * 2000 mm line through the instance's location along its facing direction. It then uses GetSolids
 * on each other instance to test whether that line crosses any of their solids.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELTAFEN.Extensions
{
    internal static class FamilyExtension
    {
        /// <summary>
        /// Returns the solids with positive volume, taken from the instance geometry when it holds
        /// any solid, otherwise from the element's own geometry. Returns null when neither has
        /// solids or when anything throws.
        /// </summary>
        public static List<Solid> GetSolids(this FamilyInstance elem)
        {
            try
            {
                Options geoOption = new Options
                {
                    ComputeReferences = true,
                    IncludeNonVisibleObjects = true,
                    DetailLevel = ViewDetailLevel.Coarse,
                };

                var geoElem = elem.get_Geometry(geoOption);
                var geometryInstance = geoElem.FirstOrDefault(g => g is GeometryInstance) as GeometryInstance ;
                var symbolGeometry = geometryInstance?.GetInstanceGeometry();

                var solidsLst = new List<Solid>();
                // Symbol solids take priority. If any exist, the element's own solids are ignored,
                // so symbol solids that all have zero volume produce an empty list rather than
                // null.
                if (symbolGeometry != null && symbolGeometry.Any(i => i is Solid))
                {
                    solidsLst = symbolGeometry.Where(it => it is Solid).Where(it => (it as Solid).Volume > 0).Cast<Solid>().ToList();
                }
                else if (geoElem.Any(g => g is Solid))
                {
                    solidsLst = geoElem.Where(it => it is Solid && (it as Solid).Volume > 0).Cast<Solid>().ToList();
                }
                else
                    return null;

                return solidsLst;
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike GetSolids, this merges non-zero-volume solids from both sources, including
        /// negative volumes, and returns the one with the largest absolute volume. On a tie the
        /// first in merged order wins, so symbol solids come first.
        /// </summary>
        public static Solid GetMaxSolid(this FamilyInstance elem)
        {
            try
            {
                Options geoOption = new Options
                {
                    ComputeReferences = true,
                    IncludeNonVisibleObjects = true,
                    DetailLevel = ViewDetailLevel.Coarse,
                };

                var geoElem = elem.get_Geometry(geoOption);
                var geometryInstance = geoElem.FirstOrDefault(g => g is GeometryInstance) as GeometryInstance;
                var symbolGeometry = geometryInstance?.GetInstanceGeometry();

                var solidsLst = new List<Solid>();

                // Проверяем solids в символе
                if (symbolGeometry != null && symbolGeometry.Any(i => i is Solid))
                {
                    solidsLst.AddRange(symbolGeometry
                        .Where(it => it is Solid solid && solid.Volume != 0)
                        .Cast<Solid>());
                }

                // Проверяем solids в геометрии элемента
                if (geoElem.Any(g => g is Solid))
                {
                    solidsLst.AddRange(geoElem
                        .Where(it => it is Solid solid && solid.Volume != 0)
                        .Cast<Solid>());
                }

                // Если нет solids, возвращаем null
                if (solidsLst.Count == 0)
                    return null;

                // Находим максимальный по модулю объем
                double maxSolidVolume = solidsLst.Max(s => Math.Abs(s.Volume));
                // Exact equality works because maxSolidVolume was computed from this same list.
                var maxSolid = solidsLst.First(s => Math.Abs(s.Volume) == maxSolidVolume);

                return maxSolid;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool InFrontOfOtherFI(this FamilyInstance instance, IList<FamilyInstance> otherFIS)
        {
            bool result = false;
            // The cast yields null for instances without a point location, and reading Point then
            // throws, because this method catches nothing.
            var pointLocation = (instance.Location as LocationPoint).Point;
            // 1000 mm is converted to internal feet, so the line runs from 1000 mm in front of the
            // point to 1000 mm behind it.
            var minus = -instance.FacingOrientation*UnitUtils.ConvertToInternalUnits(1000, DisplayUnitType.DUT_MILLIMETERS);
            var p1 = pointLocation.Add(minus);
            var plus = instance.FacingOrientation*UnitUtils.ConvertToInternalUnits(1000, DisplayUnitType.DUT_MILLIMETERS);
            var p2 = pointLocation.Add(plus);
            var faceLine = Line.CreateBound(p2, p1);
            foreach (var fi in otherFIS)
            {
                // Instances whose geometry cannot be read are skipped rather than counted as hits.
                var solids = GetSolids(fi);
                if (solids == null)
                    continue;
                foreach (Solid solid in solids)
                {
                 // A non-zero segment count means the line passes through this solid. The first
                 // hit ends both loops.
                 var intersection = solid.IntersectWithCurve(faceLine, new SolidCurveIntersectionOptions());
                if (intersection.SegmentCount != 0)
                {
                    result = true;
                    break;
                }
                }
                if (result)
                {
                    break;
                }
            }
            return result;
        }
    }
}
