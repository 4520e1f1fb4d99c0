/*
 * Builds and wires the reports UI at runtime. It creates a full-screen root under the first
 * Canvas, plus an archive panel, a weekly report modal and a bottom-anchored open button; each is
 * reused when already present and created only when missing. EnsureSetup resolves a
 * PeriodStatsTracker first, then hands it to the panel and to the modal, which also receives the
 * panel, so the panel must exist before the modal is bound. The open button toggles the archive
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RAID.Ralvelia
{
    [DisallowMultipleComponent]
    public sealed class ReportsHud : MonoBehaviour
    {
        [SerializeField] private PeriodStatsTracker _tracker;
        [SerializeField] private ReportsArchivePanel _archivePanel;
        [SerializeField] private WeeklyReportModal _weeklyModal;
        [SerializeField] private Button _openButton;
        /// <summary>
        /// When true, as by default, Awake runs the full EnsureSetup; when false, Awake only wires
        /// a button assigned in the Inspector.
        /// </summary>
        [SerializeField] private bool _buildIfMissing = true;

        /// <summary>
        /// Re-runs setup on an existing HUD and returns it, or builds a new one stretched over the
        /// first Canvas; returns null when the scene has no Canvas, so callers must check the
        /// result.
        /// </summary>
        public static ReportsHud EnsureOnScene()
        {
            ReportsHud hud = FindFirstObjectByType<ReportsHud>();
            if (hud != null)
            {
                hud.EnsureSetup();
                return hud;
            }

            Canvas canvas = FindFirstObjectByType<Canvas>();
            if (canvas == null)
                return null;

            var root = new GameObject(
                "ReportsHud",
                typeof(RectTransform),
                typeof(ReportsHud))
            {
                layer = 5,
            };
            root.transform.SetParent(canvas.transform, false);
            var rootRt = root.GetComponent<RectTransform>();
            rootRt.anchorMin = Vector2.zero;
            rootRt.anchorMax = Vector2.one;
            rootRt.offsetMin = Vector2.zero;
            rootRt.offsetMax = Vector2.zero;

            ReportsHud r = root.GetComponent<ReportsHud>();
            // If setup already ran, this pass finds the panel, modal and button and reuses them
            // rather than creating them twice.
            r.EnsureSetup();
            return r;
        }

        private void Awake()
        {
            if (_buildIfMissing)
                EnsureSetup();

            // The remove-then-add in WireButton keeps a single listener even though EnsureSetup
            // has already wired the button.
            WireButton();
        }

        private void OnDestroy()
        {
            if (_openButton != null)
                _openButton.onClick.RemoveListener(OnOpenClicked);
        }

        private void WireButton()
        {
            if (_openButton == null)
                return;

            // Removing first makes repeated wiring leave one handler; otherwise each EnsureSetup
            // call would stack another OnOpenClicked and one click would toggle the panel several
            // times.
            _openButton.onClick.RemoveListener(OnOpenClicked);
            _openButton.onClick.AddListener(OnOpenClicked);
        }

        private void OnOpenClicked()
        {
            _archivePanel?.Toggle();
        }

        public void EnsureSetup()
        {
            EnsureTracker();

            // Includes inactive children, so a hidden panel under the HUD is reused instead of
            // duplicated.
            if (_archivePanel == null)
                _archivePanel = GetComponentInChildren<ReportsArchivePanel>(true);
            if (_archivePanel == null)
            {
                var panelGo = new GameObject(
                    "ReportsArchivePanel",
                    typeof(RectTransform),
                    typeof(ReportsArchivePanel))
                {
                    layer = 5,
                };
                panelGo.transform.SetParent(transform, false);
                var panelRt = panelGo.GetComponent<RectTransform>();
                panelRt.anchorMin = Vector2.zero;
                panelRt.anchorMax = Vector2.one;
                panelRt.offsetMin = Vector2.zero;
                panelRt.offsetMax = Vector2.zero;
                _archivePanel = panelGo.GetComponent<ReportsArchivePanel>();
            }

            _archivePanel.EnsureLayout();
            _archivePanel.BindTracker(_tracker);

            if (_weeklyModal == null)
                _weeklyModal = GetComponentInChildren<WeeklyReportModal>(true);
            if (_weeklyModal == null)
            {
                var modalGo = new GameObject(
                    "WeeklyReportModal",
                    typeof(RectTransform),
                    typeof(WeeklyReportModal))
                {
                    layer = 5,
                };
                modalGo.transform.SetParent(transform, false);
                var modalRt = modalGo.GetComponent<RectTransform>();
                modalRt.anchorMin = Vector2.zero;
                modalRt.anchorMax = Vector2.one;
                modalRt.offsetMin = Vector2.zero;
                modalRt.offsetMax = Vector2.zero;
                _weeklyModal = modalGo.GetComponent<WeeklyReportModal>();
            }

            _weeklyModal.EnsureLayout();
            // The modal forwards weekly reports to this panel, so it is bound only after the panel
            // block has guaranteed a panel exists.
            _weeklyModal.Bind(_tracker, _archivePanel);

            if (_openButton == null)
                _openButton = BuildOpenButton();

            WireButton();
        }

        private void EnsureTracker()
        {
            // ReferenceEquals catches only a never-assigned reference, so a destroyed tracker
            // skips Resolve; Unity's null check below then catches it and falls through to the
            // WorldClock lookup.
            if (ReferenceEquals(_tracker, null))
                _tracker = PeriodStatsTracker.Resolve();

            if (_tracker != null)
                return;

            // Fallback order: a tracker already on the WorldClock object, then a new one added
            // there, and only without a WorldClock a new one on this HUD.
            WorldClock clock = WorldClock.Resolve();
            if (clock != null)
            {
                _tracker = clock.GetComponent<PeriodStatsTracker>();
                if (_tracker == null)
                    _tracker = clock.gameObject.AddComponent<PeriodStatsTracker>();
            }
            else
            {
                _tracker = gameObject.AddComponent<PeriodStatsTracker>();
            }
        }

        private Button BuildOpenButton()
        {
            var go = new GameObject(
                "ReportsOpenButton",
                typeof(RectTransform),
                typeof(Image),
                typeof(Button))
            {
                layer = 5,
            };
            go.transform.SetParent(transform, false);

            var rt = go.GetComponent<RectTransform>();
            // With anchor and pivot at bottom-centre, anchoredPosition counts from the parent's
            // bottom edge: 272 right of centre and 18 up, for a 120 by 36 button.
            rt.anchorMin = new Vector2(0.5f, 0f);
            rt.anchorMax = new Vector2(0.5f, 0f);
            rt.pivot = new Vector2(0.5f, 0f);
            rt.anchoredPosition = new Vector2(272f, 18f);
            rt.sizeDelta = new Vector2(120f, 36f);

            var img = go.GetComponent<Image>();
            img.color = UiChrome.AccentDark;
            var btn = go.GetComponent<Button>();
            btn.targetGraphic = img;

            var labelGo = new GameObject("Label", typeof(RectTransform), typeof(Text));
            labelGo.transform.SetParent(go.transform, false);
            var lt = labelGo.GetComponent<RectTransform>();
            lt.anchorMin = Vector2.zero;
            lt.anchorMax = Vector2.one;
            lt.offsetMin = Vector2.zero;
            lt.offsetMax = Vector2.zero;
            var txt = labelGo.GetComponent<Text>();
            UiFont.Apply(txt, 15, FontStyle.Bold, TextAnchor.MiddleCenter, UiChrome.OnAccent);
            txt.text = "ОТЧЁТЫ";
            // The label ignores raycasts so clicks on the text reach the button's Image.
            txt.raycastTarget = false;

            return btn;
        }
    }
}
