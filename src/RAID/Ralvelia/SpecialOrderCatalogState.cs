/*
 * Keeps the runtime copy of the special-order catalog and decides which order definitions may
 * spawn next. The Set methods replace their collection with clamped or cloned entries. SetDefs
 * then normalizes chains: step 1 is forced on, and later steps stay off until their predecessor is
 * recorded as completed. The caller gathers candidates with CollectEligible, which runs IsEligible
 * on each definition. PickWeighted then chooses one by its customer's spawn weight. The caller
 * reports results through MarkCustomerSpawned, NotifySucceeded and NotifyFailed, which update the
 * completion set, the cooldown days and the Enabled flags of the stored definitions. Only Clear
 * resets that history.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Runtime-каталог employer-заказов: пул, лимиты по престижу, заказчики, кулдауны, цепочки,
    /// выбор случайного определения.
    /// </summary>
    public sealed class SpecialOrderCatalogState
    {
        public IReadOnlyList<SpecialOrderDef> Defs => _defs;

        public IReadOnlyList<SpecialOrderCustomerDef> Customers => _customers;

        public IReadOnlyCollection<int> OpenPools => _openPools;

        /// <summary>
        /// This is the only method that empties completion history and cooldown days. The Set
        /// methods leave both records in place.
        /// </summary>
        public void Clear()
        {
            _defs.Clear();
            _customers.Clear();
            _slotTiers.Clear();
            _openPools.Clear();
            _completedDefIds.Clear();
            _lastSpawnDayByCustomer.Clear();
        }

        /// <summary>
        /// Entries that are null or have a blank Id are dropped. Each kept entry is a clamped
        /// clone.
        /// </summary>
        public void SetCustomers(IEnumerable<SpecialOrderCustomerDef> customers)
        {
            _customers.Clear();
            if (customers == null)
                return;

            foreach (SpecialOrderCustomerDef customer in customers)
            {
                if (customer != null && !string.IsNullOrWhiteSpace(customer.Id))
                    _customers.Add(customer.Clone());
            }
        }

        /// <summary>Пороги престижа для числа слотов (больше престиж — гибче).</summary>
        public void SetSlotTiers(IEnumerable<SpecialOrderSlotTier> tiers)
        {
            _slotTiers.Clear();
            if (tiers == null)
                return;

            foreach (SpecialOrderSlotTier tier in tiers)
            {
                if (tier == null)
                    continue;

                _slotTiers.Add(new SpecialOrderSlotTier
                {
                    RequiredPrestige = Math.Max(0, tier.RequiredPrestige),
                    SlotCount = Math.Max(1, tier.SlotCount),
                });
            }

            // Ascending order is what lets ResolveSlotCount end on the highest reached threshold.
            // List.Sort is not stable, so tiers sharing a threshold may land in either order, and
            // the later one wins.
            _slotTiers.Sort((a, b) => a.RequiredPrestige.CompareTo(b.RequiredPrestige));
        }

        /// <summary>
        /// Null entries and entries with a blank Id are skipped. Chain handling later flips Enabled
        /// on the stored clones.
        /// </summary>
        public void SetDefs(IEnumerable<SpecialOrderDef> defs)
        {
            _defs.Clear();
            if (defs == null)
                return;

            foreach (SpecialOrderDef def in defs)
            {
                if (def != null && !string.IsNullOrWhiteSpace(def.Id))
                    _defs.Add(def.Clone());
            }

            // This must run after every definition is loaded, because each later chain step looks
            // up its predecessor in _defs.
            NormalizeChainDefaults();
        }

        public void SetOpenPools(IEnumerable<int> pools)
        {
            _openPools.Clear();
            if (pools == null)
                return;

            foreach (int pool in pools)
            {
                if (pool >= 1)
                    _openPools.Add(pool);
            }

            // Even for empty input, at least pool 1 ends up open.
            if (_openPools.Count == 0)
                _openPools.Add(1);
        }

        /// <summary>
        /// Returns true only when the pool was newly added. Pools below 1 and pools already open
        /// both give false.
        /// </summary>
        public bool UnlockPool(int pool)
        {
            if (pool < 1)
                return false;

            return _openPools.Add(pool);
        }

        public bool IsPoolOpen(int pool)
        {
            return _openPools.Contains(pool);
        }

        public bool IsCompleted(string defId)
        {
            // NotifySucceeded records only chained definitions. A standalone definition therefore
            // never counts as completed and can spawn again.
            return !string.IsNullOrEmpty(defId) && _completedDefIds.Contains(defId);
        }

        /// <summary>
        /// The Id match is ordinal and case-sensitive, and the first match wins if Ids repeat.
        /// </summary>
        public SpecialOrderDef Find(string defId)
        {
            if (string.IsNullOrEmpty(defId))
                return null;

            for (int i = 0; i < _defs.Count; i++)
            {
                if (_defs[i] != null && _defs[i].Id == defId)
                    return _defs[i];
            }

            return null;
        }

        /// <summary>
        /// Unlike Find, customer Ids match ignoring case.
        /// </summary>
        public SpecialOrderCustomerDef FindCustomer(string customerId)
        {
            if (string.IsNullOrWhiteSpace(customerId))
                return null;

            for (int i = 0; i < _customers.Count; i++)
            {
                SpecialOrderCustomerDef customer = _customers[i];
                if (customer != null && string.Equals(customer.Id, customerId, StringComparison.OrdinalIgnoreCase))
                    return customer;
            }

            return null;
        }

        public SpecialOrderCustomerDef FindCustomerByName(string displayName)
        {
            if (string.IsNullOrWhiteSpace(displayName))
                return null;

            for (int i = 0; i < _customers.Count; i++)
            {
                SpecialOrderCustomerDef customer = _customers[i];
                if (customer != null && string.Equals(customer.DisplayName, displayName, StringComparison.OrdinalIgnoreCase))
                    return customer;
            }

            return null;
        }

        /// <summary>
        /// A null customer counts as unlocked, so definitions without a resolvable customer are
        /// never gated by prestige.
        /// </summary>
        public bool IsCustomerUnlocked(SpecialOrderCustomerDef customer, int prestigePoints)
        {
            if (customer == null)
                return true;

            return prestigePoints >= Math.Max(0, customer.RequiredPrestige);
        }

        /// <summary>Лимит одновременных открытых заказов при текущем престиже (без порогов — fallback).</summary>
        public int ResolveSlotCount(int prestigePoints, int fallbackSlots)
        {
            // Example with tiers 0→2, 25→3 and 60→4 at prestige 40: the loop sets 2, then 3, then
            // skips 60, returning 3. With no tiers, or prestige below every threshold, the
            // fallback is returned, raised to at least 1.
            int slots = Math.Max(1, fallbackSlots);
            if (_slotTiers.Count == 0)
                return slots;

            for (int i = 0; i < _slotTiers.Count; i++)
            {
                SpecialOrderSlotTier tier = _slotTiers[i];
                if (tier != null && prestigePoints >= tier.RequiredPrestige)
                    slots = Math.Max(1, tier.SlotCount);
            }

            return slots;
        }

        public void MarkCustomerSpawned(string customerId, int dayNumber)
        {
            if (string.IsNullOrWhiteSpace(customerId))
                return;

            // Days below 1 are stored as 1. Keys ignore case, matching FindCustomer.
            _lastSpawnDayByCustomer[customerId] = Math.Max(1, dayNumber);
        }

        /// <summary>
        /// Example: MinDaysBetweenOrders 3 and last spawn on day 5. Days 6 and 7 are on cooldown
        /// (differences 1 and 2), and day 8 is free. A customer with no recorded spawn is never on
        /// cooldown.
        /// </summary>
        public bool IsCustomerOnCooldown(SpecialOrderCustomerDef customer, int dayNumber)
        {
            if (customer == null || customer.MinDaysBetweenOrders <= 0)
                return false;

            if (!_lastSpawnDayByCustomer.TryGetValue(customer.Id, out int lastDay))
                return false;

            return (dayNumber - lastDay) < customer.MinDaysBetweenOrders;
        }

        /// <summary>
        /// Returns a new list in catalog order, holding the stored definition objects themselves.
        /// </summary>
        public List<SpecialOrderDef> CollectEligible(
            ICollection<string> activeDefIds,
            ICollection<string> activeCustomerKeys,
            int prestigePoints,
            int dayNumber)
        {
            var eligible = new List<SpecialOrderDef>();
            for (int i = 0; i < _defs.Count; i++)
            {
                SpecialOrderDef def = _defs[i];
                if (IsEligible(def, activeDefIds, activeCustomerKeys, prestigePoints, dayNumber))
                    eligible.Add(def);
            }

            return eligible;
        }

        public bool IsEligible(
            SpecialOrderDef def,
            ICollection<string> activeDefIds,
            ICollection<string> activeCustomerKeys,
            int prestigePoints,
            int dayNumber)
        {
            if (def == null || !def.Enabled)
                return false;

            // Pool values below 1 are treated as pool 1.
            if (!_openPools.Contains(Mathf.Max(1, def.Pool)))
                return false;

            if (IsCompleted(def.Id))
                return false;

            // This check uses the caller collection's own Contains and comparer. Customer keys
            // below are always compared ignoring case.
            if (activeDefIds != null && activeDefIds.Contains(def.Id))
                return false;

            SpecialOrderCustomerDef customer = ResolveCustomer(def);
            string customerKey = ResolveCustomerKey(def, customer);
            // A customer with one active order blocks all their other definitions. If no customer
            // definition resolves, the key falls back to the def's CustomerId or CustomerName.
            // Unknown customers are thus also limited to one active order, unless both fields are
            // blank.
            if (activeCustomerKeys != null && !string.IsNullOrWhiteSpace(customerKey)
                && ContainsIgnoreCase(activeCustomerKeys, customerKey))
            {
                return false;
            }

            // Prestige, type and cooldown rules apply only when a customer definition resolves.
            if (customer != null)
            {
                if (!IsCustomerUnlocked(customer, prestigePoints))
                    return false;

                if (!customer.AllowsType(def.Type))
                    return false;

                if (IsCustomerOnCooldown(customer, dayNumber))
                    return false;
            }

            // Later chain steps also need a completed previous step, whatever their Enabled flag
            // says. A missing previous step blocks the definition.
            if (def.HasChain && def.ChainStep > 1)
            {
                SpecialOrderDef previous = FindPreviousChainStep(def.ChainId, def.ChainStep);
                if (previous == null || !IsCompleted(previous.Id))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Example with weights 1 and 3: the total is 4 and the roll is 0 to 3, since the upper
        /// bound is exclusive. Roll 0 picks the first entry, and rolls 1 to 3 pick the second.
        /// </summary>
        public SpecialOrderDef PickWeighted(List<SpecialOrderDef> eligible)
        {
            if (eligible == null || eligible.Count == 0)
                return null;

            int totalWeight = 0;
            for (int i = 0; i < eligible.Count; i++)
            {
                totalWeight += ResolveSpawnWeight(eligible[i]);
            }

            // Each resolved weight is at least 1, so a non-empty list gives a positive total
            // unless the integer sum wraps. In that case the choice falls back to uniform.
            if (totalWeight <= 0)
                return eligible[UnityEngine.Random.Range(0, eligible.Count)];

            int roll = UnityEngine.Random.Range(0, totalWeight);
            int accumulated = 0;
            for (int i = 0; i < eligible.Count; i++)
            {
                accumulated += ResolveSpawnWeight(eligible[i]);
                if (roll < accumulated)
                    return eligible[i];
            }

            // Reached only if the loop finds no bucket. It returns the last entry.
            return eligible[eligible.Count - 1];
        }

        /// <summary>
        /// Matches by CustomerId first. If that is blank or unmatched, it falls back to a
        /// display-name match. Both comparisons ignore case.
        /// </summary>
        public SpecialOrderCustomerDef ResolveCustomer(SpecialOrderDef def)
        {
            if (def == null)
                return null;

            if (!string.IsNullOrWhiteSpace(def.CustomerId))
            {
                SpecialOrderCustomerDef byId = FindCustomer(def.CustomerId);
                if (byId != null)
                    return byId;
            }

            return FindCustomerByName(def.CustomerName);
        }

        /// <summary>
        /// Returns the resolved customer's Id, else the def's CustomerId, else its CustomerName,
        /// which may be null or blank. A null def gives null.
        /// </summary>
        public string ResolveCustomerKey(SpecialOrderDef def, SpecialOrderCustomerDef customer = null)
        {
            if (customer == null)
                customer = ResolveCustomer(def);

            if (customer != null && !string.IsNullOrWhiteSpace(customer.Id))
                return customer.Id;

            if (def != null && !string.IsNullOrWhiteSpace(def.CustomerId))
                return def.CustomerId;

            return def?.CustomerName;
        }

        /// <summary>Заказ с этим определением успешно закрыт: помечает выполнение и включает следующий шаг цепочки.</summary>
        public void NotifySucceeded(string defId)
        {
            // Only chained definitions are recorded as completed. The next step is enabled even if
            // an earlier NotifyFailed had turned it off.
            SpecialOrderDef def = Find(defId);
            if (def == null)
                return;

            if (def.HasChain)
                _completedDefIds.Add(def.Id);

            if (!def.HasChain)
                return;

            // Only the step numbered exactly one higher is enabled. Gaps in step numbering leave
            // later steps off.
            SpecialOrderDef next = FindChainStep(def.ChainId, def.ChainStep + 1);
            if (next != null)
            {
                next.Enabled = true;
                Debug.Log($"[SpecialOrders] Цепочка «{def.ChainId}»: шаг {next.ChainStep} («{next.Id}») включён.");
            }
        }

        /// <summary>Заказ с этим определением сорван: отключает последующие шаги его цепочки (связка разорвана).</summary>
        public void NotifyFailed(string defId)
        {
            // The failed step is not recorded as completed and its own flag is untouched. Only
            // enabled steps with a higher number in the same chain, compared ignoring case, are
            // turned off.
            SpecialOrderDef def = Find(defId);
            if (def == null || !def.HasChain)
                return;

            int blocked = 0;
            for (int i = 0; i < _defs.Count; i++)
            {
                SpecialOrderDef other = _defs[i];
                if (other == null || !other.HasChain || !string.Equals(other.ChainId, def.ChainId, StringComparison.OrdinalIgnoreCase))
                    continue;

                if (other.ChainStep > def.ChainStep && other.Enabled)
                {
                    other.Enabled = false;
                    blocked++;
                }
            }

            if (blocked > 0)
                Debug.Log($"[SpecialOrders] Цепочка «{def.ChainId}»: провал шага {def.ChainStep}, выключено последующих: {blocked}.");
        }

        /// <summary>
        /// Definitions without a resolvable customer weigh 1.
        /// </summary>
        private int ResolveSpawnWeight(SpecialOrderDef def)
        {
            SpecialOrderCustomerDef customer = ResolveCustomer(def);
            if (customer == null)
                return 1;

            return Mathf.Max(1, customer.SpawnWeight);
        }

        /// <summary>
        /// Turns nothing on beyond step 1. A later step whose predecessor is missing gets
        /// IsCompleted(null), which is false, so it is turned off.
        /// </summary>
        private void NormalizeChainDefaults()
        {
            // Шаг 2+ цепочки открывается только после выполнения предыдущего шага.
            for (int i = 0; i < _defs.Count; i++)
            {
                SpecialOrderDef def = _defs[i];
                if (def == null || !def.HasChain)
                    continue;

                if (def.ChainStep <= 1)
                {
                    def.Enabled = true;
                    continue;
                }

                SpecialOrderDef previous = FindPreviousChainStep(def.ChainId, def.ChainStep);
                if (!IsCompleted(previous?.Id))
                    def.Enabled = false;
            }
        }

        private SpecialOrderDef FindPreviousChainStep(string chainId, int step)
        {
            return FindChainStep(chainId, step - 1);
        }

        /// <summary>
        /// Returns the first match, with chain Ids compared ignoring case. A blank chain or a step
        /// below 1 gives null, so the predecessor lookup for step 1 finds nothing.
        /// </summary>
        private SpecialOrderDef FindChainStep(string chainId, int step)
        {
            if (string.IsNullOrWhiteSpace(chainId) || step < 1)
                return null;

            for (int i = 0; i < _defs.Count; i++)
            {
                SpecialOrderDef def = _defs[i];
                if (def != null && def.HasChain
                    && string.Equals(def.ChainId, chainId, StringComparison.OrdinalIgnoreCase)
                    && def.ChainStep == step)
                {
                    return def;
                }
            }

            return null;
        }

        private static bool ContainsIgnoreCase(ICollection<string> names, string value)
        {
            foreach (string name in names)
            {
                if (string.Equals(name, value, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        private readonly List<SpecialOrderDef> _defs = new List<SpecialOrderDef>();
        private readonly List<SpecialOrderCustomerDef> _customers = new List<SpecialOrderCustomerDef>();
        private readonly List<SpecialOrderSlotTier> _slotTiers = new List<SpecialOrderSlotTier>();
        private readonly HashSet<int> _openPools = new HashSet<int>();
        /// <summary>
        /// Holds Ids of succeeded chained definitions. It uses the default case-sensitive comparer,
        /// like Find.
        /// </summary>
        private readonly HashSet<string> _completedDefIds = new HashSet<string>();
        /// <summary>
        /// Maps each customer Id, ignoring case, to the last day an order spawned for them.
        /// </summary>
        private readonly Dictionary<string, int> _lastSpawnDayByCustomer = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
    }
}
