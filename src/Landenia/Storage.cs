using System.Collections.Generic;

namespace Landenia
{
    /// <summary>
    /// Counts the monsters held per type. Capacity is read from its source on every access, so it
    /// follows the rooms' shelves; a type whose count drops to zero leaves Monsters.
    /// </summary>
    public class Storage
    {
        private readonly IStorageCapacitySource _capacitySource;
        private readonly Dictionary<MonsterData, int> _monsters = new();

        public Storage(IStorageCapacitySource capacitySource)
        {
            _capacitySource = capacitySource;
        }

        public IReadOnlyDictionary<MonsterData, int> Monsters => _monsters;
        public int Count { get; private set; }
        public int Capacity => _capacitySource.Capacity;

        public bool Contains(MonsterData monster)
        {
            return monster != null && _monsters.ContainsKey(monster);
        }

        /// <summary>
        /// Refused when the storage already holds Capacity monsters.
        /// </summary>
        public bool TryAdd(MonsterData monster)
        {
            if (monster == null)
                return false;

            if (Count >= Capacity)
                return false;

            _monsters.TryGetValue(monster, out int count);
            _monsters[monster] = count + 1;
            Count++;
            return true;
        }

        public bool TryRemove(MonsterData monster)
        {
            if (!Contains(monster))
                return false;

            int count = _monsters[monster] - 1;
            if (count > 0)
                _monsters[monster] = count;
            else
                _monsters.Remove(monster);

            Count--;
            return true;
        }

        /// <summary>
        /// True when the capacity less the amount still holds every monster. Example: 3 held of 10
        /// allows a decrease of up to 7.
        /// </summary>
        public bool CanDecreaseCapacityBy(int amount)
        {
            return Capacity - amount >= Count;
        }
    }
}
