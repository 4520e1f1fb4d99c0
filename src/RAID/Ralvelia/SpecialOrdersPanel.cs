/*
 * Shows each active special order from the service as a reusable card, with a deliver button and,
 * for orders that need one, a row of species buttons. Awake resolves the service, builds the
 * window and open button if asked, wires the buttons, subscribes Refresh to the service's Changed
 * event and starts hidden. Refresh does nothing while hidden; once shown it binds order i to row
 * i, creating rows on demand and hiding the rest. LateUpdate rewrites only the deadline text each
 * frame. Button listeners capture the row, not the order, so they stay valid when a row is
 * rebound.
 */
using System.Collections.Generic;
using System.Text;
using Landenia;
using UnityEngine;
using UnityEngine.UI;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Окно особых заказов: карточка на заказ (заказчик, тип, текст, позиции с прогрессом,
    /// срок, награда), кнопка сдачи и выбор вида для экспериментального заказа.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class SpecialOrdersPanel : MonoBehaviour
    {
        [SerializeField] private SpecialOrdersService _service;
        [SerializeField] private RectTransform _root;
        [SerializeField] private RectTransform _listContainer;
        [SerializeField] private Button _openButton;
        [SerializeField] private Button _closeButton;
        /// <summary>
        /// When true, Awake creates the window, its close button and list if _root is unset, and
        /// the open button if that is unset.
        /// </summary>
        [SerializeField] private bool _buildIfMissing = true;
        /// <summary>
        /// Cards stack with a 6 px gap, so with the default, row 2 starts 2 × (150 + 6) = 312 px
        /// below the top of the list.
        /// </summary>
        [SerializeField] private float _rowHeight = 150f;

        /// <summary>
        /// Rows are only ever added; rows beyond the current order count stay hidden with Order
        /// cleared.
        /// </summary>
        private readonly List<Row> _rows = new List<Row>();
        /// <summary>
        /// Taken again on every Refresh and copied into each row that needs a pick.
        /// </summary>
        private readonly List<MonsterData> _pickable = new List<MonsterData>();

        /// <summary>Карточка заказа; переиспользуется между обновлениями.</summary>
        private sealed class Row
        {
            public GameObject Go;
            public SpecialOrderRuntime Order;
            public Text Body;
            public Text Remaining;
            public Button Deliver;
            public readonly List<Button> Picks = new List<Button>();
            /// <summary>
            /// Matched to Picks by index: button k picks PickMonsters[k], and only the first
            /// PickMonsters.Count buttons are active.
            /// </summary>
            public readonly List<MonsterData> PickMonsters = new List<MonsterData>();
        }

        /// <summary>
        /// Checks activeSelf, so an inactive parent does not make this false.
        /// </summary>
        public bool IsShown => _root != null && _root.gameObject.activeSelf;

        private void Awake()
        {
            if (_service == null)
                _service = FindFirstObjectByType<SpecialOrdersService>();
            // Runs before the fallback below, so a built window supplies its own List rect; an
            // assigned root with no container falls back to the root itself.
            if (_buildIfMissing)
                BuildMissing();
            if (_listContainer == null)
                _listContainer = _root;

            if (_openButton != null)
            {
                // Removing first keeps a repeated call from registering Toggle twice.
                _openButton.onClick.RemoveListener(Toggle);
                _openButton.onClick.AddListener(Toggle);
            }

            if (_closeButton != null)
            {
                _closeButton.onClick.RemoveListener(HideImmediate);
                _closeButton.onClick.AddListener(HideImmediate);
            }

            if (_service != null)
                _service.Changed += Refresh;
            HideImmediate();
        }

        private void OnDestroy()
        {
            if (_service != null)
                _service.Changed -= Refresh;
            if (_openButton != null)
                _openButton.onClick.RemoveListener(Toggle);
        }

        private void Toggle()
        {
            if (IsShown)
            {
                HideImmediate();
                return;
            }

            UiExclusiveHub.NotifyOpeningStatic(UiExclusiveKind.SpecialOrders);
            if (_root != null)
                _root.gameObject.SetActive(true);
            // Must follow activation, because Refresh returns early while IsShown is false.
            Refresh();
        }

        public void HideImmediate()
        {
            if (_root != null)
                _root.gameObject.SetActive(false);
        }

        /// <summary>
        /// Only the deadline text changes between service events, so it alone is updated per frame.
        /// </summary>
        private void LateUpdate()
        {
            if (!IsShown)
                return;

            for (int i = 0; i < _rows.Count; i++)
            {
                Row row = _rows[i];
                // Comparing before assigning avoids writing identical text every frame.
                if (row.Order == null || !row.Go.activeSelf)
                    continue;
                string remaining = SpecialOrderRuntime.FormatRemaining(row.Order.RemainingDays);
                if (row.Remaining.text != remaining)
                    row.Remaining.text = remaining;
            }
        }

        private void Refresh()
        {
            if (_listContainer == null || !IsShown)
                return;

            int count = _service != null ? _service.ActiveOrders.Count : 0;
            _pickable.Clear();
            if (_service != null)
                _pickable.AddRange(_service.PickableMonsters);

            for (int i = 0; i < count; i++)
            {
                // Rows are created only when i equals _rows.Count, so CreateRow(i) always appends
                // at index i.
                Row row = i < _rows.Count ? _rows[i] : CreateRow(i);
                Bind(row, _service.ActiveOrders[i]);
            }

            for (int i = count; i < _rows.Count; i++)
            {
                _rows[i].Order = null;
                _rows[i].Go.SetActive(false);
            }
        }

        private void Bind(Row row, SpecialOrderRuntime order)
        {
            row.Order = order;
            row.Go.SetActive(true);

            var sb = new StringBuilder(256);
            sb.Append(order.Customer.DisplayName).Append(" — ").AppendLine(order.TypeLabel);
            if (!string.IsNullOrWhiteSpace(order.FlavorText))
                sb.AppendLine(order.FlavorText);
            sb.AppendLine(order.RequirementsHeader);
            foreach (SpecialOrderPosition pos in order.Positions)
                sb.Append("• ").Append(pos.DisplayLabel).Append("  ").AppendLine(pos.ProgressText);
            sb.Append($"Награда: {order.RewardMoney:F0}");
            if (order.RewardPrestige > 0)
                sb.Append($" · ОП +{order.RewardPrestige}");
            row.Body.text = sb.ToString();
            row.Remaining.text = SpecialOrderRuntime.FormatRemaining(order.RemainingDays);

            // Only a visual gate; TryDeliver recomputes and checks again.
            row.Deliver.interactable = order.IsFullyComplete;

            // The pick row lists the unlocked species; a picked order hides it.
            row.PickMonsters.Clear();
            // Orders that need no pick leave this list empty, so the loop below hides every pick
            // button.
            if (order.NeedsMonsterPick)
                row.PickMonsters.AddRange(_pickable);
            int picks = row.PickMonsters.Count;
            for (int k = 0; k < picks; k++)
            {
                Button pick = k < row.Picks.Count ? row.Picks[k] : CreatePick(row, k);
                pick.gameObject.SetActive(true);
                UiPanelBuilder.SetCaption(pick, row.PickMonsters[k].DisplayName);
            }

            for (int k = picks; k < row.Picks.Count; k++)
                row.Picks[k].gameObject.SetActive(false);
        }

        private Row CreateRow(int index)
        {
            // Even rows get CardBg and odd rows CardBgAlt; rows are never reordered, so each keeps
            // its colour.
            var bg = UiPanelBuilder.Image("Order", _listContainer, index % 2 == 0 ? UiChrome.CardBg : UiChrome.CardBgAlt, false);
            var rt = (RectTransform)bg.transform;
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 1f);
            rt.anchoredPosition = new Vector2(0f, -index * (_rowHeight + 6f));
            rt.sizeDelta = new Vector2(0f, _rowHeight);

            var body = UiPanelBuilder.Label("Body", rt, 12, FontStyle.Normal, TextAnchor.UpperLeft, UiChrome.Ink);
            // The body leaves 150 px on the right for the deadline text and 36 px at the bottom
            // for the deliver and pick buttons.
            UiPanelBuilder.Stretch((RectTransform)body.transform, 10f, 6f, 150f, 36f);

            var remaining = UiPanelBuilder.Label("Remaining", rt, 12, FontStyle.Bold, TextAnchor.MiddleRight, UiChrome.Danger);
            UiPanelBuilder.Place((RectTransform)remaining.transform, Vector2.one, new Vector2(-10f, -8f), new Vector2(136f, 20f));

            var deliver = UiPanelBuilder.Button("DeliverButton", rt, "СДАТЬ", UiChrome.Success, UiChrome.OnAccent, 13);
            UiPanelBuilder.Place((RectTransform)deliver.transform, new Vector2(1f, 0f), new Vector2(-10f, 8f), new Vector2(130f, 32f));

            var row = new Row { Go = bg.gameObject, Body = body, Remaining = remaining, Deliver = deliver };
            // Listeners read the row's current order, so rebinding a row never touches them.
            deliver.onClick.AddListener(() => _service?.TryDeliver(row.Order));
            _rows.Add(row);
            return row;
        }

        private Button CreatePick(Row row, int index)
        {
            var pick = UiPanelBuilder.Button("PickMonsterButton", row.Go.transform, string.Empty, UiChrome.Accent, UiChrome.Ink, 12);
            // Buttons run along the bottom left, 106 px apart: button 2 starts at 10 + 2 × 106 =
            // 222 px.
            UiPanelBuilder.Place((RectTransform)pick.transform, Vector2.zero, new Vector2(10f + index * 106f, 6f), new Vector2(100f, 26f));
            // Reads row.PickMonsters[index] at click time, so the species follows whatever the row
            // was last bound to.
            pick.onClick.AddListener(() => _service?.TryPickExperimental(row.Order, row.PickMonsters[index]));
            row.Picks.Add(pick);
            return pick;
        }

        private void BuildMissing()
        {
            if (_root == null)
            {
                _root = UiPanelBuilder.Window("SpecialOrdersWindow", transform, new Vector2(820f, 700f),
                    "ОСОБЫЕ ЗАКАЗЫ", out _closeButton);
                _listContainer = UiPanelBuilder.Rect("List", _root);
                // The 56 px top inset clears the 44 px header and the 3 px accent line under it.
                UiPanelBuilder.Stretch(_listContainer, 12f, 56f, 12f, 12f);
            }

            if (_openButton == null)
            {
                _openButton = UiPanelBuilder.Button("SpecialOrdersOpenButton", transform, "ОСОБЫЕ ЗАКАЗЫ",
                    UiChrome.AccentDark, UiChrome.OnAccent, 15);
                UiPanelBuilder.Place((RectTransform)_openButton.transform, new Vector2(0.5f, 0f),
                    new Vector2(-104f, 18f), new Vector2(160f, 36f));
            }
        }
    }
}
