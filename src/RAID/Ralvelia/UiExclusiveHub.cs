using UnityEngine;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Только один крупный UI-слой на экране:
    /// Лаборатория / Кроватка / Заказы / Строительство / Отчёты.
    /// </summary>
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(-50)]
    public sealed class UiExclusiveHub : MonoBehaviour
    {
        /// <summary>
        /// The last hub to run Awake becomes the instance. OnDestroy clears it only if it is still
        /// this hub.
        /// </summary>
        public static UiExclusiveHub Instance { get; private set; }

        [SerializeField] private LabSelectionController _lab;
        [SerializeField] private Landenia.CradleMenuView _cradle;
        [SerializeField] private SpecialOrdersPanel _specialOrders;
        [SerializeField] private BasicOrdersPanel _basicOrders;
        [SerializeField] private BuildCatalogPanel _build;
        [SerializeField] private ReportsArchivePanel _reports;

        private bool _busy;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        /// <summary>
        /// Does nothing when no hub exists.
        /// </summary>
        public static void NotifyOpeningStatic(UiExclusiveKind kind) => Instance?.NotifyOpening(kind);

        public void NotifyOpening(UiExclusiveKind kind)
        {
            // A panel being closed may report its own opening. Nested calls are ignored, and
            // finally clears the flag even if a close throws.
            if (_busy)
                return;
            _busy = true;
            try
            {
                HideAllExcept(kind);
            }
            finally
            {
                _busy = false;
            }
        }

        /// <summary>Скрыть всё, кроме указанного слоя.</summary>
        public void HideAllExcept(UiExclusiveKind keep)
        {
            if (keep != UiExclusiveKind.Lab && _lab != null && _lab.IsOpen)
                _lab.Close();
            // There is no open-state check for the cradle, so HidePanel runs every time Cradle is
            // not the kept layer. The world selection is cleared too, so a click on the same cradle
            // opens its panel again.
            if (keep != UiExclusiveKind.Cradle && _cradle != null)
            {
                _cradle.HidePanel();
                FindFirstObjectByType<Landenia.SelectionController>()?.ClearSelection();
            }
            if (keep != UiExclusiveKind.SpecialOrders && _specialOrders != null && _specialOrders.IsShown)
                _specialOrders.HideImmediate();
            if (keep != UiExclusiveKind.BasicOrders && _basicOrders != null && _basicOrders.IsShown)
                _basicOrders.HideImmediate();
            if (keep != UiExclusiveKind.Build && _build != null && _build.IsShown)
                _build.HideImmediate();
            if (keep != UiExclusiveKind.Reports && _reports != null && _reports.IsShown)
                _reports.HideImmediate();
        }
    }
}
