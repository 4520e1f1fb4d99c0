/*
 * Relays weekly reports to the archive panel instead of drawing anything itself. It listens to the
 * tracker's WeeklyReportReady event and calls ShowWeekly on the panel, and IsShown, Hide and
 * layout all defer to that panel. Bind subscribes only while the component is active, OnEnable
 * covers the other case, and OnDisable and OnDestroy drop the subscription.
 */
using UnityEngine;

namespace RAID.Ralvelia
{
    [DisallowMultipleComponent]
    public sealed class WeeklyReportModal : MonoBehaviour
    {
        [SerializeField] private PeriodStatsTracker _tracker;
        [SerializeField] private ReportsArchivePanel _archivePanel;

        public bool IsShown => _archivePanel != null && _archivePanel.IsShown;

        public void Bind(PeriodStatsTracker tracker, ReportsArchivePanel archivePanel)
        {
            // Detaches from the previous tracker before replacing it; otherwise the old tracker
            // would keep calling this modal.
            Unbind();
            _tracker = tracker;
            _archivePanel = archivePanel;
            if (_tracker != null && isActiveAndEnabled)
                _tracker.WeeklyReportReady += OnWeeklyReportReady;
        }

        private void Awake()
        {
            if (ReferenceEquals(_tracker, null))
                _tracker = PeriodStatsTracker.Resolve();
            // Falls back from the enclosing ReportsHud's children, inactive ones included, to the
            // first panel in the scene.
            if (ReferenceEquals(_archivePanel, null))
                _archivePanel = GetComponentInParent<ReportsHud>()?.GetComponentInChildren<ReportsArchivePanel>(true);
            if (ReferenceEquals(_archivePanel, null))
                _archivePanel = FindFirstObjectByType<ReportsArchivePanel>();
        }

        private void OnEnable()
        {
            if (_tracker != null)
            {
                // Removing first keeps one handler when Bind has already subscribed.
                _tracker.WeeklyReportReady -= OnWeeklyReportReady;
                _tracker.WeeklyReportReady += OnWeeklyReportReady;
            }
        }

        private void OnDisable() => Unbind();

        private void OnDestroy() => Unbind();

        private void Unbind()
        {
            if (_tracker != null)
                _tracker.WeeklyReportReady -= OnWeeklyReportReady;
        }

        private void OnWeeklyReportReady(GamePeriodReport report)
        {
            Show(report);
        }

        public void Show(GamePeriodReport report)
        {
            if (_archivePanel == null)
                _archivePanel = FindFirstObjectByType<ReportsArchivePanel>();
            _archivePanel?.ShowWeekly(report);
        }

        public void Hide()
        {
            _archivePanel?.Hide();
        }

        public void HideImmediate()
        {
            _archivePanel?.HideImmediate();
        }

        public void EnsureLayout()
        {
            if (ReferenceEquals(_archivePanel, null))
                _archivePanel = FindFirstObjectByType<ReportsArchivePanel>();
            _archivePanel?.EnsureLayout();
        }
    }
}
