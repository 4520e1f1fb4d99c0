/*
 * Keeps the set of unlocked monster kinds and exposes it through IMonsterUnlockSource. The
 * Unlocked event fires once for each newly added kind. Awake adds the Inspector list, and Start
 * can add every kind the warehouse reports as stocked. Execution order 100 runs its callbacks
 * after those of default-ordered scripts.
 */
using System;
using System.Collections.Generic;
using Landenia;
using UnityEngine;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Реестр открытых видов монстров (лаборатория / бестиарий).
    /// </summary>
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(100)]
    public sealed class LabMonsterUnlockRegistry : MonoBehaviour, IMonsterUnlockSource
    {
        [Tooltip("Явно заданные стартовые открытые виды (опционально).")]
        [SerializeField]
        private MonsterData[] _initiallyUnlocked;

        [Tooltip("При старте открыть все виды, у которых на складе Count > 0.")]
        [SerializeField]
        private bool _seedFromWarehouseStock = true;

        [SerializeField]
        private LabMonsterWarehouse _warehouse;

        /// <summary>
        /// Adding the same kind twice has no effect, which is why the event fires only once per
        /// kind.
        /// </summary>
        private readonly HashSet<MonsterData> _unlocked = new HashSet<MonsterData>();

        private void Awake()
        {
            if (_warehouse == null)
            {
                _warehouse = FindFirstObjectByType<LabMonsterWarehouse>();
            }

            if (_initiallyUnlocked != null)
            {
                for (int i = 0; i < _initiallyUnlocked.Length; i++)
                {
                    Unlock(_initiallyUnlocked[i]);
                }
            }
        }

        private void Start()
        {
            if (!_seedFromWarehouseStock)
            {
                return;
            }

            if (_warehouse == null)
            {
                _warehouse = FindFirstObjectByType<LabMonsterWarehouse>();
            }

            if (_warehouse == null)
            {
                return;
            }

            // Each newly added kind raises Unlocked, so listeners subscribed before Start see the
            // stocked kinds arrive.
            foreach (MonsterData m in _warehouse.GetMonstersWithStock())
            {
                Unlock(m);
            }
        }

        public bool IsUnlocked(MonsterData monster)
        {
            return monster != null && _unlocked.Contains(monster);
        }

        /// <summary>
        /// Returns the live set, not a copy; calling Unlock while a caller enumerates it makes the
        /// enumeration throw InvalidOperationException.
        /// </summary>
        public IEnumerable<MonsterData> GetUnlocked()
        {
            return _unlocked;
        }

        public event Action<MonsterData> Unlocked;

        /// <summary>
        /// A null monster or one already unlocked returns without raising the event.
        /// </summary>
        public void Unlock(MonsterData monster)
        {
            if (monster == null)
            {
                return;
            }

            if (!_unlocked.Add(monster))
            {
                return;
            }

            Unlocked?.Invoke(monster);
        }
    }
}
