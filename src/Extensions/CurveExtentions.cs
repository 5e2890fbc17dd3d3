/*
 * Geometry helpers on Revit curves for flattening, moving and comparing wall or line locations.
 * Flattening and the endpoint comparisons read only GetEndPoint(0) and GetEndPoint(1). Point
 * matches go through an IsEqual call with the argument 5, and any null curve makes a comparison
 * return false.
 */
using Autodesk.Revit.DB;
using System;

namespace TELTAFEN.Extensions {
    static class CurveExtentions {
        /// <summary>
        /// Rebuilds the curve as a straight line between its endpoints with Z set to 0, so any
        /// curvature is lost. A vertical curve collapses to a single point, which Line.CreateBound
        /// rejects.
        /// </summary>
        public static Curve LiftToZero(this Curve curve) {
            var startPoint = curve.GetEndPoint(0);
            XYZ offsetedStartPoint = new XYZ(startPoint.X, startPoint.Y, 0);
            var endPoint = curve.GetEndPoint(1);
            XYZ offsetedEndPoint = new XYZ(endPoint.X, endPoint.Y, 0);
            Curve newCurve = Line.CreateBound(offsetedStartPoint, offsetedEndPoint);
            return newCurve;
        }
        /// <summary>
        /// Moves the curve up by 3 along Z, in internal units (feet).
        /// </summary>
        public static Curve LiftOneMeter(this Curve curve) {
            var transform = Transform.CreateTranslation(new XYZ(0, 0, 3));
            return curve.CreateTransformed(transform);
        }
        /// <summary>
        /// Compares endpoints in order, to IsEqual's rounding, so reversed curves are reported as not equal.
        /// </summary>
        public static bool IsEqual(this Curve fLine, Curve sLine) {
            if (fLine == null || sLine == null)
                return false;
            var fPoint = fLine.GetEndPoint(0);
            var sPoint = fLine.GetEndPoint(1);
            var sfPoint = sLine.GetEndPoint(0);
            var ssPoint = sLine.GetEndPoint(1);
            bool isStartEqual = fPoint.IsEqual(sfPoint, 5);
            bool isEndEqual = sPoint.IsEqual(ssPoint, 5);
            if (isStartEqual && isEndEqual)
                return true;
            return false;
        }
        /// <summary>
        /// Returns true when this curve's end meets the other curve's start, meaning the other
        /// curve continues it in the same direction.
        /// </summary>
        public static bool IsContinuedByStart(this Curve fLine, Curve sLine) {
            if (fLine == null || sLine == null)
                return false;
            var fPoint = fLine.GetEndPoint(0);
            var sPoint = fLine.GetEndPoint(1);
            var sfPoint = sLine.GetEndPoint(0);
            var ssPoint = sLine.GetEndPoint(1);
            bool isLinked = sPoint.IsEqual(sfPoint, 5);
            return isLinked;
        }
        /// <summary>
        /// Returns true when this curve's end meets the other curve's end, meaning the other curve
        /// runs back toward it reversed.
        /// </summary>
        public static bool IsContinuedByEnd(this Curve fLine, Curve sLine) {
            if (fLine == null || sLine == null)
                return false;
            var fPoint = fLine.GetEndPoint(0);
            var sPoint = fLine.GetEndPoint(1);
            var sfPoint = sLine.GetEndPoint(0);
            var ssPoint = sLine.GetEndPoint(1);
            bool isLinked = sPoint.IsEqual(ssPoint, 5);
            return isLinked;
        }
        /// <summary>
        /// Any of the four endpoint pairings counts, so the direction of either curve does not
        /// matter.
        /// </summary>
        public static bool IsContinued(this Curve fLine, Curve sLine) {
            if (fLine == null || sLine == null)
                return false;
            var fPoint = fLine.GetEndPoint(0);
            var sPoint = fLine.GetEndPoint(1);
            var sfPoint = sLine.GetEndPoint(0);
            var ssPoint = sLine.GetEndPoint(1);
            return fPoint.IsEqual(sfPoint, 5) || fPoint.IsEqual(ssPoint, 5) || sPoint.IsEqual(sfPoint, 5) || sPoint.IsEqual(ssPoint, 5);
        }
        /// <summary>
        /// Casts both curves to Line and treats an equal direction or an opposite direction (by
        /// IsInverse) as parallel.
        /// </summary>
        public static bool IsParallel(this Curve fCurve, Curve sCurve) {
            if (fCurve == null || sCurve == null)
                return false;
            var fLine = fCurve as Line;
            var sLine = sCurve as Line;
            return fLine.Direction.IsEqual(sLine.Direction, 5) || fLine.Direction.IsInverse(sLine.Direction);
        }
        /// <summary>
        /// Returns the unit vector of the line direction crossed with +Z, which is the direction
        /// turned 90 degrees clockwise as seen from above. For example, direction (1,0,0) gives
        /// (0,-1,0). The helper line built from the midpoint changes only the normalisation.
        /// </summary>
        public static XYZ GetPerpendicular(this Curve curve) {
            var curveDirection = (curve as Line).Direction.Normalize();
            var basePoint = curve.Evaluate(0.5, true);
            var zOrt = new XYZ(0, 0, 1);
            var perp = curveDirection.CrossProduct(zOrt);
            var endPerp = basePoint + perp.Multiply(10);
            var perpendicularLine = Line.CreateBound(basePoint, endPerp);
            return perpendicularLine.Direction.Normalize();
        }
    }
}
