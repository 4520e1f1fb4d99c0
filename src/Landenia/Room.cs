namespace Landenia
{
    /// <summary>
    /// Runtime state of a room: its data and how far it is unlocked. Only a room available for
    /// repair can be opened.
    /// </summary>
    public class Room
    {
        public Room(RoomData roomData, RoomAccessState accessState)
        {
            RoomData = roomData;
            AccessState = accessState;
        }

        public RoomData RoomData { get; }
        public RoomAccessState AccessState { get; private set; }
        public bool CanRepair => AccessState == RoomAccessState.AvailableForRepair;

        public bool TryOpen()
        {
            if (!CanRepair)
                return false;

            AccessState = RoomAccessState.Open;
            return true;
        }
    }
}
