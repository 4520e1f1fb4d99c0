/*
 * Keeps a queue of basic monster orders and soft-reserves warehouse stock to them from the top
 * down by QueueIndex, without consuming that stock until an order is delivered. Warehouse
 * StockChanged events and every Update frame both go through ProcessProgress, which reruns
 * RecalculateSoftProgress and raises Changed only when some reservation moved. TryEnqueue appends
 * an order with the next queue index and reserves for it at once. TryDeliver rechecks the
 * reservation, consumes Required units from the warehouse, credits the reward to the Economy,
 * removes the order, and then raises OrderDelivered followed by Changed. When demo seeding is on
 * and the list empties, Update starts a timer and reseeds the demo orders once it expires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Landenia;

namespace RAID.Ralvelia
{
    /// <summary>Рантайм-состояние одного базового заказа.</summary>
    public sealed class BasicOrderRuntime
    {
        public string Id { get; }
        public string ClientLabel { get; }
        public MonsterData Monster { get; }
        public string MonsterLabel { get; }
        public int Required { get; }
        public int Reserved { get; private set; }
        public double RewardMoney { get; }
        public int QueueIndex { get; }

        /// <summary>
        /// Reserved is clamped to Required, so completion means the reservation exactly equals
        /// Required and a monster is set.
        /// </summary>
        public bool IsComplete => Monster != null && Reserved >= Required;
        public string ProgressText => $"{Reserved} / {Required}";
        public string StatusText
        {
            get
            {
                // No reservation reads as waiting for stock, a partial one as in progress, and a
                // full one as ready to confirm.
                if (!IsComplete) return Reserved <= 0 ? "ЖДЁТ СКЛАД" : "В РАБОТЕ";
                return "ГОТОВ — ПОДТВЕРДИ";
            }
        }

        public string RequirementsHeader => $"ТРЕБУЕТСЯ: {Required} × {MonsterLabel}";

        public BasicOrderRuntime(string id, string clientLabel, MonsterData monster, string monsterLabel,
            int required, int reserved, double rewardMoney, int queueIndex)
        {
            Id = id;
            // A blank client label falls back to a default label, and a blank monster label falls
            // back to the monster's DisplayName or to a generic word when there is no monster.
            ClientLabel = string.IsNullOrWhiteSpace(clientLabel) ? "Клиент отдела продаж" : clientLabel;
            Monster = monster;
            MonsterLabel = string.IsNullOrWhiteSpace(monsterLabel)
                ? (monster != null ? monster.DisplayName : "Монстр")
                : monsterLabel;
            // Required is floored at 1 and Reserved is clamped into 0..Required, so required 0
            // with reserved 3 gives Required 1 and Reserved 1. A negative queue index becomes 0.
            Required = Math.Max(1, required);
            Reserved = Math.Clamp(reserved, 0, Required);
            RewardMoney = rewardMoney;
            QueueIndex = Math.Max(0, queueIndex);
        }

        public void AddReserved(int delta)
        {
            // Non-positive deltas are ignored, so this call can only grow the reservation, and the
            // result is capped at Required: Required 5, Reserved 4, delta 3 gives 5.
            if (delta <= 0) return;
            Reserved = Math.Clamp(Reserved + delta, 0, Required);
        }

        /// <summary>Вернуть бронь (таблица резерва на складе как у производства).</summary>
        public void SetReserved(int reserved)
        {
            // Unlike AddReserved, this can also lower the reservation, which the top-down
            // recalculation needs when stock drops.
            Reserved = Math.Clamp(reserved, 0, Required);
        }
    }

    /// <summary>
    /// Очередь базовых заказов. Порядок — таблица резерва:
    /// строки в порядке создания, ресурс распределяется сверху вниз.
    /// Первый заказ полностью резервирует свою потребность, затем второй и т.д.
    /// </summary>
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(120)]
    public sealed class BasicOrdersService : MonoBehaviour
    {
        /// <summary>
        /// Left empty in the inspector, these references are looked up in the scene in Awake and
        /// again in Start.
        /// </summary>
        [SerializeField] private LabMonsterWarehouse _warehouse;
        [SerializeField] private GameManager _gameManager;
        [SerializeField] private bool _seedDemoOrders = true;
        [Header("Demo catalog (optional)")]
        [SerializeField] private MonsterData _demoZombie;
        [SerializeField] private MonsterData _demoSkeleton;

        [Tooltip("Если активных не осталось — через N секунд снова сиднуть демо. 0 = не респавнить.")]
        [SerializeField] private float _demoRespawnSeconds = 10f;

        /// <summary>
        /// Holds orders in insertion order. Allocation order comes from QueueIndex, which the
        /// recalculation sorts on a copy of this list.
        /// </summary>
        private readonly List<BasicOrderRuntime> _active = new();
        private Economy _economy;
        /// <summary>
        /// Grows by one per created order and goes back to 0 only when SeedDemo clears the list.
        /// </summary>
        private int _nextQueueIndex;
        private bool _started;
        /// <summary>
        /// Blocks a nested ProcessProgress while one is running, for example if a Changed handler
        /// alters stock and StockChanged fires again.
        /// </summary>
        private bool _processing;
        /// <summary>
        /// A negative value means no respawn countdown is running.
        /// </summary>
        private float _respawnAt = -1f;

        public IReadOnlyList<BasicOrderRuntime> ActiveOrders => _active;
        public int ActiveCount => _active.Count;
        public event Action Changed;
        public event Action<BasicOrderRuntime> OrderDelivered;

        private void Awake()
        {
            if (_warehouse == null) _warehouse = FindFirstObjectByType<LabMonsterWarehouse>();
            if (_gameManager == null) _gameManager = FindFirstObjectByType<GameManager>();
        }

        private void OnEnable()
        {
            if (_warehouse != null) _warehouse.StockChanged += OnStockChanged;
        }

        private void OnDisable()
        {
            if (_warehouse != null) _warehouse.StockChanged -= OnStockChanged;
        }

        private void Start()
        {
            _started = true;
            if (_warehouse == null) _warehouse = FindFirstObjectByType<LabMonsterWarehouse>();
            if (_gameManager == null) _gameManager = FindFirstObjectByType<GameManager>();
            _economy = _gameManager != null ? _gameManager.Economy : null;

            if (_warehouse != null)
            {
                // Removing before adding keeps exactly one subscription whether or not OnEnable
                // already attached the handler.
                _warehouse.StockChanged -= OnStockChanged;
                _warehouse.StockChanged += OnStockChanged;
                // Warehouse-side reservations are cleared at start, because this service keeps its
                // reservations only on the order objects.
                _warehouse.ClearAllReservations();
            }

            // Demo orders are seeded only if nothing was enqueued before Start ran.
            if (_seedDemoOrders && _active.Count == 0)
                SeedDemo();

            RecalculateSoftProgress();
            Changed?.Invoke();
        }

        private void Update()
        {
            // Update does nothing until Start has resolved the references.
            if (!_started) return;
            if (_economy == null && _gameManager != null)
                _economy = _gameManager.Economy;

            // Reservations are also polled every frame, in addition to the StockChanged events.
            ProcessProgress();

            // The first empty frame arms the timer and returns. With a 10-second respawn and the
            // list empty at t=30, the reseed happens on the first frame with t ≥ 40. Any active
            // order disarms the timer, so the next empty spell counts from zero again.
            if (_seedDemoOrders && _active.Count == 0 && _demoRespawnSeconds > 0f)
            {
                if (_respawnAt < 0f)
                {
                    _respawnAt = Time.time + _demoRespawnSeconds;
                    return;
                }

                if (Time.time >= _respawnAt)
                {
                    _respawnAt = -1f;
                    SeedDemo();
                    RecalculateSoftProgress();
                    Changed?.Invoke();
                }
            }
            else if (_active.Count > 0)
                _respawnAt = -1f;
        }

        /// <summary>
        /// Lets outside code raise Changed after changing an order it holds.
        /// </summary>
        public void NotifyChanged() => Changed?.Invoke();

        public bool TryEnqueue(string id, string clientLabel, MonsterData monster, int required, double rewardMoney)
        {
            // A null monster or a non-positive count is rejected. A blank id is replaced by a
            // 32-hex-digit GUID, and the label is always the monster's DisplayName.
            if (monster == null || required <= 0) return false;
            var order = new BasicOrderRuntime(
                string.IsNullOrWhiteSpace(id) ? Guid.NewGuid().ToString("N") : id,
                clientLabel,
                monster,
                monster.DisplayName,
                required,
                0,
                rewardMoney,
                _nextQueueIndex++);
            _active.Add(order);
            // The new order starts at zero and immediately takes whatever stock the earlier rows
            // leave over.
            ProcessProgress();
            Changed?.Invoke();
            return true;
        }

        public bool TryDeliver(BasicOrderRuntime order)
        {
            if (order == null || _warehouse == null) return false;
            if (!_active.Contains(order)) return false;
            // Only an order owned by this queue that already looks complete may be delivered.
            if (!order.IsComplete || order.Monster == null) return false;

            // Reservations are recomputed first because stock may have dropped since the last
            // pass. If the order is no longer fully reserved, listeners are refreshed and delivery
            // is refused.
            RecalculateSoftProgress();
            if (!order.IsComplete) { Changed?.Invoke(); return false; }

            // Consumes the full Required amount. On failure the order stays queued and the
            // reservations are refreshed.
            if (!_warehouse.TryConsume(order.Monster, order.Required))
            {
                Debug.LogWarning($"[BasicOrders] Не удалось отгрузить {order.MonsterLabel} x{order.Required} ({order.Id})", this);
                RecalculateSoftProgress();
                Changed?.Invoke();
                return false;
            }

            if (_economy == null && _gameManager != null)
                _economy = _gameManager.Economy;

            // Without an Economy the order is still delivered and removed, just with no reward.
            if (_economy != null)
                _economy.Receive(order.RewardMoney);
            else
                Debug.LogWarning("[BasicOrders] Economy недоступна — награда не начислена.", this);

            Debug.Log(
                $"[BasicOrders] Отгружен «{order.ClientLabel}»: {order.MonsterLabel} x{order.Required}, +{order.RewardMoney:F0}",
                this);

            // Removing the order before recalculating lets later rows claim any stock that is
            // left. With 7 zombies, a 5-unit order ahead and a 2-unit order behind, delivering the
            // first leaves 2 in stock, all of which go to the second.
            _active.Remove(order);
            RecalculateSoftProgress();
            OrderDelivered?.Invoke(order);
            Changed?.Invoke();
            return true;
        }

        private void OnStockChanged()
        {
            ProcessProgress();
        }

        private void ProcessProgress()
        {
            // Exits when the warehouse is missing or a pass is already running.
            if (_warehouse == null || _processing) return;
            _processing = true;
            try
            {
                if (RecalculateSoftProgress())
                    Changed?.Invoke();
            }
            finally
            {
                _processing = false;
            }
        }

        /// <summary>
        /// Резерв как у производства: без списания стока.
        /// Заказ может забронировать только остаток на складе сверх уже забронированного верхними строками.
        /// Строки идут в порядке создания.
        /// </summary>
        private bool RecalculateSoftProgress()
        {
            // Walks orders by QueueIndex, and each row reserves min(Required, stock minus what
            // earlier rows of the same monster took). With 6 zombies, a 5-unit zombie order at
            // index 0 and a 2-unit one at index 2, the first gets 5 and the second gets 1. Returns
            // true if any order's reservation changed.
            if (_warehouse == null || _active.Count == 0) return false;

            var changed = false;
            var poolUsed = new Dictionary<MonsterData, int>();
            var sorted = new List<BasicOrderRuntime>(_active);
            // Sorting a copy leaves the public ActiveOrders list in insertion order.
            sorted.Sort((a, b) => a.QueueIndex.CompareTo(b.QueueIndex));

            for (var i = 0; i < sorted.Count; i++)
            {
                var order = sorted[i];
                if (order == null || order.Monster == null) continue;

                var monster = order.Monster;
                var stock = _warehouse.GetStock(monster);
                // A monster not seen yet in this pass has nothing used, so before stays 0.
                poolUsed.TryGetValue(monster, out var before);

                // Излишек сверх брони верхних строк.
                var surplus = Mathf.Max(0, stock - before);
                var reserved = Mathf.Min(order.Required, surplus);

                if (order.Reserved != reserved)
                {
                    order.SetReserved(reserved);
                    changed = true;
                }

                // Только фактическая бронь уменьшает пул для следующих строк.
                poolUsed[monster] = before + reserved;
            }

            return changed;
        }

        /// <summary>
        /// Inspector monsters are used first, and a missing one is resolved from the lab registry
        /// or the warehouse. With neither found, the current orders are left untouched.
        /// </summary>
        private void SeedDemo()
        {
            // Демо — реальные монстры: зомби и скелет (если каталог доступен).
            var zombie = _demoZombie;
            var skeleton = _demoSkeleton;
            if (zombie == null || skeleton == null)
                ResolveDemoMonsters(ref zombie, ref skeleton);
            if (zombie == null && skeleton == null)
            {
                Debug.LogWarning("[BasicOrders] Нет MonsterData для демо-заказов.", this);
                return;
            }

            // Seeding replaces every active order and restarts the queue at index 0.
            _active.Clear();
            _nextQueueIndex = 0;

            // Three orders are created: zombie ×5 for 120, skeleton ×4 for 160 and zombie ×2 for
            // 80. Orders for a missing monster are skipped.
            if (zombie != null)
                _active.Add(new BasicOrderRuntime("basic-zombie-1", "Склад №7", zombie, zombie.DisplayName, 5, 0, 120d, _nextQueueIndex++));
            if (skeleton != null)
                _active.Add(new BasicOrderRuntime("basic-skeleton-1", "Ночной патруль", skeleton, skeleton.DisplayName, 4, 0, 160d, _nextQueueIndex++));
            if (zombie != null)
                _active.Add(new BasicOrderRuntime("basic-zombie-2", "Полевой тест", zombie, zombie.DisplayName, 2, 0, 80d, _nextQueueIndex++));

            Changed?.Invoke();
        }

        /// <summary>
        /// Демо-заказы только на реальных монстров: разблокированные в лаборатории и имеющиеся на складе.
        /// </summary>
        private void ResolveDemoMonsters(ref MonsterData zombie, ref MonsterData skeleton)
        {
            // Сначала — разблокированные (то, что реально можно производить).
            var registry = FindFirstObjectByType<LabMonsterUnlockRegistry>();
            if (registry != null)
            {
                foreach (var m in registry.GetUnlocked())
                    AssignByName(m, ref zombie, ref skeleton);
            }

            // Затем — то, что уже засветилось на складе (мог прийти заказ).
            if (_warehouse == null) return;
            foreach (var m in _warehouse.GetMonstersWithStock())
                AssignByName(m, ref zombie, ref skeleton);
        }

        private static void AssignByName(MonsterData monster, ref MonsterData zombie, ref MonsterData skeleton)
        {
            if (monster == null) return;
            // Matching is a case-insensitive substring test on DisplayName, falling back to the
            // asset name.
            var name = monster.DisplayName ?? monster.name;

            if (zombie == null && name.IndexOf("зомб", StringComparison.OrdinalIgnoreCase) >= 0)
                { zombie = monster; return; }
            if (skeleton == null && name.IndexOf("скелет", StringComparison.OrdinalIgnoreCase) >= 0)
                { skeleton = monster; return; }

            // Не зомби/скелет по имени: заполняем пустой слот.
            if (zombie == null) { zombie = monster; return; }
            if (skeleton == null && monster != zombie)
                skeleton = monster;
        }
    }
}
