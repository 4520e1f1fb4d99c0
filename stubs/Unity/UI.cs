// Stand-in for the engine's API: UI graphics, selectables, canvases and layout data (no real engine here).
using UnityEngine.Events;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public class Font : Object { }

    public sealed class Sprite : Object { }

    public sealed class Canvas : Behaviour { }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public static class RectTransformUtility
    {
        // Overlay canvases only: world position of UI is the screen pixel.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            var c = new Vector3[4];
            rect.GetWorldCorners(c);
            // The camera is ignored and the point is interpolated between corners 0 and 2, so
            // in-plane rotation is not followed. False comes only from a zero-size rect, whereas
            // Unity fails when the screen ray misses the rect's plane.
            float w = c[2].x - c[0].x, h = c[2].y - c[0].y;
            if (Mathf.Abs(w) < 1e-6f || Mathf.Abs(h) < 1e-6f)
                return false;
            Rect r = rect.rect;
            localPoint = new Vector2(r.xMin + (screenPoint.x - c[0].x) / w * r.width, r.yMin + (screenPoint.y - c[0].y) / h * r.height);
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic { }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Slider : Selectable
    {
        private float _value;
        /// <summary>
        /// Clamps to 0–1 only, while Unity's slider clamps to minValue–maxValue and raises
        /// onValueChanged.
        /// </summary>
        public float value { get => _value; set => _value = Mathf.Clamp01(value); }
    }

    public sealed class LayoutElement : MonoBehaviour
    {
        public float minWidth = -1f, minHeight = -1f, preferredWidth = -1f, preferredHeight = -1f, flexibleWidth = -1f;
    }

    public abstract class LayoutGroup : MonoBehaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childControlWidth, childControlHeight, childForceExpandWidth = true, childForceExpandHeight = true;
    }

    public sealed class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public sealed class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}
