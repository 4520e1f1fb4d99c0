/*
 * Drives a top bar of UI chips that shows calendar values from a WorldClock and money, prestige
 * and storage from a GameManager. Awake resolves those sources. EnsureReady then either wires Text
 * fields to the Chip_* children of a ResourceBar, adding any missing year, week or prestige chips,
 * or builds the whole bar. Awake also points empty private TMP_Text fields of GameManager at
 * hidden bridge objects and can turn off scene TMP texts with legacy names. LateUpdate then reads
 * the sources every frame and writes a label only when its formatted value has changed, which the
 * _last* fields track.
 */
using System;
using System.Reflection;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Landenia;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Верхняя колонка ресурсов: ГОД / НЕДЕЛЯ / ДЕНЬ + ДЕНЬГИ, СКЛАД, ПОНТЫ.
    /// Иерархия: Chip_* + Caption + Value; календарь подхватывается, если есть.
    /// </summary>
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(-50)]
    public sealed class ResourceStatsHud : MonoBehaviour
    {
        [Header("Refs")]
        [SerializeField] private WorldClock _clock;
        [SerializeField] private GameManager _gameManager;
        /// <summary>
        /// Parent whose direct children are the Chip_* objects. If it is unset, EnsureReady looks
        /// for a direct child named ResourceBar, or builds one.
        /// </summary>
        [SerializeField] private RectTransform _barRoot;

        /// <summary>
        /// Each chip's Text pair is found through the child names Caption and Value. Texts assigned
        /// here are kept, because WireChip only fills references that are still null.
        /// </summary>
        [Header("Texts (assign on scene)")]
        [SerializeField] private Text _yearCaption;
        [SerializeField] private Text _yearValue;
        [SerializeField] private Text _weekCaption;
        [SerializeField] private Text _weekValue;
        [SerializeField] private Text _dayCaption;
        [SerializeField] private Text _dayValue;
        [SerializeField] private Text _phaseCaption;
        [SerializeField] private Text _clockValue;
        [SerializeField] private Text _moneyValue;
        [SerializeField] private Text _prestigeValue;
        [SerializeField] private Text _storageValue;

        [Header("Options")]
        [SerializeField] private bool _hideLegacyLandeniaTexts = true;
        [Tooltip("Если на сцене нет ResourceBar — создать один раз в Play/через Context Menu.")]
        [SerializeField] private bool _buildIfMissing = true;
        /// <summary>
        /// Bar height is used only for a bar made by BuildHierarchy. Chip height becomes the
        /// LayoutElement min and preferred height of every chip that CreateStatChip makes,
        /// including chips added to an existing bar.
        /// </summary>
        [SerializeField] private float _barHeight = 58f;
        [SerializeField] private float _chipHeight = 46f;

        /// <summary>
        /// Stays false when no bar is found and building is off. LateUpdate then does nothing for
        /// as long as the component lives, because EnsureReady is called only from Awake.
        /// </summary>
        private bool _built;
        /// <summary>
        /// These int.MinValue markers and null strings make the first refresh differ from any
        /// ordinary value, so every label is written at least once.
        /// </summary>
        private int _lastYear = int.MinValue;
        private int _lastWeek = int.MinValue;
        private int _lastDay = int.MinValue;
        private string _lastPhase;
        private string _lastClock;
        private string _lastMoney;
        private string _lastPrestige;
        private string _lastStorage;

        /// <summary>
        /// Colors for chips this component creates. Dark chips (year and week) use ChipBgDark with
        /// the OnDark caption and value colors; all other chips use ChipBg.
        /// </summary>
        private static readonly Color BarBg = new(0.10f, 0.07f, 0.05f, 0.94f);
        private static readonly Color ChipBg = new(0.88f, 0.82f, 0.70f, 1f);
        private static readonly Color ChipBgDark = new(0.22f, 0.16f, 0.12f, 1f);
        private static readonly Color CaptionColor = new(0.45f, 0.32f, 0.18f, 1f);
        private static readonly Color CaptionOnDark = new(0.85f, 0.72f, 0.45f, 1f);
        private static readonly Color ValueColor = new(0.16f, 0.10f, 0.06f, 1f);
        private static readonly Color ValueOnDark = new(0.98f, 0.90f, 0.70f, 1f);
        private static readonly Color Accent = new(0.72f, 0.52f, 0.22f, 1f);

        /// <summary>
        /// The sources are resolved first. EnsureReady then builds or wires the bar, after which
        /// GameManager's TMP fields get their bridges and the legacy texts are hidden.
        /// </summary>
        private void Awake()
        {
            if (_clock == null)
                _clock = WorldClock.Resolve();
            if (_gameManager == null)
                _gameManager = FindFirstObjectByType<GameManager>();

            EnsureReady();
            WireGameManagerTmpFields();
            if (_hideLegacyLandeniaTexts)
                HideLegacyTexts();
        }

        /// <summary>
        /// Reads GameManager's non-public instance fields by name through reflection. A renamed
        /// field, or one not declared exactly as TMP_Text, is skipped without any message.
        /// </summary>
        private void WireGameManagerTmpFields()
        {
            if (_gameManager == null)
                return;

            var type = typeof(GameManager);
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            TryAssignTmpField(type, flags, "_moneyText", "HudBridge_Money");
            TryAssignTmpField(type, flags, "_prestigeText", "HudBridge_Prestige");
            TryAssignTmpField(type, flags, "_storageText", "HudBridge_Storage");
        }

        private void TryAssignTmpField(Type type, BindingFlags flags, string fieldName, string bridgeName)
        {
            var field = type.GetField(fieldName, flags);
            if (field == null || field.FieldType != typeof(TMP_Text))
                return;

            // The cast gives a TMP_Text, so Unity's equality applies and a destroyed text counts
            // as null and is replaced; a live assignment is left alone.
            var current = field.GetValue(_gameManager) as TMP_Text;
            if (current != null)
                return;

            field.SetValue(_gameManager, EnsureBridgeTmp(bridgeName));
        }

        /// <summary>Скрытый TMP-мост для полей GameManager — создаётся под этим объектом.</summary>
        private TMP_Text EnsureBridgeTmp(string objectName)
        {
            // A direct child with this name that has a TMP_Text is reused, so repeated calls don't
            // stack up copies. A child with this name but no TMP_Text gets a new sibling with the
            // same name.
            var existing = transform.Find(objectName);
            if (existing != null)
            {
                var tmp = existing.GetComponent<TMP_Text>();
                if (tmp != null)
                    return tmp;
            }

            var go = new GameObject(objectName, typeof(RectTransform));
            go.transform.SetParent(transform, false);
            go.layer = LayerMask.NameToLayer("UI");
            // The object is created inactive, so any text set on it is never shown; the visible
            // values come from this component's own Text labels.
            go.SetActive(false);
            var label = go.AddComponent<TextMeshProUGUI>();
            label.raycastTarget = false;
            label.text = string.Empty;
            return label;
        }

        /// <summary>
        /// Values are read every frame instead of through events. The clock labels refresh whenever
        /// a clock exists, and the money, prestige and storage labels each refresh only when that
        /// GameManager member is non-null.
        /// </summary>
        private void LateUpdate()
        {
            if (!_built)
                return;

            if (_clock == null)
                _clock = WorldClock.Resolve();
            if (_clock != null)
                RefreshClock(_clock);

            if (_gameManager == null)
                return;

            if (_gameManager.Economy != null)
                RefreshMoney(_gameManager.Economy.Money);
            if (_gameManager.Prestige != null)
                RefreshPrestige(_gameManager.Prestige.Points);
            if (_gameManager.Storage != null)
                RefreshStorage(_gameManager.Storage);
        }

        /// <summary>
        /// Each label is compared with its cached value before it is assigned. The cache is updated
        /// only when the label exists, so a missing label keeps comparing as changed. The phase and
        /// clock strings are formatted on every call.
        /// </summary>
        private void RefreshClock(WorldClock clock)
        {
            if (_yearValue != null && clock.Year != _lastYear)
            {
                _lastYear = clock.Year;
                _yearValue.text = clock.Year.ToString();
            }

            if (_weekValue != null && clock.WeekNumber != _lastWeek)
            {
                _lastWeek = clock.WeekNumber;
                _weekValue.text = clock.WeekNumber.ToString();
            }

            if (_dayValue != null && clock.DayOfWeek != _lastDay)
            {
                _lastDay = clock.DayOfWeek;
                _dayValue.text = clock.DayOfWeek.ToString();
            }

            var phase = clock.FormatPhaseLabel();
            if (_phaseCaption != null && phase != _lastPhase)
            {
                _lastPhase = phase;
                _phaseCaption.text = phase;
            }

            var clockLabel = clock.FormatClock();
            if (_clockValue != null && clockLabel != _lastClock)
            {
                _lastClock = clockLabel;
                _clockValue.text = clockLabel;
            }
        }

        private void RefreshMoney(double money)
        {
            // F0 rounds to a whole number with no group separators, using the player's culture.
            // For example, 1234.6 becomes "1235".
            var s = money.ToString("F0", CultureInfo.CurrentCulture);
            // Unlike the clock labels, the cached string here is stored even when the Text is
            // missing.
            if (s == _lastMoney)
                return;
            _lastMoney = s;
            if (_moneyValue != null)
                _moneyValue.text = s;
        }

        private void RefreshPrestige(int points)
        {
            var s = points.ToString();
            if (s == _lastPrestige)
                return;
            _lastPrestige = s;
            if (_prestigeValue != null)
                _prestigeValue.text = s;
        }

        private void RefreshStorage(Storage storage)
        {
            // Shows the count over the capacity, so 12 items in a capacity of 40 gives "12/40".
            // The string is rebuilt and compared every frame.
            var s = $"{storage.Count}/{storage.Capacity}";
            if (s == _lastStorage)
                return;
            _lastStorage = s;
            if (_storageValue != null)
                _storageValue.text = s;
        }

        private void HideLegacyTexts()
        {
            // This overload returns only active objects, searches the whole scene and matches
            // names by substring. Any name containing one of these words is turned off; the
            // HudBridge_* names don't contain them.
            foreach (var tmp in FindObjectsByType<TMP_Text>(FindObjectsSortMode.None))
            {
                if (tmp == null)
                    continue;
                var n = tmp.gameObject.name;
                if (n.Contains("MoneyText") || n.Contains("StorageText") || n.Contains("PrestigeText"))
                    tmp.gameObject.SetActive(false);
            }
        }

        private void EnsureReady()
        {
            if (_built)
                return;

            if (_barRoot == null)
            {
                // With a plain name, transform.Find checks only direct children. The cast gives
                // null if that child has no RectTransform, and that leads to building a new bar.
                var found = transform.Find("ResourceBar");
                if (found != null)
                    _barRoot = found as RectTransform;
            }

            if (_barRoot != null)
            {
                TryWireFromHierarchy();
                EnsureCalendarChips();
                EnsurePrestigeChip();
                // The bar counts as wired if a year, week or money value was found.
                // EnsureCalendarChips has just created a year chip if none was wired, so this
                // holds whenever a bar root exists.
                _built = _yearValue != null || _weekValue != null || _moneyValue != null;
                if (_built)
                    return;
            }

            // Reached when no bar root was found. With _buildIfMissing off, the component stays
            // unbuilt.
            if (_buildIfMissing)
            {
                BuildHierarchy();
                _built = true;
            }
        }

        private void TryWireFromHierarchy()
        {
            if (_barRoot == null)
                return;

            // The year and week captions are overwritten with fixed text, while the day caption
            // keeps its scene text.
            WireChip("Chip_ГОД", ref _yearCaption, ref _yearValue);
            if (_yearCaption != null)
                _yearCaption.text = "ГОД";

            WireChip("Chip_НЕДЕЛЯ", ref _weekCaption, ref _weekValue);
            if (_weekCaption != null)
                _weekCaption.text = "НЕДЕЛЯ";

            WireChip("Chip_ДЕНЬ", ref _dayCaption, ref _dayValue);

            // The phase/clock chip has no fixed name, because a built chip is named after its
            // first caption (Chip_УТРО). It is found by elimination: the first Chip_* child, in
            // sibling order, that is not one of the known chips.
            if (_phaseCaption == null || _clockValue == null)
            {
                for (var i = 0; i < _barRoot.childCount; i++)
                {
                    var child = _barRoot.GetChild(i);
                    if (child == null || !child.name.StartsWith("Chip_"))
                        continue;
                    switch (child.name)
                    {
                        case "Chip_ГОД":
                        case "Chip_НЕДЕЛЯ":
                        case "Chip_ДЕНЬГИ":
                        case "Chip_ДЕНЬ":
                        case "Chip_ПОНТЫ":
                        case "Chip_СКЛАД":
                        case "Spacer":
                            continue;
                    }

                    WireChip(child.name, ref _phaseCaption, ref _clockValue);
                    break;
                }
            }

            // For money, prestige and storage only the Value text is kept. The caption goes into a
            // local that is thrown away, so those captions keep their scene text.
            Text captionIgnored = null;
            WireChip("Chip_ДЕНЬГИ", ref captionIgnored, ref _moneyValue);
            Text prestigeIgnored = null;
            WireChip("Chip_ПОНТЫ", ref prestigeIgnored, ref _prestigeValue);
            Text storageIgnored = null;
            WireChip("Chip_СКЛАД", ref storageIgnored, ref _storageValue);
        }

        private void EnsureCalendarChips()
        {
            if (_barRoot == null)
                return;

            if (_yearValue == null)
            {
                // A missing year chip is created and moved to the front of the bar.
                CreateStatChip(_barRoot, "ГОД", "1818", 78f, true, out _yearCaption, out _yearValue);
                if (_yearValue != null)
                    _yearValue.transform.parent.SetSiblingIndex(0);
            }

            if (_weekValue == null)
            {
                var yearChip = _barRoot.Find("Chip_ГОД");
                // The index is read before the week chip is created, so the chip lands right after
                // the year chip, or first if there is no year chip.
                var insertIndex = yearChip != null ? yearChip.GetSiblingIndex() + 1 : 0;
                CreateStatChip(_barRoot, "НЕДЕЛЯ", "1", 86f, true, out _weekCaption, out _weekValue);
                if (_weekValue != null)
                    _weekValue.transform.parent.SetSiblingIndex(insertIndex);
            }

            // Widens a bar narrower than 920 so the extra chips fit. A width of zero or less, as
            // with horizontally stretched anchors where sizeDelta is an offset, is left as it is.
            var barWidth = _barRoot.sizeDelta.x;
            if (barWidth > 0f && barWidth < 920f)
                _barRoot.sizeDelta = new Vector2(920f, _barRoot.sizeDelta.y);
        }

        private void EnsurePrestigeChip()
        {
            if (_barRoot == null || _prestigeValue != null)
                return;

            var moneyChip = _barRoot.Find("Chip_ДЕНЬГИ");
            // For example, with five children and no money chip the index is 5. That is the new
            // chip's own index once it is appended, so it stays last.
            var insertIndex = moneyChip != null ? moneyChip.GetSiblingIndex() + 1 : _barRoot.childCount;
            CreateStatChip(_barRoot, "ПОНТЫ", "—", 88f, false, out _, out _prestigeValue);
            if (_prestigeValue != null)
                _prestigeValue.transform.parent.SetSiblingIndex(insertIndex);

            // Same widening rule as in EnsureCalendarChips.
            var barWidth = _barRoot.sizeDelta.x;
            if (barWidth > 0f && barWidth < 920f)
                _barRoot.sizeDelta = new Vector2(920f, _barRoot.sizeDelta.y);
        }

        /// <summary>
        /// Looks only at a direct child named chipName and at that chip's direct Caption and Value
        /// children. Each reference is filled only if it is still null, and a missing chip leaves
        /// both unchanged.
        /// </summary>
        private void WireChip(string chipName, ref Text caption, ref Text value)
        {
            if (_barRoot == null)
                return;
            var chip = _barRoot.Find(chipName);
            if (chip == null)
                return;
            if (caption == null)
                caption = chip.Find("Caption")?.GetComponent<Text>();
            if (value == null)
                value = chip.Find("Value")?.GetComponent<Text>();
        }

        private void BuildHierarchy()
        {
            // The bar is parented to this object's RectTransform, which is added if it is absent.
            var host = GetComponent<RectTransform>();
            if (host == null)
                host = gameObject.AddComponent<RectTransform>();

            _barRoot = CreateChild("ResourceBar", host);
            // Anchored and pivoted at top centre, 12 units below the top edge, 920 wide and
            // _barHeight tall.
            _barRoot.anchorMin = new Vector2(0.5f, 1f);
            _barRoot.anchorMax = new Vector2(0.5f, 1f);
            _barRoot.pivot = new Vector2(0.5f, 1f);
            _barRoot.anchoredPosition = new Vector2(0f, -12f);
            _barRoot.sizeDelta = new Vector2(920f, _barHeight);

            var bg = _barRoot.gameObject.AddComponent<Image>();
            bg.color = BarBg;
            bg.raycastTarget = false;

            var line = CreateChild("AccentLine", _barRoot);
            line.anchorMin = new Vector2(0f, 1f);
            line.anchorMax = new Vector2(1f, 1f);
            line.pivot = new Vector2(0.5f, 1f);
            line.anchoredPosition = Vector2.zero;
            line.sizeDelta = new Vector2(0f, 3f);
            var lineImg = line.gameObject.AddComponent<Image>();
            lineImg.color = Accent;
            lineImg.raycastTarget = false;

            // Lays the chips out left to right; the group sets each chip's height but not its
            // width.
            var hlg = _barRoot.gameObject.AddComponent<HorizontalLayoutGroup>();
            hlg.padding = new RectOffset(12, 12, 8, 6);
            hlg.spacing = 8f;
            hlg.childAlignment = TextAnchor.MiddleCenter;
            hlg.childControlHeight = true;
            hlg.childControlWidth = false;
            hlg.childForceExpandHeight = true;
            hlg.childForceExpandWidth = false;

            // Chip names come from their captions, and these are the names TryWireFromHierarchy
            // looks up; Chip_УТРО for the phase chip is matched only by elimination. The
            // placeholder values stay until LateUpdate first writes real ones.
            CreateStatChip(_barRoot, "ГОД", "1818", 78f, true, out _yearCaption, out _yearValue);
            CreateStatChip(_barRoot, "НЕДЕЛЯ", "1", 86f, true, out _weekCaption, out _weekValue);
            CreateStatChip(_barRoot, "ДЕНЬ", "1", 72f, false, out _dayCaption, out _dayValue);
            CreateStatChip(_barRoot, "УТРО", "06", 90f, false, out _phaseCaption, out _clockValue);
            CreateSpacer(_barRoot, 10f);
            CreateStatChip(_barRoot, "ДЕНЬГИ", "—", 108f, false, out _, out _moneyValue);
            CreateStatChip(_barRoot, "ПОНТЫ", "—", 88f, false, out _, out _prestigeValue);
            CreateStatChip(_barRoot, "СКЛАД", "—/—", 100f, false, out _, out _storageValue);

            // The clock, year and week values get a larger font than the 16 set in CreateStatChip.
            // Chips added to an existing bar keep 16.
            if (_clockValue != null)
                _clockValue.fontSize = 18;
            if (_yearValue != null)
                _yearValue.fontSize = 18;
            if (_weekValue != null)
                _weekValue.fontSize = 18;
        }

        /// <summary>
        /// A fixed-width gap between the calendar chips and the economy chips. Its name doesn't
        /// start with Chip_, so the phase chip search skips it.
        /// </summary>
        private void CreateSpacer(RectTransform parent, float width)
        {
            var go = new GameObject("Spacer", typeof(RectTransform), typeof(LayoutElement));
            go.layer = LayerMask.NameToLayer("UI");
            go.transform.SetParent(parent, false);
            var le = go.GetComponent<LayoutElement>();
            le.minWidth = width;
            le.preferredWidth = width;
            le.flexibleWidth = 0f;
        }

        private void CreateStatChip(RectTransform parent, string caption, string value, float width, bool dark,
            out Text captionText, out Text valueText)
        {
            var bg = dark ? ChipBgDark : ChipBg;
            var capColor = dark ? CaptionOnDark : CaptionColor;
            var valColor = dark ? ValueOnDark : ValueColor;

            // WireChip and TryWireFromHierarchy rely on this naming: the Chip_ prefix plus the
            // caption, with child objects named Caption and Value.
            var chip = new GameObject("Chip_" + caption, typeof(RectTransform), typeof(Image), typeof(LayoutElement));
            chip.layer = LayerMask.NameToLayer("UI");
            chip.transform.SetParent(parent, false);
            var img = chip.GetComponent<Image>();
            img.color = bg;
            img.raycastTarget = false;

            var le = chip.GetComponent<LayoutElement>();
            le.minWidth = width;
            le.preferredWidth = width;
            le.minHeight = _chipHeight;
            le.preferredHeight = _chipHeight;

            // Stacks the caption above the value inside the chip, taking both heights from the
            // labels' LayoutElements.
            var vlg = chip.AddComponent<VerticalLayoutGroup>();
            vlg.padding = new RectOffset(8, 8, 4, 4);
            vlg.spacing = 0f;
            vlg.childAlignment = TextAnchor.MiddleCenter;
            vlg.childControlHeight = true;
            vlg.childControlWidth = true;
            vlg.childForceExpandHeight = false;
            vlg.childForceExpandWidth = true;

            captionText = CreateLabel(chip.transform, "Caption", caption, 10, FontStyle.Bold, capColor);
            var capLe = captionText.gameObject.AddComponent<LayoutElement>();
            capLe.preferredHeight = 14f;
            capLe.minHeight = 12f;

            valueText = CreateLabel(chip.transform, "Value", value, 16, FontStyle.Bold, valColor);
            var valLe = valueText.gameObject.AddComponent<LayoutElement>();
            valLe.preferredHeight = 22f;
            valLe.minHeight = 18f;
            // The value can spill past the chip vertically as well as horizontally, which
            // overrides the Truncate set in CreateLabel; captions stay cut off vertically.
            valueText.horizontalOverflow = HorizontalWrapMode.Overflow;
            valueText.verticalOverflow = VerticalWrapMode.Overflow;
        }

        /// <summary>
        /// Font, size, style, alignment and color are passed to UiFont.Apply. The label ignores
        /// raycasts and never wraps horizontally.
        /// </summary>
        private static Text CreateLabel(Transform parent, string name, string value, int size, FontStyle style, Color color)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Text));
            go.layer = LayerMask.NameToLayer("UI");
            go.transform.SetParent(parent, false);
            var txt = go.GetComponent<Text>();
            UiFont.Apply(txt, size, style, TextAnchor.MiddleCenter, color);
            txt.text = value;
            txt.raycastTarget = false;
            txt.horizontalOverflow = HorizontalWrapMode.Overflow;
            txt.verticalOverflow = VerticalWrapMode.Truncate;
            return txt;
        }

        /// <summary>
        /// SetParent with worldPositionStays false keeps the new object's local values rather than
        /// adjusting them for the parent's transform.
        /// </summary>
        private static RectTransform CreateChild(string name, RectTransform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.layer = LayerMask.NameToLayer("UI");
            var rt = go.GetComponent<RectTransform>();
            rt.SetParent(parent, false);
            return rt;
        }
    }
}
