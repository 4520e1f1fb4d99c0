/*
 * Shows the archive kept by a PeriodStatsTracker: the daily reports of the week in _week, up to
 * _weeklyShown of the newest weekly reports, and the text of the report in _selected. Awake builds
 * the contents, binds the assigned or resolved tracker and hides the window. Opening, stepping
 * weeks, clicking a report button and the tracker's ArchiveChanged event each set _week or
 * _selected and then call Refresh. Refresh rebuilds both lists and the text, but only while the
 * window is shown. Report buttons are created once and reused, and each click reads its slot in
 * the current list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Архив отчётов: слева дни выбранной недели (с листанием недель) и последние недельные
    /// отчёты, справа текст выбранного отчёта.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class ReportsArchivePanel : MonoBehaviour
    {
        [SerializeField] private PeriodStatsTracker _tracker;
        [Tooltip("Окно архива; если пусто — строится в коде. Содержимое всегда строится внутри.")]
        [SerializeField] private RectTransform _root;
        /// <summary>
        /// With 4 and ten weekly reports, Refresh lists indices 9, 8, 7 and 6.
        /// </summary>
        [SerializeField] private int _weeklyShown = 4;

        private Text _weekLabel;
        private Button _prevWeekButton;
        private Button _nextWeekButton;
        private RectTransform _dayList;
        private RectTransform _weekList;
        private Text _titleText;
        private Text _bodyText;

        private readonly List<GamePeriodReport> _days = new List<GamePeriodReport>();
        private readonly List<GamePeriodReport> _weeks = new List<GamePeriodReport>();
        private readonly List<Button> _dayButtons = new List<Button>();
        private readonly List<Button> _weekButtons = new List<Button>();
        /// <summary>
        /// Week whose daily reports are listed; stays 1 until Open or StepWeek sets it.
        /// </summary>
        private int _week = 1;
        /// <summary>
        /// Null lets Refresh pick the last day collected for _week, if there is one.
        /// </summary>
        private GamePeriodReport _selected;

        public bool IsShown => _root != null && _root.gameObject.activeSelf;

        private void Awake()
        {
            // Contents come first because BindTracker refreshes, and a root that is already active
            // would otherwise reach Refresh without its controls.
            EnsureLayout();
            // ReferenceEquals resolves a tracker only when the field is truly unassigned; a
            // destroyed tracker is passed on, and Unity's != null in BindTracker treats it as
            // absent.
            BindTracker(ReferenceEquals(_tracker, null) ? PeriodStatsTracker.Resolve() : _tracker);
            HideImmediate();
        }

        private void OnDestroy()
        {
            // Otherwise the tracker's event would still hold this destroyed panel's Refresh.
            if (_tracker != null)
                _tracker.ArchiveChanged -= Refresh;
        }

        /// <summary>
        /// Rebinding drops the handler on the previous tracker, so only one archive feeds the panel.
        /// </summary>
        public void BindTracker(PeriodStatsTracker tracker)
        {
            if (_tracker != null)
                _tracker.ArchiveChanged -= Refresh;
            _tracker = tracker;
            if (_tracker != null)
                _tracker.ArchiveChanged += Refresh;
            // Does nothing while hidden; Open refreshes again on showing.
            Refresh();
        }

        public void Toggle()
        {
            if (IsShown)
                Hide();
            else
                Open(null);
        }

        /// <summary>Открыть архив на этом недельном отчёте (и днях его недели).</summary>
        public void ShowWeekly(GamePeriodReport report) => Open(report);

        public void Hide() => HideImmediate();

        public void HideImmediate()
        {
            if (_root != null)
                _root.gameObject.SetActive(false);
        }

        private void Open(GamePeriodReport report)
        {
            // Setup is repeated here, so the panel still finds a tracker that Awake could not
            // resolve.
            EnsureLayout();
            if (_tracker == null)
                BindTracker(PeriodStatsTracker.Resolve());

            UiExclusiveHub.NotifyOpeningStatic(UiExclusiveKind.Reports);
            // EnsureLayout has just made sure _root exists.
            _root.gameObject.SetActive(true);
            // Without a report the latest week with days opens on its last day (see Refresh).
            _week = report != null ? report.WeekNumber : (_tracker != null ? _tracker.ResolveLatestDailyWeek() : 1);
            // A null report leaves the choice to Refresh, which selects the last day of _week.
            _selected = report;
            Refresh();
        }

        private void Select(GamePeriodReport report)
        {
            _selected = report;
            Refresh();
        }

        /// <summary>
        /// Week 0 from the tracker means there is no such week, so the view stays put.
        /// </summary>
        private void StepWeek(bool forward)
        {
            if (_tracker == null)
                return;
            // The tracker returns the neighbouring week that has daily reports, in the chosen
            // direction.
            int week = forward ? _tracker.ResolveNextWeekWithDays(_week) : _tracker.ResolvePreviousWeekWithDays(_week);
            if (week <= 0)
                return;
            _week = week;
            // The old selection belongs to another week, so it is cleared and Refresh selects the
            // new week's last day.
            _selected = null;
            Refresh();
        }

        private void Refresh()
        {
            // _bodyText is null until EnsureLayout has built the contents that the rest of this
            // method uses.
            if (!IsShown || _bodyText == null)
                return;

            // Both lists are cleared so each Refresh starts from empty before they are refilled.
            _days.Clear();
            _weeks.Clear();
            if (_tracker != null)
            {
                _tracker.CollectDailyReportsForWeek(_week, _days);
                // Newest first.
                for (int i = _tracker.WeeklyReports.Count - 1; i >= 0 && _weeks.Count < _weeklyShown; i--)
                    _weeks.Add(_tracker.WeeklyReports[i]);
            }

            // Example: with days 8 to 10 collected for week 2, day 10 is selected.
            if (_selected == null && _days.Count > 0)
                _selected = _days[_days.Count - 1];

            _weekLabel.text = $"Неделя {_week}";
            // These use the same tracker checks as StepWeek, so an enabled arrow always moves the
            // view.
            _prevWeekButton.interactable = _tracker != null && _tracker.ResolvePreviousWeekWithDays(_week) > 0;
            _nextWeekButton.interactable = _tracker != null && _tracker.ResolveNextWeekWithDays(_week) > 0;
            FillButtons(_dayButtons, _days, _dayList, "DayReportButton");
            FillButtons(_weekButtons, _weeks, _weekList, "WeekReportButton");

            // Null only when nothing was chosen and the week has no days.
            _titleText.text = _selected != null ? _selected.Title : "Отчётов пока нет";
            _bodyText.text = _selected != null
                ? ReportTextFormatter.FormatBody(_selected)
                : "Дневной отчёт появляется в конце каждого игрового дня.";
        }

        /// <summary>
        /// Buttons are made on demand and kept; each one's listener reads its slot of the list
        /// when clicked, so refreshing never rewires them.
        /// </summary>
        private void FillButtons(List<Button> buttons, List<GamePeriodReport> reports, RectTransform list, string name)
        {
            for (int i = 0; i < reports.Count; i++)
            {
                if (i == buttons.Count)
                {
                    // Copied because every closure would otherwise share the loop variable and
                    // read its final value.
                    int index = i;
                    Button created = UiPanelBuilder.Button(name, list, string.Empty, UiChrome.AccentDark, UiChrome.OnAccent, 13);
                    // Buttons are placed 32 units apart from the list's top, so index 2 sits at y
                    // = -64.
                    UiPanelBuilder.Place((RectTransform)created.transform, new Vector2(0f, 1f), new Vector2(0f, -index * 32f), new Vector2(260f, 28f));
                    // The captured list is the panel's kept _days or _weeks, so a click selects
                    // whatever report fills that slot now.
                    created.onClick.AddListener(() => Select(reports[index]));
                    buttons.Add(created);
                }

                Button button = buttons[i];
                button.gameObject.SetActive(true);
                UiPanelBuilder.SetCaption(button, reports[i].ShortLabel);
                // The selected report's button is marked by comparing references.
                button.GetComponent<Image>().color = reports[i] == _selected ? UiChrome.Accent : UiChrome.AccentDark;
            }

            // Buttons beyond the list are hidden and kept for reuse.
            for (int i = reports.Count; i < buttons.Count; i++)
                buttons[i].gameObject.SetActive(false);
        }

        /// <summary>
        /// Builds the window when the scene gives none, then the contents inside the root: week
        /// navigation, day list and weekly list on the left, the report text on the right. Safe to
        /// call repeatedly.
        /// </summary>
        public void EnsureLayout()
        {
            if (_root == null)
            {
                // Only a window built here gets its close button wired; a root from the scene
                // keeps whatever wiring it has.
                _root = UiPanelBuilder.Window("ReportsWindow", transform, new Vector2(760f, 520f), "ОТЧЁТЫ", out Button close);
                close.onClick.AddListener(HideImmediate);
            }

            // _bodyText is created last, so finding it means every control exists and a second
            // build would duplicate them.
            if (_bodyText != null)
                return;

            // Anchors everything to the top-left, so negative y offsets move elements down the
            // window.
            var top = new Vector2(0f, 1f);
            _prevWeekButton = UiPanelBuilder.Button("PrevWeekButton", _root, "<", UiChrome.AccentDark, UiChrome.OnAccent, 14);
            UiPanelBuilder.Place((RectTransform)_prevWeekButton.transform, top, new Vector2(12f, -56f), new Vector2(36f, 28f));
            _prevWeekButton.onClick.AddListener(() => StepWeek(false));

            _nextWeekButton = UiPanelBuilder.Button("NextWeekButton", _root, ">", UiChrome.AccentDark, UiChrome.OnAccent, 14);
            UiPanelBuilder.Place((RectTransform)_nextWeekButton.transform, top, new Vector2(236f, -56f), new Vector2(36f, 28f));
            _nextWeekButton.onClick.AddListener(() => StepWeek(true));

            _weekLabel = UiPanelBuilder.Label("WeekLabel", _root, 15, FontStyle.Bold, TextAnchor.MiddleCenter, UiChrome.OnAccent);
            UiPanelBuilder.Place((RectTransform)_weekLabel.transform, top, new Vector2(52f, -56f), new Vector2(180f, 28f));

            Caption("DaysCaption", "ДНИ НЕДЕЛИ", -92f);
            _dayList = UiPanelBuilder.Rect("DayList", _root);
            UiPanelBuilder.Place(_dayList, top, new Vector2(12f, -116f), new Vector2(260f, 224f));

            Caption("WeeksCaption", "НЕДЕЛЬНЫЕ ОТЧЁТЫ", -348f);
            _weekList = UiPanelBuilder.Rect("WeekList", _root);
            UiPanelBuilder.Place(_weekList, top, new Vector2(12f, -372f), new Vector2(260f, 136f));

            var sheet = (RectTransform)UiPanelBuilder.Image("Sheet", _root, UiChrome.CardBg, false).transform;
            UiPanelBuilder.Stretch(sheet, 284f, 56f, 12f, 12f);
            _titleText = UiPanelBuilder.Label("ReportTitle", sheet, 16, FontStyle.Bold, TextAnchor.MiddleLeft, UiChrome.Ink);
            var titleRt = (RectTransform)_titleText.transform;
            titleRt.anchorMin = new Vector2(0f, 1f);
            titleRt.pivot = new Vector2(0.5f, 1f);
            titleRt.anchoredPosition = new Vector2(0f, -10f);
            titleRt.sizeDelta = new Vector2(-28f, 26f);
            _bodyText = UiPanelBuilder.Label("ReportBody", sheet, 14, FontStyle.Normal, TextAnchor.UpperLeft, UiChrome.Ink);
            UiPanelBuilder.Stretch((RectTransform)_bodyText.transform, 14f, 44f, 14f, 12f);
        }

        private void Caption(string name, string text, float y)
        {
            var caption = UiPanelBuilder.Label(name, _root, 11, FontStyle.Bold, TextAnchor.MiddleLeft, UiChrome.Badge);
            UiPanelBuilder.Place((RectTransform)caption.transform, new Vector2(0f, 1f), new Vector2(12f, y), new Vector2(260f, 20f));
            caption.text = text;
        }
    }
}
