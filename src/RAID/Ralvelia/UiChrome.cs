/*
 * Shared static color palette for bars, panels, cards, text and status accents, kept as static
 * readonly fields because a Color struct cannot be const.
 */
using UnityEngine;

namespace RAID.Ralvelia
{
    /// <summary>Палитра панелей и кнопок в стиле шапки (коричневый + бумага).</summary>
    public static class UiChrome
    {
        /// <summary>
        /// Same brown as the bar background in ResourceStatsHud, but slightly more opaque at 0.96
        /// instead of 0.94.
        /// </summary>
        public static readonly Color BarBg = new(0.10f, 0.07f, 0.05f, 0.96f);
        public static readonly Color PanelBg = new(0.12f, 0.09f, 0.06f, 0.97f);
        public static readonly Color PanelHeader = new(0.16f, 0.12f, 0.08f, 1f);
        public static readonly Color CardBg = new(0.96f, 0.93f, 0.86f, 1f);
        public static readonly Color CardBgAlt = new(0.93f, 0.95f, 0.97f, 1f);
        public static readonly Color CardDisabled = new(0.55f, 0.52f, 0.46f, 1f);
        /// <summary>
        /// Ink matches ResourceStatsHud's ValueColor, and AccentDark and OnAccent match its
        /// ChipBgDark and ValueOnDark, so changes must be made in both places to keep them equal.
        /// </summary>
        public static readonly Color Ink = new(0.16f, 0.10f, 0.06f, 1f);
        public static readonly Color InkMuted = new(0.35f, 0.25f, 0.16f, 1f);
        public static readonly Color Accent = new(0.72f, 0.52f, 0.22f, 1f);
        public static readonly Color AccentDark = new(0.22f, 0.16f, 0.12f, 1f);
        public static readonly Color Danger = new(0.55f, 0.18f, 0.16f, 1f);
        public static readonly Color Success = new(0.22f, 0.42f, 0.26f, 1f);
        public static readonly Color OnAccent = new(0.98f, 0.90f, 0.70f, 1f);
        public static readonly Color SalesBlue = new(0.18f, 0.28f, 0.36f, 1f);
        public static readonly Color Badge = new(0.78f, 0.72f, 0.58f, 1f);
        public static readonly Color TitleGold = new(0.92f, 0.78f, 0.35f, 1f);
    }
}
