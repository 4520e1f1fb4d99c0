/*
 * Keeps a set of active special orders filled from a catalog, runs their deadlines on game time,
 * reserves warehouse stock for them without consuming it, and settles them on delivery or expiry.
 * Awake resolves its dependencies and loads the catalog into _state, and Update stays idle until
 * Start has filled the slots once. Each frame, Update ticks deadlines, tops up slots by prestige
 * and recomputes reservations; warehouse stock events also trigger a recompute, and _processing
 * keeps that from re-entering. Other components watch Changed, OrderDelivered and OrderFailed, and
 * act through TryDeliver and TryPickExperimental.
 */
using System;
using System.Collections.Generic;
using Landenia;
using UnityEngine;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Особые заказы работодателей: держит открытыми столько заказов, сколько даёт престиж,
    /// ведёт их сроки по игровым часам, бронирует склад сверху вниз (как базовые заказы)
    /// и сдаёт собранный заказ по запросу игрока.
    /// </summary>
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(120)]
    public sealed class SpecialOrdersService : MonoBehaviour
    {
        [SerializeField] private SpecialOrderCatalog _catalog;
        [SerializeField] private LabMonsterWarehouse _warehouse;
        [SerializeField] private GameManager _gameManager;
        [SerializeField] private WorldClock _clock;
        [SerializeField] private LabMonsterUnlockRegistry _unlockRegistry;
        [SerializeField] private LabResearchToast _toast;

        [Tooltip("Слотов, если в каталоге нет порогов престижа.")]
        [SerializeField, Min(1)] private int _fallbackSlots = 2;
        [Tooltip("За сколько игровых дней до конца предупредить (один раз на заказ).")]
        [SerializeField] private float _deadlineWarningDays = 1f;

        /// <summary>
        /// Holds the catalog data and the spawn, success and failure bookkeeping; order selection
        /// all goes through it.
        /// </summary>
        private readonly SpecialOrderCatalogState _state = new SpecialOrderCatalogState();
        /// <summary>
        /// Order of arrival is reservation priority: earlier orders claim stock first.
        /// </summary>
        private readonly List<SpecialOrderRuntime> _active = new List<SpecialOrderRuntime>();
        /// <summary>
        /// Orders already warned; an entry is dropped when its order leaves _active.
        /// </summary>
        private readonly HashSet<SpecialOrderRuntime> _warned = new HashSet<SpecialOrderRuntime>();
        /// <summary>
        /// Makes runtime ids unique when the same definition spawns again.
        /// </summary>
        private int _serial;
        /// <summary>
        /// Keeps Update idle until Start has done the first fill.
        /// </summary>
        private bool _started;
        /// <summary>
        /// Re-entry guard: consuming stock raises StockChanged, which would recalculate again.
        /// </summary>
        private bool _processing;

        public IReadOnlyList<SpecialOrderRuntime> ActiveOrders => _active;
        public event Action Changed;
        public event Action<SpecialOrderRuntime> OrderDelivered;
        public event Action<SpecialOrderRuntime> OrderFailed;

        /// <summary>Виды, из которых выбирается монстр экспериментального заказа.</summary>
        public IEnumerable<MonsterData> PickableMonsters =>
            _unlockRegistry != null ? _unlockRegistry.GetUnlocked() : Array.Empty<MonsterData>();

        /// <summary>
        /// These are null without a GameManager; rewards and penalties use ?. and are then skipped.
        /// </summary>
        private Economy Economy => _gameManager != null ? _gameManager.Economy : null;
        private Prestige Prestige => _gameManager != null ? _gameManager.Prestige : null;

        private void Awake()
        {
            if (_warehouse == null) _warehouse = FindFirstObjectByType<LabMonsterWarehouse>();
            if (_gameManager == null) _gameManager = FindFirstObjectByType<GameManager>();
            if (_clock == null) _clock = WorldClock.Resolve();
            if (_unlockRegistry == null) _unlockRegistry = FindFirstObjectByType<LabMonsterUnlockRegistry>();
            if (_toast == null) _toast = FindFirstObjectByType<LabResearchToast>();
            // Loaded here so _state is ready before Start calls FillSlots.
            LoadCatalog();
        }

        private void OnEnable()
        {
            // Awake runs before OnEnable, so a warehouse found there is already set.
            if (_warehouse != null) _warehouse.StockChanged += OnStockChanged;
        }

        private void OnDisable()
        {
            if (_warehouse != null) _warehouse.StockChanged -= OnStockChanged;
        }

        private void Start()
        {
            _started = true;
            FillSlots();
            RecalculateSoftProgress();
            // Raised even when nothing arrived, so listeners sync once at startup.
            Changed?.Invoke();
        }

        private void LoadCatalog()
        {
            // Cleared first, so a missing catalog leaves no definitions behind.
            _state.Clear();
            if (_catalog == null)
            {
                Debug.LogWarning("[SpecialOrders] Каталог заказов не задан — особых заказов не будет.", this);
                return;
            }

            _state.SetCustomers(_catalog.Customers);
            _state.SetSlotTiers(_catalog.SlotTiers);
            _state.SetDefs(_catalog.Orders);
            _state.SetOpenPools(_catalog.DefaultOpenPools);
        }

        private void Update()
        {
            if (!_started) return;

            // Without a clock no game time passes, so deadlines never run out, but slots and
            // reservations still update.
            float gameSeconds = _clock != null ? _clock.DeltaGameSeconds : 0f;
            if (gameSeconds > 0f)
                TickDeadlines(gameSeconds);

            FillSlots();
            ProcessProgress();
        }

        private void TickDeadlines(float gameSeconds)
        {
            // A copy, because a failing order leaves the list during the loop.
            var snapshot = new List<SpecialOrderRuntime>(_active);
            for (int i = 0; i < snapshot.Count; i++)
            {
                SpecialOrderRuntime order = snapshot[i];
                order.TickGameSeconds(gameSeconds);
                // An expired order fails and skips the warning check.
                if (order.IsExpired)
                {
                    Fail(order);
                    continue;
                }

                // HashSet.Add returns false for an order already in _warned, so each order gets
                // one toast.
                if (order.RemainingDays <= _deadlineWarningDays && _warned.Add(order))
                    _toast?.ShowSpecialOrderDeadlineSoon(order.Customer.DisplayName);
            }
        }

        /// <summary>
        /// Opens orders while there are free slots and eligible definitions. All arrivals of one
        /// call share a single toast.
        /// </summary>
        private void FillSlots()
        {
            int prestige = Prestige != null ? Prestige.Points : 0;
            int slots = _state.ResolveSlotCount(prestige, _fallbackSlots);
            // Early exit when full; if prestige drops below the current count, no active order is
            // removed here.
            if (_active.Count >= slots) return;

            int day = _clock != null ? _clock.DayNumber : 1;
            // These sets go to CollectEligible and grow as orders open in this loop, so each pick
            // sees the ones opened before it.
            var activeDefIds = new HashSet<string>();
            var activeCustomerKeys = new List<string>();
            for (int i = 0; i < _active.Count; i++)
            {
                activeDefIds.Add(_active[i].DefId);
                string key = _state.ResolveCustomerKey(_state.Find(_active[i].DefId));
                if (!string.IsNullOrWhiteSpace(key)) activeCustomerKeys.Add(key);
            }

            List<string> arrivals = null;
            // Stops when the slots are full or PickWeighted returns null because nothing is
            // eligible.
            while (_active.Count < slots)
            {
                SpecialOrderDef def = _state.PickWeighted(_state.CollectEligible(activeDefIds, activeCustomerKeys, prestige, day));
                if (def == null) break;

                SpecialOrderCustomerDef customer = _state.ResolveCustomer(def);
                string key = _state.ResolveCustomerKey(def, customer);
                // Recorded under the customer's id when a customer def exists, otherwise under the
                // resolved key.
                _state.MarkCustomerSpawned(customer != null ? customer.Id : key, day);

                SpecialOrderRuntime order = CreateRuntime(def, customer);
                _active.Add(order);
                activeDefIds.Add(def.Id);
                if (!string.IsNullOrWhiteSpace(key)) activeCustomerKeys.Add(key);
                (arrivals ??= new List<string>()).Add(order.Customer.DisplayName);
            }

            // No arrivals means no log, toast, recompute or Changed.
            if (arrivals == null) return;

            Debug.Log($"[SpecialOrders] Новые заказы: {string.Join(", ", arrivals)}", this);
            _toast?.ShowSpecialOrdersArrived(arrivals);
            // New orders sit at the end of _active, so they only get stock left over after older
            // orders.
            RecalculateSoftProgress();
            Changed?.Invoke();
        }

        private SpecialOrderRuntime CreateRuntime(SpecialOrderDef def, SpecialOrderCustomerDef customer)
        {
            // Without a customer def, the info carries only the definition's name and portrait
            // hint.
            SpecialOrderCustomerInfo info = customer != null
                ? new SpecialOrderCustomerInfo(customer.DisplayName, customer.PortraitHint, customer.Id, customer.Icon,
                    customer.Description, customer.SuccessReport, customer.FailReport)
                : new SpecialOrderCustomerInfo(def.CustomerName, def.PortraitHint);

            var positions = new List<SpecialOrderPosition>();
            if (def.Positions != null)
            {
                foreach (SpecialOrderPositionDef p in def.Positions)
                {
                    // Null entries are skipped; unresolved entries become placeholders that
                    // RecalculateSoftProgress ignores until a species is chosen.
                    if (p == null) continue;
                    positions.Add(p.Unresolved
                        ? SpecialOrderPosition.CreateUnresolved()
                        : new SpecialOrderPosition(p.Monster, p.DisplayLabel, p.Required));
                }
            }

            // Chain id and step are null and 0 when the definition has no chain.
            return new SpecialOrderRuntime(
                $"{def.Id}#{++_serial}",
                info,
                def.Type,
                def.FlavorText,
                def.RewardMoney,
                def.DurationDays,
                positions,
                def.Id,
                def.Pool,
                def.HasChain ? def.ChainId : null,
                def.HasChain ? def.ChainStep : 0,
                def.FailPrestigePenalty,
                def.RewardPrestige,
                def.SuccessReportOverride,
                def.FailReportOverride);
        }

        /// <summary>Выбрать вид для экспериментального заказа (только из открытых видов).</summary>
        public bool TryPickExperimental(SpecialOrderRuntime order, MonsterData monster)
        {
            // Rejects orders no longer active, such as one a panel row still holds after it was
            // removed.
            if (order == null || monster == null || !_active.Contains(order)) return false;
            if (_unlockRegistry == null || !_unlockRegistry.IsUnlocked(monster)) return false;
            if (!order.TryResolveExperimental(monster, monster.DisplayName)) return false;

            // Recomputed so the newly resolved position gets its share of stock at once.
            RecalculateSoftProgress();
            Changed?.Invoke();
            return true;
        }

        public bool TryDeliver(SpecialOrderRuntime order)
        {
            if (order == null || _warehouse == null || !_active.Contains(order)) return false;

            // Recompute first: stock may have dropped since the panel last showed the order.
            RecalculateSoftProgress();
            // Changed is raised even on refusal, so the panel resyncs its deliver button.
            if (!order.IsFullyComplete) { Changed?.Invoke(); return false; }

            // Several positions may name the same monster, so the check is on the sum per monster
            // before anything is consumed.
            var need = new Dictionary<MonsterData, int>();
            foreach (SpecialOrderPosition p in order.Positions)
            {
                // TryGetValue leaves n at 0 for a new monster; positions needing 3 and 2 of the
                // same monster add up to 5.
                need.TryGetValue(p.Monster, out int n);
                need[p.Monster] = n + p.Required;
            }

            foreach (KeyValuePair<MonsterData, int> kv in need)
            {
                // Every monster is checked before any is consumed, so a shortfall consumes
                // nothing.
                if (_warehouse.GetFreeStock(kv.Key) < kv.Value)
                {
                    Debug.LogWarning($"[SpecialOrders] Не хватает свободного стока для «{order.Customer.DisplayName}».", this);
                    Changed?.Invoke();
                    return false;
                }
            }

            // Keeps the StockChanged events raised by TryConsume from running ProcessProgress
            // midway; finally clears the flag even on an exception.
            _processing = true;
            try
            {
                foreach (KeyValuePair<MonsterData, int> kv in need)
                    _warehouse.TryConsume(kv.Key, kv.Value);
            }
            finally
            {
                _processing = false;
            }

            Economy?.Receive(order.RewardMoney);
            if (order.RewardPrestige > 0)
                Prestige?.Gain(order.RewardPrestige);
            _state.NotifySucceeded(order.DefId);

            Debug.Log($"[SpecialOrders] Сдан «{order.Customer.DisplayName}»: +{order.RewardMoney:F0}, ОП +{order.RewardPrestige}", this);

            // Removed before recalculating, so the remaining orders share the stock that is left.
            Remove(order);
            // Raised after removal, so handlers see ActiveOrders without this order.
            OrderDelivered?.Invoke(order);
            _toast?.ShowSpecialOrderCompleted(order.SuccessReport);
            Changed?.Invoke();
            return true;
        }

        private void Fail(SpecialOrderRuntime order)
        {
            // A penalty of zero or less costs no prestige.
            if (order.FailPrestigePenalty > 0)
                Prestige?.Lose(order.FailPrestigePenalty);
            _state.NotifyFailed(order.DefId);

            Debug.Log($"[SpecialOrders] Провален «{order.Customer.DisplayName}»: ОП −{order.FailPrestigePenalty}", this);

            Remove(order);
            OrderFailed?.Invoke(order);
            _toast?.ShowSpecialOrderFailed(order.FailReport);
            Changed?.Invoke();
        }

        private void Remove(SpecialOrderRuntime order)
        {
            _active.Remove(order);
            _warned.Remove(order);
            // Freed reservations are shared out again among the orders that remain.
            RecalculateSoftProgress();
        }

        private void OnStockChanged()
        {
            ProcessProgress();
        }

        private void ProcessProgress()
        {
            // Returns while a delivery or an outer call is running, so stock events raised inside
            // are ignored.
            if (_warehouse == null || _processing) return;
            _processing = true;
            try
            {
                // Changed fires only when some reservation moved, so the per-frame call stays
                // quiet.
                if (RecalculateSoftProgress())
                    Changed?.Invoke();
            }
            finally
            {
                _processing = false;
            }
        }

        /// <summary>
        /// Резерв без списания, как у базовых заказов: заказы в порядке появления, позиции сверху
        /// вниз; каждая берёт только остаток стока сверх брони строк выше.
        /// </summary>
        private bool RecalculateSoftProgress()
        {
            if (_warehouse == null || _active.Count == 0) return false;

            bool changed = false;
            // Per monster, the total reserved by earlier positions across all orders.
            var poolUsed = new Dictionary<MonsterData, int>();
            for (int i = 0; i < _active.Count; i++)
            {
                IReadOnlyList<SpecialOrderPosition> positions = _active[i].Positions;
                for (int j = 0; j < positions.Count; j++)
                {
                    SpecialOrderPosition pos = positions[j];
                    if (pos == null || pos.IsUnresolved || pos.Monster == null) continue;

                    poolUsed.TryGetValue(pos.Monster, out int before);
                    // With stock 5: a first position needing 3 reserves 3; the next needing 4 gets
                    // min(4, max(0, 5 − 3)) = 2; a third gets 0.
                    int reserved = Mathf.Min(pos.Required, Mathf.Max(0, _warehouse.GetStock(pos.Monster) - before));
                    if (pos.Reserved != reserved)
                    {
                        pos.SetReserved(reserved);
                        changed = true;
                    }

                    poolUsed[pos.Monster] = before + reserved;
                }
            }

            return changed;
        }
    }
}
