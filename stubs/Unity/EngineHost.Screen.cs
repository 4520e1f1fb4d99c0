// Stand-in for the engine's API: the host's handle on layers, shaders and what is on screen (not engine API).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        // OutlineHighlighter's outline bit of Renderer.renderingLayerMask (2u, bit 1).
        private const uint OutlineBit = 2u;

        public static void DefineLayer(int index, string name) => LayerMask.Names[index] = name;

        public static void DeclareShader(string name, params string[] properties)
        {
            var shader = new Shader { name = name };
            foreach (string p in properties)
                shader.properties.Add(Shader.PropertyToID(p));
            Shader.Declared[name] = shader;
        }

        // The button the left press went down on: a click is its release over the same button.
        private static Button _pressedButton;

        static partial void OnFrameStart()
        {
            GUI.Labels.Clear();
            ButtonControl left = Mouse.current.leftButton;
            if (!left.wasPressedThisFrame && (_pressedButton is null || left.isPressed))
                return;
            Button button = RaycastUi(Mouse.current.position.ReadValue())?.GetComponentInParent<Button>();
            if (left.wasPressedThisFrame)
            {
                _pressedButton = button;
                return;
            }

            if (button != null && button == _pressedButton && CanClick(button))
                button.onClick.Invoke();
            _pressedButton = null;
        }

        // The layout pass: each active horizontal or vertical group places its active children one after
        // another from its top-left padding, by their preferred (or own) size, filling the other axis
        // where the group controls it.
        private static void LayOut()
        {
            // Unlike Unity's layout groups, this pass ignores child alignment, force-expand,
            // reverse arrangement, minimum and flexible sizes and child scale. Only the top and
            // left padding place children, and the right and bottom padding only trim the filled
            // cross axis.
            foreach (var group in Object.FindObjectsByType<HorizontalOrVerticalLayoutGroup>(FindObjectsSortMode.None))
            {
                if (!group.isActiveAndEnabled)
                    continue;
                bool row = group is HorizontalLayoutGroup;
                RectOffset pad = group.padding;
                Rect area = ((RectTransform)group.transform).rect;
                float along = row ? pad.left : pad.top;
                for (int i = 0; i < group.transform.childCount; i++)
                {
                    if (!(group.transform.GetChild(i) is RectTransform child) || !child.gameObject.activeSelf)
                        continue;
                    var element = child.GetComponent<LayoutElement>();
                    Vector2 size = child.rect.size;
                    if (element != null && element.preferredWidth >= 0f)
                        size.x = element.preferredWidth;
                    if (element != null && element.preferredHeight >= 0f)
                        size.y = element.preferredHeight;
                    if (row && group.childControlHeight)
                        size.y = area.height - pad.top - pad.bottom;
                    if (!row && group.childControlWidth)
                        size.x = area.width - pad.left - pad.right;
                    child.anchorMin = child.anchorMax = child.pivot = new Vector2(0f, 1f);
                    child.sizeDelta = size;
                    child.anchoredPosition = row ? new Vector2(along, -pad.top) : new Vector2(pad.left, -along);
                    along += (row ? size.x : size.y) + group.spacing;
                }
            }
        }

        static partial void OnReset()
        {
            Mouse.current = new Mouse();
            Keyboard.current = new Keyboard();
            LayerMask.ResetNames();
            Shader.Declared.Clear();
            GUI.Labels.Clear();
            EventSystem.current = null;
            _pressedButton = null;
            RenderSettings.Reset();
            AudioSource.Played.Clear();
        }

        // Active scene objects, depth first in hierarchy order (roots by creation).
        private static IEnumerable<GameObject> Hierarchy()
        {
            var roots = Object.FindObjectsByType<Transform>(FindObjectsSortMode.None)
                .Where(t => t.parent == null).OrderBy(t => t.gameObject.GetInstanceID());
            var stack = new Stack<Transform>(roots.Reverse());
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                if (!t.gameObject.activeSelf)
                    continue;
                yield return t.gameObject;
                for (int i = t.childCount - 1; i >= 0; i--)
                    stack.Push(t.GetChild(i));
            }
        }

        // Active and enabled under an enabled canvas; alpha and raycast blocking through the CanvasGroups above.
        private static bool OnCanvas(Behaviour b, out float alpha, out bool blocksRaycasts)
        {
            alpha = 1f;
            blocksRaycasts = true;
            Canvas canvas = b.GetComponentInParent<Canvas>();
            if (!b.isActiveAndEnabled || canvas == null || !canvas.enabled)
                return false;
            // Every enabled CanvasGroup up to the root counts here, while Unity stops at a group
            // that has ignoreParentGroups set.
            for (Transform t = b.transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                    if (g.enabled)
                    {
                        alpha *= g.alpha;
                        blocksRaycasts &= g.blocksRaycasts;
                    }

            return true;
        }

        private static bool Visible(Behaviour b) => OnCanvas(b, out float alpha, out _) && alpha > 0.001f;

        public static bool CanClick(Selectable s)
        {
            if (!s.isActiveAndEnabled || !s.interactable)
                return false;
            // Every enabled CanvasGroup up to the root can block the click here, while Unity stops
            // climbing at a group with ignoreParentGroups set.
            for (Transform t = s.transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.interactable)
                        return false;
            return true;
        }

        // The topmost (last in hierarchy order) raycast-target graphic under the screen point, or null; needs an EventSystem.
        internal static Graphic RaycastUi(Vector2 point)
        {
            if (EventSystem.current == null)
                return null;
            // The hit is the last match in hierarchy order across all canvases, while Unity's
            // raycasters also sort by canvas sorting order and graphic depth. World corners are
            // compared with screen pixels directly.
            Graphic top = null;
            var c = new Vector3[4];
            foreach (GameObject go in Hierarchy())
            {
                Graphic g = go.GetComponent<Graphic>();
                if (g == null || !g.raycastTarget || !(go.transform is RectTransform rt) || !OnCanvas(g, out _, out bool blocks) || !blocks)
                    continue;
                rt.GetWorldCorners(c);
                if (point.x >= c[0].x && point.x <= c[2].x && point.y >= c[0].y && point.y <= c[2].y)
                    top = g;
            }

            return top;
        }

        // The screen as text: UI texts, dropdowns and sliders in hierarchy order, the GUI labels, the 3D view with
        // its lights, then the sounds played since the last screen.
        public static string DescribeScreen()
        {
            var sb = new StringBuilder("UI:\n");
            List<GameObject> objects = Hierarchy().ToList();
            foreach (GameObject go in objects)
            {
                string text = go.GetComponent<Text>() is Text t && Visible(t) ? t.text
                    : go.GetComponent<TMP_Text>() is TMP_Text tmp && Visible(tmp) ? tmp.text : null;
                if (!string.IsNullOrWhiteSpace(text))
                {
                    sb.Append("  \"").Append(text.Trim().Replace("\n", " / ")).Append('"');
                    Button b = go.GetComponentInParent<Button>();
                    if (b != null)
                        sb.Append(" [button ").Append(b.name).Append(CanClick(b) ? "" : ", disabled").Append(']');
                    sb.Append('\n');
                }

                if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown d && Visible(d))
                    sb.Append("  dropdown ").Append(d.name).Append(": ")
                        .Append(d.value < d.options.Count ? $"\"{d.options[d.value].text}\" ({d.value + 1} of {d.options.Count})" : "empty")
                        .Append(CanClick(d) ? "" : " [disabled]").Append('\n');
                if (go.GetComponent<Slider>() is Slider s && Visible(s))
                    sb.Append("  slider ").Append(s.name).Append(": ").Append(s.value.ToString("0.00", CultureInfo.InvariantCulture)).Append('\n');
            }

            sb.Append("GUI:\n");
            foreach (string label in GUI.Labels)
                sb.Append("  \"").Append(label).Append("\"\n");

            sb.Append("3D:\n");
            Camera cam = Camera.main;
            if (cam != null)
                sb.Append("  camera ").Append(cam.name).Append(" at ").Append(Vec(cam.transform.position))
                    .Append(" angles ").Append(Vec(cam.transform.eulerAngles)).Append('\n');
            foreach (GameObject go in objects)
            {
                if (go.GetComponent<Light>() is Light light)
                    sb.Append("  light ").Append(go.name).Append(light.enabled ? " on" : " off").Append(" intensity ")
                        .Append(light.intensity.ToString("0.##", CultureInfo.InvariantCulture)).Append('\n');
                Renderer r = go.GetComponent<Renderer>();
                if (r == null || !r.enabled)
                    continue;
                if (r is ParticleSystemRenderer)
                {
                    int count = go.GetComponent<ParticleSystem>()?.particleCount ?? 0;
                    if (count > 0)
                        sb.Append("  ").Append(go.name).Append(" at ").Append(Vec(go.transform.position)).Append(" particles ").Append(count).Append('\n');
                    continue;
                }

                sb.Append("  ").Append(go.name).Append(" at ").Append(Vec(go.transform.position))
                    .Append((r.renderingLayerMask & OutlineBit) != 0 ? " outline on" : " outline off").Append('\n');
            }

            foreach (AudioClip clip in AudioSource.Played)
                sb.Append("  sound ").Append(clip.name).Append('\n');
            AudioSource.Played.Clear();
            return sb.ToString();
        }

        private static string Vec(Vector3 v) => string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", v.x, v.y, v.z);
    }
}
