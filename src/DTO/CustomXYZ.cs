/*
 * A Revit point whose Equals and == compare X, Y and Z exactly, so points can be matched by value
 * instead of by reference.
 */
using Autodesk.Revit.DB;

namespace TELTAFEN.DTO
{
    class CustomXYZ : XYZ
    {
        public CustomXYZ() { }
        public CustomXYZ(double X, double Y, double Z) : base(X, Y, Z) { }
        public CustomXYZ(XYZ point) : this(point.X, point.Y, point.Z) { }
        public override bool Equals(object obj)
        {
            if (!(obj is CustomXYZ item))
                return false;

            if (this == item) return true;

            return false;
        }

        public override int GetHashCode()
        {
            // The coordinate sum is truncated toward zero, so equal points always share a hash.
            // Example: (1.2, 2.5, 0.4) sums to 4.1 and hashes to 4.
            return (int)(X + Y + Z);
        }

        public static bool operator ==(CustomXYZ a, CustomXYZ b)
        {
            if (a is null || b is null)
                return false;
            // Coordinates are compared with exact floating-point equality, with no tolerance.
            if (a.X == b.X && a.Y == b.Y && a.Z == b.Z)
                return true;
            return false;
        }

        public static bool operator !=(CustomXYZ a, CustomXYZ b) => !(a == b);
    }
}
