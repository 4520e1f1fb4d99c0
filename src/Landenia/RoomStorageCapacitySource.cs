namespace Landenia
{
    /// <summary>
    /// Storage capacity from the rooms: the base capacity plus the StorageCapacityEffectData of
    /// every item placed in the given grids at the moment of reading, so a sold shelf no longer
    /// counts.
    /// </summary>
    public class RoomStorageCapacitySource : IStorageCapacitySource
    {
        private readonly int _baseCapacity;
        private readonly RoomGrid[] _roomGrids;

        public RoomStorageCapacitySource(int baseCapacity, RoomGrid[] roomGrids)
        {
            _baseCapacity = baseCapacity;
            _roomGrids = roomGrids;
        }

        public int Capacity
        {
            get
            {
                int capacity = _baseCapacity;
                if (_roomGrids == null)
                    return capacity;

                foreach (RoomGrid roomGrid in _roomGrids)
                {
                    if (roomGrid == null)
                        continue;

                    foreach (PlacedItem item in roomGrid.PlacedItems)
                    {
                        if (item.Data != null && item.Data.TryGetEffect<StorageCapacityEffectData>(out var effect))
                            capacity += effect.Capacity;
                    }
                }

                return capacity;
            }
        }
    }
}
