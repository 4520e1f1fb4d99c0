/*
 * Serializable definitions of special orders and their monster positions, edited in the inspector.
 * Clone gives a copy with a new positions array and new position objects, so editing the copy's
 * positions leaves the source unchanged, while MonsterData references stay shared.
 */
using System;
using UnityEngine;
using Landenia;

namespace RAID.Ralvelia
{
    [Serializable]
    public sealed class SpecialOrderPositionDef
    {
        public MonsterData Monster;
        public string DisplayLabel;
        /// <summary>
        /// Min(1) constrains only inspector editing, so values assigned from code can still fall
        /// below it.
        /// </summary>
        [Min(1)] public int Required = 1;
        [Tooltip("Экспериментальный слот: вид выбирает игрок.")]
        public bool Unresolved;
    }

    [Serializable]
    public sealed class SpecialOrderDef
    {
        /// <summary>Уникальный id заказа.</summary>
        public string Id = "order";

        [Tooltip("Ссылка на SpecialOrderCustomerDef.Id. Если пусто — используются CustomerName/PortraitHint.")]
        public string CustomerId = "";
        public string CustomerName = "Заказчик";
        public string PortraitHint = "?";

        public SpecialOrderType Type;
        [Min(1)] public int Pool = 1;

        [Header("Chain")]
        public bool IsChain;
        public string ChainId = "";
        [Min(1)] public int ChainStep = 1;
        /// <summary>
        /// An order counts as chained only when both the flag is set and ChainId is not blank.
        /// </summary>
        public bool HasChain => IsChain && !string.IsNullOrWhiteSpace(ChainId);

        [Header("Gate")]
        [Tooltip("Участвует в выдаче. Цепочный хвост выключается при провале предыдущего шага.")]
        public bool Enabled = true;

        [Header("Content")]
        [TextArea(2, 4)] public string FlavorText = "";
        public double RewardMoney = 100;
        [Min(0)] public int RewardPrestige;
        [Min(0)] public int FailPrestigePenalty = 5;
        [Min(1)] public int DurationDays = 3;
        public SpecialOrderPositionDef[] Positions = Array.Empty<SpecialOrderPositionDef>();

        [Header("Report overrides (optional)")]
        [TextArea(1, 3)] public string SuccessReportOverride = "";
        [TextArea(1, 3)] public string FailReportOverride = "";

        public SpecialOrderDef Clone()
        {
            // A null Positions array becomes an empty array in the copy.
            var clone = new SpecialOrderDef
            {
                Id = Id,
                CustomerId = CustomerId,
                CustomerName = CustomerName,
                PortraitHint = PortraitHint,
                Type = Type,
                Pool = Pool,
                IsChain = IsChain,
                ChainId = ChainId,
                ChainStep = ChainStep,
                Enabled = Enabled,
                FlavorText = FlavorText,
                RewardMoney = RewardMoney,
                RewardPrestige = RewardPrestige,
                FailPrestigePenalty = FailPrestigePenalty,
                DurationDays = DurationDays,
                SuccessReportOverride = SuccessReportOverride,
                FailReportOverride = FailReportOverride,
                Positions = Positions == null ? Array.Empty<SpecialOrderPositionDef>() : (SpecialOrderPositionDef[])Positions.Clone()
            };
            // The shallow array copy still points at the source objects, so each non-null entry is
            // rebuilt from the source position, and null entries stay null.
            if (clone.Positions.Length > 0)
            {
                for (var i = 0; i < clone.Positions.Length; i++)
                {
                    var pos = Positions[i];
                    if (pos == null) continue;
                    clone.Positions[i] = new SpecialOrderPositionDef
                    {
                        Monster = pos.Monster,
                        DisplayLabel = pos.DisplayLabel,
                        Required = pos.Required,
                        Unresolved = pos.Unresolved
                    };
                }
            }
            return clone;
        }
    }
}
