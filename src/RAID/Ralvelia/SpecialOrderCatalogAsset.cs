/*
 * Holds the designer-edited data for special orders as Unity assets. One catalog asset stores the
 * default open pools, the prestige slot tiers, the customers and the order definitions. A second
 * asset wraps a single customer definition. The catalog exposes its serialized arrays only as
 * read-only lists. SpecialOrderCatalogState loads them through its setters, which clone customers
 * and orders and clamp the tier values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Каталог заказов в инспекторе: открытые по умолчанию пулы, пороги слотов по престижу, заказчики и заказы.
    /// </summary>
    [CreateAssetMenu(fileName = "SpecialOrderCatalog", menuName = "RAID/Ralvelia/Special Order Catalog", order = 50)]
    public sealed class SpecialOrderCatalog : ScriptableObject
    {
        /// <summary>
        /// These views hand out the asset's own element objects.
        /// SpecialOrderCatalogState.SetCustomers and SetDefs clone the entries, and SetSlotTiers
        /// builds new tier objects, so runtime changes stay off the asset.
        /// </summary>
        public IReadOnlyList<int> DefaultOpenPools => _defaultOpenPools;
        public IReadOnlyList<SpecialOrderSlotTier> SlotTiers => _slotTiers;
        public IReadOnlyList<SpecialOrderCustomerDef> Customers => _customers;
        public IReadOnlyList<SpecialOrderDef> Orders => _orders;

        [SerializeField]
        private int[] _defaultOpenPools = { 1 };

        /// <summary>
        /// With the default tiers, prestige below 25 gives 2 slots, 25 to 59 gives 3, and 60 or
        /// more gives 4. ResolveSlotCount keeps the last tier whose threshold is met.
        /// </summary>
        [SerializeField]
        private SpecialOrderSlotTier[] _slotTiers = new[]
        {
            new SpecialOrderSlotTier { RequiredPrestige = 0, SlotCount = 2 },
            new SpecialOrderSlotTier { RequiredPrestige = 25, SlotCount = 3 },
            new SpecialOrderSlotTier { RequiredPrestige = 60, SlotCount = 4 },
        };

        [SerializeField]
        private SpecialOrderCustomerDef[] _customers = Array.Empty<SpecialOrderCustomerDef>();

        [SerializeField]
        private SpecialOrderDef[] _orders = Array.Empty<SpecialOrderDef>();
    }

    [Serializable]
    public sealed class SpecialOrderCustomerDef
    {
        public string Id = "customer";
        public string DisplayName = "Заказчик";
        [TextArea(2, 4)]
        public string Description = "";
        public string PortraitHint = "?";
        public Sprite Icon;

        [Header("Unlock / spawn")]
        [Min(0)]
        public int RequiredPrestige;
        [Tooltip("Вес в случайной выдаче (больше = чаще).")]
        [Min(1)]
        public int SpawnWeight = 1;
        [Tooltip("Минимум игровых дней между заказами этого заказчика. 0 = без кулдауна.")]
        [Min(0)]
        public int MinDaysBetweenOrders;

        [Header("Order types")]
        public bool AllowsResearch = true;
        public bool AllowsExperimental = true;

        [Header("Reports")]
        [TextArea(1, 3)]
        public string SuccessReport = "Партия принята. Хорошая работа.";
        [TextArea(1, 3)]
        public string FailReport = "Срок сорван. Контакт разочарован.";

        /// <summary>
        /// Clone clamps RequiredPrestige and MinDaysBetweenOrders to at least 0 and SpawnWeight to
        /// at least 1. The [Min] attributes only limit inspector edits, so serialized or script-set
        /// values can still be out of range. The Icon sprite reference is shared, not duplicated.
        /// </summary>
        public SpecialOrderCustomerDef Clone()
        {
            return new SpecialOrderCustomerDef
            {
                Id = Id,
                DisplayName = DisplayName,
                Description = Description,
                PortraitHint = PortraitHint,
                Icon = Icon,
                RequiredPrestige = Math.Max(0, RequiredPrestige),
                SpawnWeight = Mathf.Max(1, SpawnWeight),
                MinDaysBetweenOrders = Math.Max(0, MinDaysBetweenOrders),
                AllowsResearch = AllowsResearch,
                AllowsExperimental = AllowsExperimental,
                SuccessReport = SuccessReport,
                FailReport = FailReport,
            };
        }

        /// <summary>
        /// Any type other than Experimental falls under AllowsResearch, so a new enum value would
        /// be gated by the research flag.
        /// </summary>
        public bool AllowsType(SpecialOrderType type)
        {
            return type == SpecialOrderType.Experimental ? AllowsExperimental : AllowsResearch;
        }
    }

    /// <summary>
    /// A prestige threshold and the slot count that applies once it is reached. SetSlotTiers sorts
    /// tiers ascending by threshold.
    /// </summary>
    [Serializable]
    public sealed class SpecialOrderSlotTier
    {
        [Min(0)]
        public int RequiredPrestige;
        [Min(1)]
        public int SlotCount = 2;
    }

    /// <summary>
    /// Lets one customer definition be authored as its own asset, separate from the catalog.
    /// </summary>
    [CreateAssetMenu(fileName = "SpecialOrderCustomer", menuName = "RAID/Ralvelia/Special Order Customer", order = 51)]
    public sealed class SpecialOrderCustomerAsset : ScriptableObject
    {
        public SpecialOrderCustomerDef Customer => _customer;

        [SerializeField]
        private SpecialOrderCustomerDef _customer = new SpecialOrderCustomerDef();
    }
}
