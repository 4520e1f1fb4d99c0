/*
 * Room access states, numbered from locked through repairable to open.
 */
namespace Landenia
{
    public enum RoomAccessState
    {
        LockedByProgression = 0,
        AvailableForRepair = 1,
        Open = 2,
    }
}
