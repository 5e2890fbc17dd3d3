/*
 * Floor position values: First, Typical or Last, with None (-1) meaning unset.
 */
namespace TELTAFEN.Enums
{
    internal enum FloorType
    {
        None = -1,
        First = 0,
        Typical = 1,
        Last = 2
    }
}
