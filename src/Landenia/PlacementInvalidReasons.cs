/*
 * Reasons a placement is invalid; None is the zero default.
 */
namespace Landenia
{
    public enum PlacementInvalidReasons
    {
        None = 0,
        NoBuildSurface = 1,
        IncompatibleRoom = 2,
        OutsideRoom = 3,
        Occupied = 4,
        NotEnoughMoney = 5,
    }
}
