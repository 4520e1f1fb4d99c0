namespace RAID.Ralvelia {

    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Единая установка шрифта для UI.
    /// </summary>
    internal static class UiFont {
        /// <summary>
        /// Apply builtin font to a Text component.
        /// </summary>
        public static void Apply(Text text, int size, FontStyle style, TextAnchor anchor, Color color) {
            // Newer Unity versions ship LegacyRuntime.ttf as the built-in font; if that lookup
            // yields null, Arial.ttf is tried instead.
            text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");

            if (text.font == null) {
                text.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            }

            text.fontSize = size;
            text.fontStyle = style;
            text.alignment = anchor;
            text.color = color;
            // Long lines wrap horizontally, while text beyond the rect height is cut off rather
            // than overflowing.
            text.horizontalOverflow = HorizontalWrapMode.Wrap;
            text.verticalOverflow = VerticalWrapMode.Truncate;
        }
    }
}
