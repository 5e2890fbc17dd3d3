/*
 * Tolerant comparisons for Revit XYZ vectors. IsEqual compares coordinates rounded to a given
 * number of decimals (5 by default). IsInverse tests whether the two vectors sum to zero length.
 */
using Autodesk.Revit.DB;
using System;

namespace TELTAFEN.Extensions
{
    internal static class XYZExtension
    {
        public static bool IsEqual(this XYZ a, XYZ b, int round = 5)
        {
            if (a == null || b == null)
                return false;

            return Math.Round(a.X, round) == Math.Round(b.X, round) &&
                   Math.Round(a.Y, round) == Math.Round(b.Y, round) &&
                   Math.Round(a.Z, round) == Math.Round(b.Z, round);
        }

        public static bool IsInverse(this XYZ a, XYZ b)
        {
            var vector = a + b;
            return vector.IsZeroLength();
        }
    }
}
