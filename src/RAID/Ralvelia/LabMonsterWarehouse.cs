/*
 * Keeps donor-monster stock for the lab in one of two modes, chosen lazily by EnsureBound. When a
 * GameManager with a non-null Storage is found, all counts live in that shared Storage and change
 * one unit at a time through TryAdd and TryRemove. If no GameManager exists by Start, a local
 * dictionary is used instead. Reservations stay in this component's own dictionary in both modes
 * and only reduce the free stock that TryReserve, TryConsume and GetFreeFor see. Public calls bind
 * on demand, so callers need no setup order, and _startingStock is seeded at most once, into
 * whichever mode binds first.
 */
using System;
using System.Collections.Generic;
using Landenia;
using UnityEngine;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Допсклад монстров для доноров в селекционной.
    /// Если есть GameManager+Storage — работает через него (общий суммарный лимит).
    /// Если GameManager нет — поднимается Local-режим: локальный словарь монстров,
    /// заполняется стартовыми записями, чтобы можно было тестировать UI без общей сцены.
    /// </summary>
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(50)]
    public sealed class LabMonsterWarehouse : MonoBehaviour
    {
        /// <summary>
        /// Optional; when empty, EnsureBound looks up the first GameManager in the scene on each
        /// call until one is found.
        /// </summary>
        [SerializeField] private GameManager _gameManager;
        /// <summary>
        /// Seed entries with a null Monster or a Count of zero or less are skipped, so these three
        /// default entries add nothing until a monster is assigned in the inspector.
        /// </summary>
        [SerializeField] private StockEntry[] _startingStock = new StockEntry[]
        {
            new StockEntry { Monster = null, Count = 1 },
            new StockEntry { Monster = null, Count = 1 },
            new StockEntry { Monster = null, Count = 1 },
        };

        /// <summary>
        /// Once set, every stock read and write goes to this shared Storage and _localStock is no
        /// longer consulted.
        /// </summary>
        private Storage _storage;
        /// <summary>
        /// Local fallback seeding waits for this flag, so calls made before Start without a
        /// GameManager return empty stock instead of committing to local mode early.
        /// </summary>
        private bool _started;
        /// <summary>
        /// One-time seeding flag shared by both modes; once local stock is seeded, a GameManager
        /// found later binds Storage without seeding it again.
        /// </summary>
        private bool _seeded;
        private readonly Dictionary<MonsterData, int> _localStock = new Dictionary<MonsterData, int>();
        /// <summary>
        /// Units held for production per monster; never written to Storage, only subtracted in
        /// GetFreeStock.
        /// </summary>
        private readonly Dictionary<MonsterData, int> _reserved = new Dictionary<MonsterData, int>();

        /// <summary>
        /// Raised after stock or reservation changes; TryCommitReservation raises it twice.
        /// </summary>
        public event Action StockChanged;

        private void Start()
        {
            // Set before binding so that a scene without a GameManager seeds the local fallback
            // right here.
            _started = true;
            EnsureBound();
        }

        /// <summary>Полный сток (включая забронированное)</summary>
        public int GetStock(MonsterData monster)
        {
            if (monster == null) return 0;
            EnsureBound();
            if (_storage != null)
            {
                // Counts reserved units too; subtract GetReserved or use GetFreeStock for what can
                // still be taken.
                return _storage.Monsters.TryGetValue(monster, out var c) ? c : 0;
            }
            return _localStock.TryGetValue(monster, out int v) ? v : 0;
        }

        /// <summary>Снять все брони разом</summary>
        public void ClearAllReservations()
        {
            // Skips the event when nothing was reserved.
            if (_reserved.Count == 0) return;
            _reserved.Clear();
            StockChanged?.Invoke();
        }

        public int GetReserved(MonsterData monster)
        {
            // Reads only the local reservation map, so it needs no binding.
            if (monster == null) return 0;
            return _reserved.TryGetValue(monster, out int v) ? v : 0;
        }

        public int GetFreeStock(MonsterData monster)
        {
            // Clamped at zero: stock 2 with 3 reserved gives 0, not -1.
            return Mathf.Max(0, GetStock(monster) - GetReserved(monster));
        }

        /// <summary>Забронировать count единиц для производства</summary>
        public bool TryReserve(MonsterData monster, int count)
        {
            if (monster == null || count <= 0) return false;
            EnsureBound();
            // Only unreserved units can be booked; with stock 5 and 2 reserved, asking for 4 fails
            // and asking for 3 succeeds, leaving 5 reserved.
            if (GetFreeStock(monster) < count) return false;
            if (_reserved.ContainsKey(monster)) _reserved[monster] += count;
            else _reserved[monster] = count;
            StockChanged?.Invoke();
            return true;
        }

        /// <summary>Снять бронь (возврат)</summary>
        public void ReleaseReservation(MonsterData monster, int count)
        {
            if (monster == null || count <= 0) return;
            // No event is raised when nothing is held for this monster.
            if (!_reserved.TryGetValue(monster, out int cur) || cur <= 0) return;
            int left = cur - count;
            // Releasing more than is held drops the entry: 2 held, release 5, entry removed.
            if (left <= 0) _reserved.Remove(monster);
            else _reserved[monster] = left;
            StockChanged?.Invoke();
        }

        /// <summary>
        /// Списать забронированное (конец исследования — монстр улетел в инкубатор).
        /// </summary>
        public bool TryCommitReservation(MonsterData monster, int count)
        {
            if (monster == null || count <= 0) return false;
            EnsureBound();
            if (GetReserved(monster) < count) return false;
            if (GetStock(monster) < count) return false;
            // The raw consume skips the free-stock check because the units taken are the reserved
            // ones; the reservation is then lowered by the same count so those units are not
            // subtracted a second time from free stock.
            if (!TryConsumeRaw(monster, count)) return false;
            if (_reserved.TryGetValue(monster, out int cur))
            {
                int left = cur - count;
                if (left <= 0) _reserved.Remove(monster);
                else _reserved[monster] = left;
            }
            // The consume above raised StockChanged while the reservation still counted.
            StockChanged?.Invoke();
            return true;
        }

        /// <summary>Списать без брони (на случай мгновенных сценариев)</summary>
        public bool TryConsume(MonsterData monster, int count)
        {
            if (monster == null || count <= 0) return false;
            EnsureBound();
            // Reserved units are protected: with stock 5 and 3 reserved, consuming 3 fails.
            if (GetFreeStock(monster) < count) return false;
            return TryConsumeRaw(monster, count);
        }

        public void AddStock(MonsterData monster, int count)
        {
            if (monster == null || count == 0) return;
            EnsureBound();
            if (count < 0)
            {
                // A negative count becomes a checked removal; its result is discarded, so asking
                // to remove more than the free stock removes nothing and reports nothing.
                TryConsume(monster, -count);
                return;
            }
            // In Storage mode some units may be rejected for capacity; AddStockRaw logs that, and
            // the event is still raised.
            AddStockRaw(monster, count);
            StockChanged?.Invoke();
        }

        /// <summary>
        /// As an iterator, this runs EnsureBound at the first MoveNext, not when the method is
        /// called; listed monsters may have all of their stock reserved.
        /// </summary>
        public IEnumerable<MonsterData> GetMonstersWithStock()
        {
            EnsureBound();
            if (_storage != null)
            {
                foreach (var kv in _storage.Monsters)
                {
                    if (kv.Key != null && kv.Value > 0) yield return kv.Key;
                }
            }
            else
            {
                foreach (var kv in _localStock)
                {
                    if (kv.Key != null && kv.Value > 0) yield return kv.Key;
                }
            }
        }

        /// <summary>
        /// Возвращает складских монстров со свободным количеством для target-колбы:
        /// из свободного остатка вычитаются монстры, уже присвоенные другим колбам.
        /// </summary>
        public List<(MonsterData, int)> GetFreeFor(ColbSelectable targetColb, IReadOnlyList<ColbSelectable> allColbs)
        {
            EnsureBound();
            var result = new List<(MonsterData, int)>();
            var src = _storage != null ? _storage.Monsters : _localStock;
            foreach (var kv in src)
            {
                MonsterData m = kv.Key;
                if (m == null || kv.Value <= 0) continue;

                // Free stock already excludes reservations; the loop below then takes off one unit
                // per other colb holding this monster. Example: 3 free and two other colbs
                // assigned the same monster leaves 1 offered. The target colb is skipped, so its
                // own assignment stays in its offer.
                int totalFree = GetFreeStock(m);
                if (totalFree <= 0) continue;
                // исключаем уже присвоенные другим колбам
                int assignedToOthers = 0;
                if (allColbs != null)
                {
                    for (int i = 0; i < allColbs.Count; i++)
                    {
                        ColbSelectable other = allColbs[i];
                        if (other == null || other == targetColb) continue;
                        if (other.AssignedMonster == m) assignedToOthers++;
                    }
                }
                int free = totalFree - assignedToOthers;
                if (free > 0) result.Add((m, free));
            }
            return result;
        }

        private bool TryConsumeRaw(MonsterData monster, int count)
        {
            if (_storage != null)
            {
                // Storage removes one unit per call; on a failed removal this returns false
                // without raising the event.
                for (int i = 0; i < count; i++)
                {
                    if (!_storage.TryRemove(monster)) return false;
                }
                StockChanged?.Invoke();
                return true;
            }
            if (!_localStock.TryGetValue(monster, out int v) || v < count) return false;
            _localStock[monster] = v - count;
            // Zero entries are removed so the local map lists only monsters that have stock.
            if (_localStock[monster] <= 0) _localStock.Remove(monster);
            StockChanged?.Invoke();
            return true;
        }

        private void EnsureBound()
        {
            // Fast path once bound; the seeding check lets Storage bound before seeding still
            // receive the starting stock.
            if (_storage != null)
            {
                // Once bound, seeding happens only once, because SeedIntoLandeniaStorage sets
                // _seeded before adding anything.
                if (!_seeded) SeedIntoLandeniaStorage();
                return;
            }

            if (_gameManager == null)
            {
                _gameManager = FindFirstObjectByType<GameManager>();
            }

            if (_gameManager != null)
            {
                // Local mode is not started here, so a later call binds the Storage once it
                // exists.
                if (_gameManager.Storage == null)
                {
                    // GameManager ещё не инициализировал Storage (порядок Awake/Start)
                    return;
                }
                _storage = _gameManager.Storage;
                SeedIntoLandeniaStorage();
                return;
            }

            // Reached only when no GameManager exists at all; before Start this returns with
            // nothing bound.
            if (_started && !_seeded)
            {
                SeedLocalFallback();
            }
        }

        private void SeedIntoLandeniaStorage()
        {
            if (_seeded || _storage == null) return;
            _seeded = true;
            if (_startingStock == null) return;

            // Capacity is only checked to warn: seeding still runs, and AddStockRaw stops each
            // entry at its first rejected unit. Example: 3 units needed with 1 slot free logs this
            // warning, then adds one unit and logs a rejection for each later entry.
            int needCapacity = 0;
            foreach (var entry in _startingStock)
            {
                if (entry.Monster != null && entry.Count > 0) needCapacity += entry.Count;
            }
            if (needCapacity > 0)
            {
                int free = _storage.Capacity - _storage.Count;
                if (free < needCapacity)
                {
                    Debug.LogWarning(
                        $"[LabMonsterWarehouse] Для стартового запаса нужно {needCapacity} мест, " +
                        $"у Storage свободно {free}/{_storage.Capacity}. " +
                        "Увеличь Capacity в GameManager.", this);
                }
            }

            foreach (var entry in _startingStock)
            {
                if (entry.Monster == null || entry.Count <= 0) continue;
                AddStockRaw(entry.Monster, entry.Count);
            }
            StockChanged?.Invoke();
        }

        private void SeedLocalFallback()
        {
            if (_seeded) return;
            _seeded = true;
            _localStock.Clear();
            if (_startingStock == null) return;
            foreach (var entry in _startingStock)
            {
                if (entry.Monster == null || entry.Count <= 0) continue;
                // Duplicate entries add up: the same monster listed with 1 and then 2 seeds 3.
                if (_localStock.ContainsKey(entry.Monster)) _localStock[entry.Monster] += entry.Count;
                else _localStock[entry.Monster] = entry.Count;
            }
            StockChanged?.Invoke();
        }

        private void AddStockRaw(MonsterData monster, int count)
        {
            if (_storage != null)
            {
                int added = 0;
                // Storage takes one unit per TryAdd; after the first rejection the rest of count
                // is dropped, and the warning reports how many units got in.
                for (int i = 0; i < count; i++)
                {
                    if (!_storage.TryAdd(monster))
                    {
                        Debug.LogWarning(
                            $"[LabMonsterWarehouse] Не удалось добавить {monster.DisplayName}: " +
                            $"{added}/{count}, склад {_storage.Count}/{_storage.Capacity}.", this);
                        break;
                    }
                    added++;
                }
                return;
            }
            // Local stock has no capacity limit.
            if (_localStock.ContainsKey(monster)) _localStock[monster] += count;
            else _localStock[monster] = count;
        }

        /// <summary>
        /// Serializable so the starting stock can be edited as a list in the inspector.
        /// </summary>
        [Serializable]
        private struct StockEntry
        {
            public MonsterData Monster;
            public int Count;
        }
    }
}
