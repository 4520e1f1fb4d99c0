/*
 * Groups placeable items into decor and equipment.
 */
namespace Landenia
{
    public enum PlaceableCategory
    {
        Decor,
        Equipment
    }
}
