/*
 * Defines the live state of a special order for play and UI. Customer info carries display text
 * and reports with defaults. Positions track how many of a required monster are reserved. The
 * order combines rewards, prestige effects, positions and a countdown in game days. An
 * Experimental order may start with an unresolved placeholder position. It counts as incomplete
 * until TryResolveExperimental fills that position in. TickGameSeconds lowers the remaining days,
 * and the static format methods turn day counts into labels with the matching plural word.
 */
using System;
using System.Collections.Generic;
using Landenia;
using UnityEngine;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Immutable customer view. A blank Id becomes null, a null name or description gets a default,
    /// and blank report texts get fixed default lines.
    /// </summary>
    public sealed class SpecialOrderCustomerInfo
    {
        public string Id { get; }
        public string DisplayName { get; }
        public string PortraitHint { get; }
        public Sprite Icon { get; }
        public string Description { get; }
        public string SuccessReport { get; }
        public string FailReport { get; }

        public SpecialOrderCustomerInfo(
            string displayName,
            string portraitHint = null,
            string id = null,
            Sprite icon = null,
            string description = null,
            string successReport = null,
            string failReport = null)
        {
            Id = string.IsNullOrWhiteSpace(id) ? null : id;
            DisplayName = displayName ?? "Заказчик";
            PortraitHint = portraitHint;
            Icon = icon;
            Description = description ?? string.Empty;
            SuccessReport = string.IsNullOrWhiteSpace(successReport) ? "Партия принята. Хорошая работа." : successReport;
            FailReport = string.IsNullOrWhiteSpace(failReport) ? "Срок сорван. Контакт разочарован." : failReport;
        }
    }

    public sealed class SpecialOrderPosition
    {
        public MonsterData Monster { get; private set; }
        public string DisplayLabel { get; private set; }
        public int Required { get; }
        public int Reserved { get; private set; }
        public bool IsUnresolved { get; private set; }
        /// <summary>
        /// An unresolved position is never complete, even though its Reserved could otherwise
        /// compare against Required.
        /// </summary>
        public bool IsComplete => !IsUnresolved && Reserved >= Required;

        /// <summary>
        /// Unresolved positions always show a fixed progress text, whatever their Required value.
        /// </summary>
        public string ProgressText => IsUnresolved
            ? "? / 1"
            : $"{Reserved} / {Required}";

        /// <summary>
        /// Only adds: zero or negative deltas are ignored, and the result is capped at Required.
        /// Example: Required 3, Reserved 2, delta 5 gives 3. Unresolved positions ignore the call.
        /// </summary>
        public void AddReserved(int delta)
        {
            if (IsUnresolved || delta <= 0)
                return;

            Reserved = Math.Clamp(Reserved + delta, 0, Required);
        }

        public SpecialOrderPosition(MonsterData monster, string displayLabel, int required, int reserved = 0)
        {
            Monster = monster;
            DisplayLabel = string.IsNullOrWhiteSpace(displayLabel)
                ? (monster != null ? monster.DisplayName : "Монстр")
                : displayLabel;
            // Required is at least 1, and the starting reservation is clamped into 0 to Required.
            Required = Math.Max(1, required);
            Reserved = Math.Clamp(reserved, 0, Required);
            IsUnresolved = false;
        }

        public static SpecialOrderPosition CreateUnresolved()
        {
            // The constructor always clears IsUnresolved, so the object initializer must set it
            // afterwards.
            return new SpecialOrderPosition(null, "?", 1, 0) { IsUnresolved = true };
        }

        /// <summary>
        /// Works only once, on a placeholder. Required stays 1 and Reserved stays as it was.
        /// </summary>
        public void Resolve(MonsterData monster, string displayLabel)
        {
            if (!IsUnresolved)
                return;

            Monster = monster;
            DisplayLabel = string.IsNullOrWhiteSpace(displayLabel)
                ? (monster != null ? monster.DisplayName : "Монстр")
                : displayLabel;
            IsUnresolved = false;
        }

        /// <summary>
        /// Unlike AddReserved, this can lower the reservation. It is still clamped into 0 to
        /// Required.
        /// </summary>
        public void SetReserved(int reserved)
        {
            if (IsUnresolved)
                return;

            Reserved = Math.Clamp(reserved, 0, Required);
        }
    }

    public sealed class SpecialOrderRuntime
    {
        private readonly List<SpecialOrderPosition> _positions;

        /// <summary>
        /// TickGameSeconds divides by this number of game seconds per day.
        /// </summary>
        public const float SecondsPerDay = 86400f;

        public string Id { get; }
        /// <summary>Определение каталога; по умолчанию совпадает с <see cref="Id"/>.</summary>
        public string DefId { get; }
        /// <summary>Пул (тир) заказов.</summary>
        public int Pool { get; }
        /// <summary>Идентификатор цепочки (пусто — одиночный заказ).</summary>
        public string ChainId { get; }
        /// <summary>Шаг в цепочке (0 — одиночный заказ, 1+ — шаг цепочки).</summary>
        public int ChainStep { get; }
        public SpecialOrderCustomerInfo Customer { get; }
        public SpecialOrderType Type { get; }
        public string FlavorText { get; }
        public double RewardMoney { get; }
        /// <summary>Прирост престижа при выполнении.</summary>
        public int RewardPrestige { get; }
        /// <summary>Престиж, снимаемый при провале.</summary>
        public int FailPrestigePenalty { get; }
        public int DurationDays { get; }
        public float RemainingDays { get; private set; }
        /// <summary>Реплика в окне сводки после выполнения.</summary>
        public string SuccessReport { get; }
        /// <summary>Реплика в окне провала по дедлайну.</summary>
        public string FailReport { get; }

        public IReadOnlyList<SpecialOrderPosition> Positions => _positions;

        public bool HasChain => !string.IsNullOrWhiteSpace(ChainId);

        /// <summary>
        /// Only the first position is checked, and only for Experimental orders.
        /// </summary>
        public bool NeedsMonsterPick =>
            Type == SpecialOrderType.Experimental && _positions.Count > 0 && _positions[0].IsUnresolved;

        /// <summary>
        /// An order with no positions is never complete.
        /// </summary>
        public bool IsFullyComplete
        {
            get
            {
                if (NeedsMonsterPick || _positions.Count == 0)
                    return false;

                for (int i = 0; i < _positions.Count; i++)
                {
                    if (!_positions[i].IsComplete)
                        return false;
                }

                return true;
            }
        }

        public string TypeLabel => Type == SpecialOrderType.Experimental
            ? "ЭКСПЕРИМЕНТАЛЬНЫЙ ЗАКАЗ"
            : "ИССЛЕДОВАТЕЛЬСКИЙ ЗАКАЗ";

        public string RequirementsHeader
        {
            get
            {
                int total = 0;
                for (int i = 0; i < _positions.Count; i++)
                {
                    // An unresolved placeholder adds 1 to the total.
                    total += _positions[i].Required;
                }

                return total == 1
                    ? "ТРЕБУЕТСЯ: 1 МОНСТР"
                    : $"ТРЕБУЕТСЯ: {total} МОНСТРА";
            }
        }

        public SpecialOrderRuntime(
            string id,
            SpecialOrderCustomerInfo customer,
            SpecialOrderType type,
            string flavorText,
            double rewardMoney,
            int durationDays,
            List<SpecialOrderPosition> positions,
            string defId = null,
            int pool = 1,
            string chainId = null,
            int chainStep = 0,
            int failPrestigePenalty = 0,
            int rewardPrestige = 0,
            string successReport = null,
            string failReport = null)
        {
            Id = id;
            // DefId falls back to Id when none is given.
            DefId = string.IsNullOrWhiteSpace(defId) ? id : defId;
            Pool = Mathf.Max(1, pool);
            ChainId = string.IsNullOrWhiteSpace(chainId) ? null : chainId;
            ChainStep = Math.Max(0, chainStep);
            // A null customer is replaced with default info, so Customer and the report fallbacks
            // below are never null.
            Customer = customer ?? new SpecialOrderCustomerInfo("Заказчик", null, null, null, null, null, null);
            Type = type;
            FlavorText = flavorText ?? string.Empty;
            RewardMoney = rewardMoney;
            RewardPrestige = Math.Max(0, rewardPrestige);
            FailPrestigePenalty = Math.Max(0, failPrestigePenalty);
            DurationDays = Math.Max(1, durationDays);
            RemainingDays = DurationDays;
            // Order-specific report texts take priority over the customer's own, which already
            // have defaults.
            SuccessReport = string.IsNullOrWhiteSpace(successReport) ? Customer.SuccessReport : successReport;
            FailReport = string.IsNullOrWhiteSpace(failReport) ? Customer.FailReport : failReport;
            // The list passed in is kept by reference, so later changes to it show in Positions.
            _positions = positions ?? new List<SpecialOrderPosition>();
        }

        /// <summary>
        /// Example: 43200 game seconds subtract half a day. Remaining days stop at 0, and
        /// non-positive input or an already expired order is ignored.
        /// </summary>
        public void TickGameSeconds(float gameSeconds)
        {
            if (RemainingDays <= 0f || gameSeconds <= 0f)
                return;

            RemainingDays = Math.Max(0f, RemainingDays - (gameSeconds / SecondsPerDay));
        }

        public bool IsExpired => RemainingDays <= 0f;

        public bool TryResolveExperimental(MonsterData monster, string displayLabel)
        {
            if (!NeedsMonsterPick)
                return false;

            _positions[0].Resolve(monster, displayLabel);
            return true;
        }

        public static string FormatRemaining(float remainingDays)
        {
            // The small epsilon keeps float noise from adding a day. 2.00005 shows 2, while 1.2
            // rounds up to 2. Zero or less gives the zero-days text.
            int days = Math.Max(0, (int)Math.Ceiling(remainingDays - 0.0001f));
            if (days <= 0)
                return "ДО КОНЦА 0 ДНЕЙ";

            return $"ДО КОНЦА {days} {DaysWord(days)}";
        }

        public static string FormatDeadline(int durationDays)
        {
            // Durations below 1 are shown as 1 day.
            int days = Math.Max(1, durationDays);
            return $"СРОК {days} {DaysWord(days)}";
        }

        /// <summary>
        /// Chooses the Russian plural. Remainders 11 to 19 mod 100 take ДНЕЙ, a last digit of 2 to
        /// 4 takes ДНЯ, a last digit of 1 takes ДЕНЬ, and everything else takes ДНЕЙ. Examples: 21
        /// gives ДЕНЬ, 22 gives ДНЯ, 112 gives ДНЕЙ.
        /// </summary>
        private static string DaysWord(int days)
        {
            int mod100 = Math.Abs(days) % 100;
            int mod10 = mod100 % 10;
            if (mod100 > 10 && mod100 < 20)
                return "ДНЕЙ";
            if (mod10 > 1 && mod10 < 5)
                return "ДНЯ";
            if (mod10 == 1)
                return "ДЕНЬ";
            return "ДНЕЙ";
        }
    }
}
