/*
 * Basket location values: Inside or Outside, with None (-1) meaning unset.
 */
namespace TELTAFEN.Enums
{
    internal enum BasketLocationType
    {
        None = -1,
        Inside = 0,
        Outside = 1
    }
}
