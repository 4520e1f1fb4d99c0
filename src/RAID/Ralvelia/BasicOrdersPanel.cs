/*
 * Shows the active orders of a bound BasicOrdersService as a stack of reusable rows, each with a
 * text body and a deliver button. Awake builds the window when asked, wires the close button and
 * starts hidden. BindService subscribes Refresh to the service's Changed event, and Toggle opens
 * the window and refreshes it. Refresh fills rows by index, asks CreateRow only for rows that are
 * still missing, and hides the rest; a deliver click passes the row's current order to the
 * service's TryDeliver.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Окно базовых заказов: строка на заказ (клиент, требование, прогресс, статус, награда)
    /// и кнопка отгрузки, активная, когда заказ собран. Открывается кнопкой BasicOrdersHud.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class BasicOrdersPanel : MonoBehaviour
    {
        /// <summary>
        /// IsShown reads this object's active flag, so a null root means the panel never counts as
        /// shown and Refresh never fills it.
        /// </summary>
        [SerializeField] private RectTransform _root;
        [SerializeField] private RectTransform _listContainer;
        [SerializeField] private Button _closeButton;
        /// <summary>
        /// When false and no root is assigned, _root stays null: Toggle then shows nothing and
        /// Refresh returns at once.
        /// </summary>
        [SerializeField] private bool _buildIfMissing = true;
        /// <summary>
        /// Rows stack down from the top with a 6-unit gap; at 76, row 2 sits at y = -2 × (76 + 6) =
        /// -164.
        /// </summary>
        [SerializeField] private float _rowHeight = 76f;

        private BasicOrdersService _service;
        /// <summary>
        /// Rows are never destroyed: after a Refresh the first ActiveOrders.Count rows match the
        /// orders by index, and the rest are hidden for later reuse.
        /// </summary>
        private readonly List<Row> _rows = new List<Row>();

        /// <summary>Строка списка; переиспользуется между обновлениями.</summary>
        private sealed class Row
        {
            public GameObject Go;
            public BasicOrderRuntime Order;
            public Text Body;
            public Button Deliver;
        }

        public bool IsShown => _root != null && _root.gameObject.activeSelf;

        private void Awake()
        {
            if (_buildIfMissing)
                EnsureLayout();
            if (_closeButton != null)
            {
                // Removing before adding leaves the button with one HideImmediate listener even
                // when the scene already wired it.
                _closeButton.onClick.RemoveListener(HideImmediate);
                _closeButton.onClick.AddListener(HideImmediate);
            }

            // The panel starts closed, so a Refresh from an early BindService does nothing until
            // Toggle opens it.
            HideImmediate();
        }

        private void OnDestroy()
        {
            // Otherwise the service's event would still hold this destroyed panel's Refresh.
            if (_service != null)
                _service.Changed -= Refresh;
        }

        /// <summary>
        /// Rebinding drops the handler on the previous service, so only one service feeds the list.
        /// </summary>
        public void BindService(BasicOrdersService service)
        {
            if (_service != null)
                _service.Changed -= Refresh;
            _service = service;
            if (_service != null)
                _service.Changed += Refresh;
            // Refreshes now, which shows the new service's orders when the panel is already open.
            Refresh();
        }

        public void Toggle()
        {
            if (IsShown)
            {
                HideImmediate();
                return;
            }

            // The hub is told only on opening, before the root becomes active.
            UiExclusiveHub.NotifyOpeningStatic(UiExclusiveKind.BasicOrders);
            if (_root != null)
                _root.gameObject.SetActive(true);
            Refresh();
        }

        public void HideImmediate()
        {
            if (_root != null)
                _root.gameObject.SetActive(false);
        }

        private void EnsureLayout()
        {
            if (_root != null)
            {
                // A root from the scene without its own list container holds the rows directly.
                if (_listContainer == null)
                    _listContainer = _root;
                return;
            }

            // The built window's close button goes into _closeButton, which Awake wires only after
            // this call returns.
            _root = UiPanelBuilder.Window("BasicOrdersWindow", transform, new Vector2(640f, 480f),
                "БАЗОВЫЕ ЗАКАЗЫ", out _closeButton);
            _listContainer = UiPanelBuilder.Rect("List", _root);
            UiPanelBuilder.Stretch(_listContainer, 12f, 56f, 12f, 12f);
        }

        /// <summary>
        /// A hidden panel or one without a list keeps its rows as they are; Toggle refreshes on
        /// opening.
        /// </summary>
        private void Refresh()
        {
            if (_listContainer == null || !IsShown)
                return;

            // Without a service the count is zero, so the second loop hides every row.
            int count = _service != null ? _service.ActiveOrders.Count : 0;
            for (int i = 0; i < count; i++)
            {
                BasicOrderRuntime order = _service.ActiveOrders[i];
                // CreateRow appends, and i only grows by one, so a missing row is always created
                // at index i == _rows.Count.
                Row row = i < _rows.Count ? _rows[i] : CreateRow(i);
                row.Order = order;
                row.Go.SetActive(true);
                row.Body.text =
                    $"{order.ClientLabel}\n{order.RequirementsHeader}\n{order.ProgressText} — {order.StatusText} · награда {order.RewardMoney:F0}";
                // Delivery is clickable only once the order reports it is complete.
                row.Deliver.interactable = order.IsComplete;
            }

            for (int i = count; i < _rows.Count; i++)
            {
                // A hidden row drops its order, so it holds no stale order for the deliver
                // listener.
                _rows[i].Order = null;
                _rows[i].Go.SetActive(false);
            }
        }

        private Row CreateRow(int index)
        {
            // Even rows use CardBg and odd rows CardBgAlt, so neighbouring orders stand apart.
            var bg = UiPanelBuilder.Image("Order", _listContainer, index % 2 == 0 ? UiChrome.CardBg : UiChrome.CardBgAlt, false);
            var rt = (RectTransform)bg.transform;
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 1f);
            rt.anchoredPosition = new Vector2(0f, -index * (_rowHeight + 6f));
            rt.sizeDelta = new Vector2(0f, _rowHeight);

            var body = UiPanelBuilder.Label("Body", rt, 13, FontStyle.Normal, TextAnchor.MiddleLeft, UiChrome.Ink);
            UiPanelBuilder.Stretch((RectTransform)body.transform, 10f, 4f, 140f, 4f);

            var deliver = UiPanelBuilder.Button("DeliverButton", rt, "ОТГРУЗИТЬ", UiChrome.Success, UiChrome.OnAccent, 13);
            UiPanelBuilder.Place((RectTransform)deliver.transform, new Vector2(1f, 0.5f), new Vector2(-10f, 0f), new Vector2(120f, 32f));

            var row = new Row { Go = bg.gameObject, Body = body, Deliver = deliver };
            // The listener reads the row's current order, so refreshing never rewires it.
            deliver.onClick.AddListener(() => _service?.TryDeliver(row.Order));
            _rows.Add(row);
            return row;
        }
    }
}
