/*
 * One clickable cell in the monster list, built in code by Create and filled by Bind for a monster
 * row or BindLabel for a free-text row. HandleClick sends a button click to the label callback
 * when one is bound, otherwise to the monster callback with the bound monster. Each bind resets
 * the other mode's callback, so only one route is live. ApplyVisual sets whether the cell is
 * interactable and tints its background to mark the current entry.
 */
using System;
using Landenia;
using UnityEngine;
using UnityEngine.UI;

namespace RAID.Ralvelia
{
    /// <summary>
    /// One row in the lab monster list: button with monster name + count.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class LabMonsterListItemView : MonoBehaviour
    {
        [SerializeField]
        private Button _button;
        [SerializeField]
        private Text _label;

        private MonsterData _monster;
        private Action<MonsterData> _onClicked;
        private Action _onLabelClicked;

        /// <summary>
        /// For a cell made by Create, Awake runs while the GameObject is being built. Button is
        /// already present because it precedes this type in the component list, but the label child
        /// does not exist yet, so _label stays null until Create assigns it.
        /// </summary>
        private void Awake()
        {
            EnsureRefs();
            if (_button != null)
            {
                _button.onClick.AddListener(HandleClick);
            }
        }

        private void OnDestroy()
        {
            if (_button != null)
            {
                _button.onClick.RemoveListener(HandleClick);
            }
        }

        /// <summary>
        /// Label rules: a current row gets a check-mark prefix and no count, and a count above 1 is
        /// shown as "×N" (3 gives "Name ×3"). The cell is interactable only for a non-null monster
        /// with a count of at least 1, so a current row with a count of 0 is tinted but cannot be
        /// clicked.
        /// </summary>
        public void Bind(MonsterData monster, int freeCount, Action<MonsterData> onClicked, bool isCurrent = false)
        {
            EnsureRefs();

            _monster = monster;
            _onClicked = onClicked;
            _onLabelClicked = null;

            if (_label != null)
            {
                string name = monster != null ? monster.DisplayName : "—";
                if (isCurrent)
                {
                    name = $"✓ {name}";
                }
                else if (freeCount > 1)
                {
                    name = $"{name} ×{freeCount}";
                }

                _label.text = name;
            }

            ApplyVisual(isCurrent, monster != null && freeCount > 0);
        }

        /// <summary>Элемент без монстра: произвольная подпись.</summary>
        public void BindLabel(string text, bool isCurrent, Action onClicked)
        {
            EnsureRefs();

            _monster = null;
            _onClicked = null;
            _onLabelClicked = onClicked;

            if (_label != null)
            {
                _label.text = isCurrent ? $"✓ {text}" : text;
            }

            ApplyVisual(isCurrent, interactable: true);
        }

        /// <summary>
        /// The non-current colour is the same one Create paints, so un-marking a reused cell
        /// restores its original look.
        /// </summary>
        private void ApplyVisual(bool isCurrent, bool interactable)
        {
            if (_button == null)
            {
                return;
            }

            _button.interactable = interactable;
            // The extra null test catches an Image that has been destroyed but is still referenced
            // by targetGraphic.
            if (_button.targetGraphic is Image img && img != null)
            {
                img.color = isCurrent
                    ? new Color(0.2f, 0.45f, 0.28f, 1f)
                    : new Color(0.2f, 0.25f, 0.32f, 1f);
            }
        }

        /// <summary>
        /// A bound label callback takes precedence; with neither callback nor monster, the click is
        /// ignored.
        /// </summary>
        private void HandleClick()
        {
            if (_onLabelClicked != null)
            {
                _onLabelClicked.Invoke();
                return;
            }

            if (_monster == null)
            {
                return;
            }

            _onClicked?.Invoke(_monster);
        }

        private void EnsureRefs()
        {
            // "==" uses Unity's null overload, so a destroyed but still referenced button is
            // replaced too.
            if (_button == null)
            {
                _button = GetComponent<Button>();
            }

            if (_label == null)
            {
                // The true argument also searches inactive children.
                _label = GetComponentInChildren<Text>(true);
            }
        }

        /// <summary>Создать кнопку-элемент списка с текстом. Размер стабильный, без LayoutGroup.</summary>
        public static LabMonsterListItemView Create(
            RectTransform parent,
            Vector2 cellSize)
        {
            // The cell has no LayoutGroup; its size comes from sizeDelta and its position from the
            // parent's layout.
            GameObject goCell = new GameObject(
                "MonsterItem",
                typeof(RectTransform),
                typeof(Image),
                typeof(Button),
                typeof(LabMonsterListItemView));
            goCell.transform.SetParent(parent, false);

            RectTransform rt = goCell.GetComponent<RectTransform>();
            rt.sizeDelta = cellSize;

            Image bg = goCell.GetComponent<Image>();
            bg.color = new Color(0.2f, 0.25f, 0.32f, 1f);

            Button btn = goCell.GetComponent<Button>();
            btn.targetGraphic = bg;

            GameObject goLabel = new GameObject("Label", typeof(RectTransform), typeof(Text));
            goLabel.transform.SetParent(goCell.transform, false);

            RectTransform txtRt = goLabel.GetComponent<RectTransform>();
            txtRt.anchorMin = Vector2.zero;
            txtRt.anchorMax = Vector2.one;
            txtRt.offsetMin = new Vector2(4f, 2f);
            txtRt.offsetMax = new Vector2(-4f, -2f);

            Text txt = goLabel.GetComponent<Text>();
            txt.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            // If the first built-in font lookup yields null, a second built-in font is tried.
            if (txt.font == null)
            {
                txt.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            }
            txt.fontSize = 12;
            txt.alignment = TextAnchor.MiddleCenter;
            txt.color = Color.white;
            txt.horizontalOverflow = HorizontalWrapMode.Wrap;
            txt.verticalOverflow = VerticalWrapMode.Truncate;
            // The label takes no pointer raycasts, so the cell's Image is the hit target for the
            // button.
            txt.raycastTarget = false;

            LabMonsterListItemView view = goCell.GetComponent<LabMonsterListItemView>();
            // Assigned directly because Awake ran before the label existed and left _label null.
            view._button = btn;
            view._label = txt;

            return view;
        }
    }
}
