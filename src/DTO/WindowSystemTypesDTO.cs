/*
 * Describes a window system by window and radiator sizes together with a system type.
 */
using TELTAFEN.Model;
using Autodesk.Revit.DB;

namespace TELTAFEN.DTO
{
    internal class WindowSystemTypesDTO
    {
        public int windowLength;
        public int windowHeight;
        public int radiatorLength;
        public int radiatorHeight;
        public Enums.WindowSystemType systemType;

        public override bool Equals(object obj)
        {
            if (obj is WindowSystemTypesDTO item)
            {
                return this == item;
            }
            return false;
        }

        /// <summary>
        /// Only the four size fields are compared; systemType does not take part, so two entries
        /// that differ only in type are equal.
        /// </summary>
        public static bool operator ==(WindowSystemTypesDTO a, WindowSystemTypesDTO b)
        {
            return a.windowLength == b.windowLength &&
                a.windowHeight == b.windowHeight &&
                a.radiatorLength == b.radiatorLength &&
                a.radiatorHeight == b.radiatorHeight;
        }

        /// <summary>
        /// Defined as the negation of ==, so it also ignores systemType.
        /// </summary>
        public static bool operator !=(WindowSystemTypesDTO a, WindowSystemTypesDTO b)
        {
            return !(a == b);
        }
    }    
}
