using UnityEngine;
using UnityEngine.UI;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Сборка простых панелей в коде: окно с шапкой, подписи и кнопки в цветах UiChrome.
    /// Всё размещается якорями и пикселями, без LayoutGroup.
    /// </summary>
    internal static class UiPanelBuilder
    {
        /// <summary>
        /// Layer 5 is Unity's built-in UI layer.
        /// </summary>
        public static RectTransform Rect(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform)) { layer = 5 };
            go.transform.SetParent(parent, false);
            return go.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Anchor and pivot share one point, so position is measured from that point of the
        /// parent: (0, 1) with (10, -20) sits 10 px right of and 20 px below the top-left corner.
        /// </summary>
        public static void Place(RectTransform rt, Vector2 anchor, Vector2 position, Vector2 size)
        {
            rt.anchorMin = anchor;
            rt.anchorMax = anchor;
            rt.pivot = anchor;
            rt.anchoredPosition = position;
            rt.sizeDelta = size;
        }

        /// <summary>Растянуть по родителю с отступами от краёв.</summary>
        public static void Stretch(RectTransform rt, float left, float top, float right, float bottom)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(left, bottom);
            rt.offsetMax = new Vector2(-right, -top);
        }

        public static Image Image(string name, Transform parent, Color color, bool raycastTarget)
        {
            var rt = Rect(name, parent);
            var img = rt.gameObject.AddComponent<Image>();
            img.color = color;
            img.raycastTarget = raycastTarget;
            return img;
        }

        /// <summary>
        /// The label fills its parent and ignores raycasts, so clicks reach the graphic below.
        /// </summary>
        public static Text Label(string name, Transform parent, int size, FontStyle style, TextAnchor anchor, Color color)
        {
            var rt = Rect(name, parent);
            Stretch(rt, 0f, 0f, 0f, 0f);
            var txt = rt.gameObject.AddComponent<Text>();
            UiFont.Apply(txt, size, style, anchor, color);
            txt.raycastTarget = false;
            txt.text = string.Empty;
            return txt;
        }

        /// <summary>
        /// A button is an Image as its target graphic plus a "Label" child with the caption.
        /// </summary>
        public static Button Button(string name, Transform parent, string caption, Color background, Color ink, int fontSize)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button)) { layer = 5 };
            go.transform.SetParent(parent, false);
            var img = go.GetComponent<Image>();
            img.color = background;
            var btn = go.GetComponent<Button>();
            btn.targetGraphic = img;
            var label = Label("Label", go.transform, fontSize, FontStyle.Bold, TextAnchor.MiddleCenter, ink);
            label.text = caption;
            return btn;
        }

        public static void SetCaption(Button button, string caption)
        {
            var label = button.GetComponentInChildren<Text>(true);
            if (label != null && label.text != caption)
                label.text = caption;
        }

        /// <summary>
        /// A centred window: dark body that catches clicks, a header bar with the title and a
        /// close button on the right. Content goes below the header, 52 px from the top.
        /// </summary>
        public static RectTransform Window(string name, Transform parent, Vector2 size, string title, out Button closeButton)
        {
            var body = Image(name, parent, UiChrome.PanelBg, true);
            var rt = (RectTransform)body.transform;
            Place(rt, new Vector2(0.5f, 0.5f), Vector2.zero, size);

            var header = (RectTransform)Image("Header", rt, UiChrome.PanelHeader, false).transform;
            Place(header, new Vector2(0.5f, 1f), Vector2.zero, new Vector2(size.x, 44f));
            var line = (RectTransform)Image("AccentLine", rt, UiChrome.Accent, false).transform;
            Place(line, new Vector2(0.5f, 1f), new Vector2(0f, -44f), new Vector2(size.x, 3f));

            var titleText = Label("Title", header, 18, FontStyle.Bold, TextAnchor.MiddleLeft, UiChrome.TitleGold);
            Stretch((RectTransform)titleText.transform, 16f, 0f, 120f, 0f);
            titleText.text = title;

            closeButton = Button("CloseButton", header, "ЗАКРЫТЬ", UiChrome.AccentDark, UiChrome.OnAccent, 13);
            Place((RectTransform)closeButton.transform, new Vector2(1f, 0.5f), new Vector2(-10f, 0f), new Vector2(96f, 28f));
            return rt;
        }
    }
}
