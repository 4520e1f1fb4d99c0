/*
 * Runs the lab's two-flask gene selection screen. Open and Close switch the lab canvas, the camera
 * input lock and the interaction controller's selection mode; Close completes its final state only
 * in the camera pull-back callback. Whenever a flask's monster or gene changes,
 * RecalculatePrediction looks up the antigen for the right flask's gene in a table loaded from
 * CSV. It then takes the first catalog monster that carries both the left gene and that antigen,
 * and the start button and the flask gene pickers are refreshed afterwards. StartProduction hands
 * the prediction to the production controller and locks gene editing until
 * ResetResearchAfterProduction empties the flasks. Missing references are searched for in the
 * scene.
 */
using System.Collections.Generic;
using Landenia;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace RAID.Ralvelia
{
    [DisallowMultipleComponent]
    public sealed class LabSelectionController : MonoBehaviour
    {
        [SerializeField] private LabInteractionController _interaction;
        [SerializeField] private StrategyCameraController _cameraController;
        [SerializeField] private LabMonsterListController _monsterList;
        [SerializeField] private LabSelectionStartButton _startButton;
        [SerializeField] private LabInteractable _lab;
        [SerializeField] private GameObject _canvasLab;
        [SerializeField] private Button _exitButtonLab;
        /// <summary>
        /// OnValidate raises this value and _alignDuration to at least 0.05 seconds; Awake does not
        /// clamp them.
        /// </summary>
        [SerializeField] private float _exitPullDuration = 0.7f;
        [SerializeField] private float _alignDuration = 0.3f;

        [Header("Production")]
        [SerializeField] private LabProductionController _productionController;

        [Header("Unlocked species")]
        [SerializeField] private LabMonsterUnlockRegistry _unlockRegistry;

        [Header("Gene anti-gene (config)")]
        [Tooltip("CSV TextAsset: Ген, Антиген. Если пусто — грузим из Resources/selection_gene_antigen_config.")]
        [SerializeField] private TextAsset _geneAntigenCsv;

        /// <summary>
        /// Not serialized, so it is only ever found by scene search, in OnValidate, Awake and
        /// RecalculatePrediction.
        /// </summary>
        private LabMonsterGeneCatalog _geneCatalog;
        /// <summary>
        /// Filled by TryFindLeftRightColbs, which matches on object names and falls back to the
        /// order of the scene search.
        /// </summary>
        private ColbSelectable _leftColb;
        private ColbSelectable _rightColb;
        /// <summary>
        /// Maps gene to antigen using ordinal keys on normalized (trimmed, unquoted) names. It is
        /// filled from the CSV and is not changed again once it has entries.
        /// </summary>
        private readonly Dictionary<string, string> _geneToAntigen = new Dictionary<string, string>(System.StringComparer.Ordinal);
        /// <summary>
        /// All three prediction fields are reset together by ClearPrediction and rewritten only by
        /// RecalculatePrediction.
        /// </summary>
        private MonsterData _predictedResultMonster;
        private bool _isPredictionValid;
        private bool _isPredictedResultAlreadyOpened;

        public bool IsOpen { get; private set; }
        public bool IsGeneEditLocked { get; private set; }

        /// <summary>
        /// This is false between Close and the end of the camera pull-back, so delayed callbacks
        /// such as the one in AlignCameraThenShowGenes do not bring the pickers back on a closing
        /// lab.
        /// </summary>
        public bool IsLabUiActive => IsOpen && !_isClosing;
        private bool _isClosing;

        /// <summary>
        /// Looks up the same references as Awake and also clamps the two durations. The
        /// unserialized catalog and flask fields are looked up again in Awake.
        /// </summary>
        private void OnValidate()
        {
            if (_interaction == null)
                _interaction = FindFirstObjectByType<LabInteractionController>();
            if (_cameraController == null)
                _cameraController = FindFirstObjectByType<StrategyCameraController>();
            if (_monsterList == null)
                _monsterList = FindFirstObjectByType<LabMonsterListController>();
            if (_startButton == null)
                _startButton = FindFirstObjectByType<LabSelectionStartButton>();
            if (_lab == null)
                _lab = FindFirstObjectByType<LabInteractable>();
            if (_geneCatalog == null)
                _geneCatalog = FindFirstObjectByType<LabMonsterGeneCatalog>();

            TryFindCanvasAndExit();
            _exitPullDuration = Mathf.Max(0.05f, _exitPullDuration);
            _alignDuration = Mathf.Max(0.05f, _alignDuration);
            TryFindLeftRightColbs();
            if (_productionController == null)
                _productionController = FindFirstObjectByType<LabProductionController>();
            if (_unlockRegistry == null)
                _unlockRegistry = FindFirstObjectByType<LabMonsterUnlockRegistry>();
        }

        private void Awake()
        {
            if (_interaction == null)
                _interaction = FindFirstObjectByType<LabInteractionController>();
            if (_cameraController == null)
                _cameraController = FindFirstObjectByType<StrategyCameraController>();
            if (_monsterList == null)
                _monsterList = FindFirstObjectByType<LabMonsterListController>();
            if (_startButton == null)
                _startButton = FindFirstObjectByType<LabSelectionStartButton>();
            if (_lab == null)
                _lab = FindFirstObjectByType<LabInteractable>();
            if (_geneCatalog == null)
                _geneCatalog = FindFirstObjectByType<LabMonsterGeneCatalog>();

            TryFindCanvasAndExit();
            TryFindLeftRightColbs();
            if (_productionController == null)
                _productionController = FindFirstObjectByType<LabProductionController>();
            if (_unlockRegistry == null)
                _unlockRegistry = FindFirstObjectByType<LabMonsterUnlockRegistry>();

            if (_exitButtonLab != null)
            {
                // Removing all listeners first leaves Close as the button's only click listener,
                // including any listeners wired in the inspector.
                _exitButtonLab.onClick.RemoveAllListeners();
                _exitButtonLab.onClick.AddListener(Close);
            }

            EnsureGeneAntigenLoaded();
            SetLabCanvasVisible(false);
            HideAllLabUi();
        }

        private void OnDestroy()
        {
            if (_exitButtonLab != null)
                _exitButtonLab.onClick.RemoveListener(Close);
        }

        private void TryFindCanvasAndExit()
        {
            if (_canvasLab == null)
            {
                // Resources.FindObjectsOfTypeAll also returns inactive objects and assets. The
                // scene validity check keeps only canvases that belong to a scene, so an inactive
                // lab canvas is still found by its exact name.
                foreach (Canvas c in Resources.FindObjectsOfTypeAll<Canvas>())
                {
                    if (c == null)
                        continue;
                    if (!c.gameObject.scene.IsValid())
                        continue;
                    if (c.name != "-----[Canvas-Lab]")
                        continue;
                    _canvasLab = c.gameObject;
                    break;
                }
            }

            if (_exitButtonLab != null || _canvasLab == null)
                return;

            // Transform.Find with a plain name looks only at direct children of the canvas, trying
            // "ExitButtonLab" before "ExitButton".
            Transform exitT = _canvasLab.transform.Find("ExitButtonLab");
            if (exitT == null)
                exitT = _canvasLab.transform.Find("ExitButton");
            if (exitT != null)
                _exitButtonLab = exitT.GetComponent<Button>();
        }

        private void Update()
        {
            if (!IsOpen || _isClosing)
                return;
            if (Keyboard.current == null)
                return;
            if (!Keyboard.current.escapeKey.wasPressedThisFrame)
                return;

            // Escape goes to a visible monster list first; the lab itself closes only when no list
            // is visible.
            if (_monsterList != null && _monsterList.IsVisible)
            {
                _monsterList.TryHandleBack();
                return;
            }

            Close();
        }

        public void Open()
        {
            UiExclusiveHub.NotifyOpeningStatic(UiExclusiveKind.Lab);
            IsOpen = true;
            _isClosing = false;
            _cameraController?.SetInputLocked(true);
            SetLabCanvasVisible(true);
            _interaction?.EnterLabSelectionMode(OnColbSelected);
            _monsterList?.Hide(false);
            RefreshAllPersistentGenePickers();
            // The prediction is recomputed before the start button refreshes, so the button sees
            // the current prediction.
            RecalculatePrediction();
            _startButton?.RefreshVisibility();
        }

        public void Close()
        {
            // _isClosing makes repeated Close calls, from Escape or the exit button, do nothing
            // while the camera pulls back.
            if (!IsOpen || _isClosing)
                return;
            _isClosing = true;
            // The UI is hidden at once, but IsOpen stays true until the camera callback runs, and
            // that callback repeats the hiding and the outline clearing.
            HideAllLabUi();
            SetLabCanvasVisible(false);
            _interaction?.ExitLabSelectionMode();
            LabInteractionController.ForceClearAllColbOutlines();

            if (_cameraController != null)
            {
                _cameraController.ExitFocusPullBack(_exitPullDuration, () =>
                {
                    IsOpen = false;
                    _isClosing = false;
                    HideAllLabUi();
                    SetLabCanvasVisible(false);
                    LabInteractionController.ForceClearAllColbOutlines();
                    ClearPrediction();
                });
            }
            else
            {
                // Without a camera controller, the same final state is applied at once.
                IsOpen = false;
                _isClosing = false;
                HideAllLabUi();
                SetLabCanvasVisible(false);
                LabInteractionController.ForceClearAllColbOutlines();
                ClearPrediction();
            }
        }

        public void LockGeneEditing()
        {
            // While this flag is set, OnColbSelected and OnMonsterPickedForColb ignore input,
            // until ResetResearchAfterProduction clears it.
            IsGeneEditLocked = true;
            HideAllGenePickers();
            _monsterList?.Hide(false);
            _interaction?.ClearCurrentSelection();
            LabInteractionController.ForceClearAllColbOutlines();
            _startButton?.RefreshVisibility();
        }

        /// <summary>
        /// Returns the lab to an empty, editable state after production. If the lab UI is not
        /// active, everything is hidden instead of being shown again.
        /// </summary>
        public void ResetResearchAfterProduction()
        {
            IsGeneEditLocked = false;
            ClearPrediction();
            // Unity treats destroyed objects as null, so any flask reference that no longer
            // resolves is searched for again before the monsters are cleared.
            TryFindLeftRightColbs();
            _leftColb?.ClearMonster();
            _rightColb?.ClearMonster();
            _monsterList?.Hide(false);
            _interaction?.ClearCurrentSelection();
            LabInteractionController.ForceClearAllColbOutlines();

            // Лаборатория ещё открыта — сразу показываем пикеры и старт.
            if (IsLabUiActive)
            {
                RefreshAllPersistentGenePickers();
                _startButton?.RefreshVisibility();
            }
            else
            {
                HideAllLabUi();
            }
        }

        public void StartProduction(ColbSelectable sourceColb, ColbSelectable antipodeColb)
        {
            // A start needs a valid prediction of a monster not yet unlocked, and no production
            // already running. Editing is locked only when the production controller accepts the
            // start.
            if (!CanStartSelection)
                return;
            if (_productionController != null && _productionController.IsRunning)
                return;
            if (_productionController == null)
                _productionController = FindFirstObjectByType<LabProductionController>();
            if (_productionController == null)
                return;

            if (!_productionController.StartProductionIfPossible(_predictedResultMonster, sourceColb, antipodeColb, this))
                return;
            LockGeneEditing();
        }

        private void HideAllLabUi()
        {
            _monsterList?.Hide(false);
            HideAllGenePickers();
            _startButton?.ForceHide();
        }

        private void SetLabCanvasVisible(bool visible)
        {
            if (_canvasLab != null)
                _canvasLab.SetActive(visible);
        }

        private void OnColbSelected(ColbSelectable colb)
        {
            // A null selection means the selection was cleared. The list closes and the pickers
            // refresh even while editing is locked.
            if (colb == null)
            {
                _monsterList?.Hide(false);
                RefreshAllPersistentGenePickers();
                return;
            }
            if (IsGeneEditLocked)
                return;
            colb.ForceClearOutline();
            _monsterList?.ShowFor(colb);
            RefreshAllPersistentGenePickers();
        }

        public bool IsResultReady => _isPredictionValid && _predictedResultMonster != null;

        public bool IsPredictedResultAlreadyOpened => _isPredictedResultAlreadyOpened;

        /// <summary>
        /// A prediction of a monster that is already unlocked counts as ready but cannot be
        /// started.
        /// </summary>
        public bool CanStartSelection => IsResultReady && !_isPredictedResultAlreadyOpened;

        public MonsterData PredictedResultMonster => _predictedResultMonster;

        /// <summary>
        /// A gene is disabled on one flask when the other flask has already selected it, compared
        /// trimmed and ordinal. This matches RecalculatePrediction, where equal genes give no
        /// result.
        /// </summary>
        public bool IsGeneDisabled(ColbSelectable colb, string gene)
        {
            if (colb == null || string.IsNullOrWhiteSpace(gene))
                return false;
            ColbSelectable other = GetOtherColb(colb);
            if (other == null)
                return false;
            if (string.IsNullOrWhiteSpace(other.SelectedGene))
                return false;
            return string.Equals(other.SelectedGene?.Trim(), gene.Trim(),
                System.StringComparison.Ordinal);
        }

        public void NotifyGeneChanged(ColbSelectable colb)
        {
            RecalculatePrediction();
            _startButton?.RefreshVisibility();
            // Пикеры на колбах читают colb.HasAssignedGene / колбы — обновляем всегда (не только IsLabUiActive), иначе пропадают после перерасчёта состояния.
            RefreshAllPersistentGenePickers();
        }

        public void NotifyMonsterAssigned(ColbSelectable colb)
        {
            colb?.ForceClearOutline();
            _interaction?.ClearCurrentSelection();
            RecalculatePrediction();
            RefreshAllPersistentGenePickers();
            _startButton?.RefreshVisibility();
        }

        public void OnMonsterPickedForColb(ColbSelectable colb, MonsterData monster)
        {
            if (colb == null || monster == null || IsGeneEditLocked)
                return;
            RecalculatePrediction();
            _startButton?.RefreshVisibility();
            RefreshAllPersistentGenePickers();
            // The pickers refresh now and again after the camera aligns; the second refresh
            // happens only if the lab is still open and not closing.
            AlignCameraThenShowGenes(colb);
        }

        private void AlignCameraThenShowGenes(ColbSelectable colb)
        {
            if (_cameraController != null && _lab != null)
            {
                _cameraController.AlignToLabFront(_lab, _alignDuration, () =>
                {
                    if (IsLabUiActive)
                        RefreshAllPersistentGenePickers();
                });
            }
            else
            {
                RefreshAllPersistentGenePickers();
            }
        }

        private void ClearPrediction()
        {
            _predictedResultMonster = null;
            _isPredictionValid = false;
            _isPredictedResultAlreadyOpened = false;
        }

        /// <summary>
        /// When both flasks are resolved, this returns the partner flask. Otherwise it scans the
        /// scene for any flask other than colb, and returns null if there is none.
        /// </summary>
        private ColbSelectable GetOtherColb(ColbSelectable colb)
        {
            if (colb == null)
                return null;
            if (_leftColb != null && _rightColb != null)
            {
                if (colb == _leftColb)
                    return _rightColb;
                if (colb == _rightColb)
                    return _leftColb;
            }
            // Иначе колбы не найдены — нельзя брать «первый попавшийся» ColbSelectable
            // (часто тот же, что colb), иначе в пикере нет блокировки на выбор гена из CSV.
            ColbSelectable[] all = FindObjectsByType<ColbSelectable>(FindObjectsSortMode.None);
            if (all == null)
                return null;
            for (int i = 0; i < all.Length; i++)
            {
                if (all[i] != null && all[i] != colb)
                    return all[i];
            }
            return null;
        }

        private void TryFindLeftRightColbs()
        {
            // Names containing "Left" or "Right", in any case, take priority. Otherwise the first
            // and second unsorted search results are used, and with a single flask both fields
            // point to that flask.
            ColbSelectable[] all = FindObjectsByType<ColbSelectable>(FindObjectsSortMode.None);
            if (all == null || all.Length == 0)
                return;
            if (_leftColb == null || _rightColb == null)
            {
                for (int i = 0; i < all.Length; i++)
                {
                    ColbSelectable c = all[i];
                    if (c == null)
                        continue;
                    string n = c.gameObject.name;
                    if (_leftColb == null && n.Contains("Left", System.StringComparison.OrdinalIgnoreCase))
                        _leftColb = c;
                    if (_rightColb == null && n.Contains("Right", System.StringComparison.OrdinalIgnoreCase))
                        _rightColb = c;
                }
            }

            if (_leftColb == null)
                _leftColb = all[0];
            if (_rightColb == null)
                _rightColb = all.Length > 1 ? all[1] : all[0];
        }

        private void EnsureGeneAntigenLoaded()
        {
            // Returns early only once the table has entries, so a missing or empty CSV is searched
            // for and parsed again on every TryGetAntigen call.
            if (_geneToAntigen.Count > 0)
                return;

            if (_geneAntigenCsv == null)
                _geneAntigenCsv = Resources.Load<TextAsset>("selection_gene_antigen_config");

            if (_geneAntigenCsv == null)
            {
                Debug.LogWarning("[Lab] Gene-antigen CSV не найден (TextAsset / Resources/selection_gene_antigen_config).", this);
                return;
            }

            ParseGeneAntigenCsv(_geneAntigenCsv.text);
        }

        private void ParseGeneAntigenCsv(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
                return;

            string[] lines = raw.Split(new[] { "\r\n", "\n", "\r" }, System.StringSplitOptions.None);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                if (string.IsNullOrWhiteSpace(line))
                    continue;
                // header row
                if (i == 0 && line.Contains("Ген", System.StringComparison.OrdinalIgnoreCase))
                    continue;

                // Only the very first line can be skipped as a header, and only if it contains
                // "Ген"; a header on any later line would be parsed as data.
                string[] columns = ParseCsvColumns(line);
                if (columns.Length < 2)
                    continue;

                string gene = NormalizeGene(columns[0]);
                string antigen = NormalizeGene(columns[1]);
                if (string.IsNullOrWhiteSpace(gene) || string.IsNullOrWhiteSpace(antigen))
                    continue;

                // When a gene appears more than once, its first antigen is kept and later rows for
                // that gene are ignored.
                if (!_geneToAntigen.ContainsKey(gene))
                    _geneToAntigen[gene] = antigen;
            }

            if (_geneToAntigen.Count == 0)
                Debug.LogWarning("[Lab] Gene-antigen CSV прочитан, но словарь пуст.", this);
        }

        /// <summary>
        /// Trims the value, strips one pair of surrounding quotes, then trims again, so `  " A " `
        /// becomes "A". A null value stays null.
        /// </summary>
        private static string NormalizeGene(string v)
        {
            if (v == null)
                return null;

            v = v.Trim();
            // uGUI/TextAsset в Unity может отдать значение с кавычками, поэтому снимаем их здесь.
            if (v.Length >= 2 && v[0] == '"' && v[v.Length - 1] == '"')
                v = v.Substring(1, v.Length - 2);
            return v.Trim();
        }

        private static string[] ParseCsvColumns(string line)
        {
            // Минимальный CSV-парсер для 2-колоночного config без многострочных полей.
            List<string> fields = new List<string>(2);
            bool inQuotes = false;
            var cur = new System.Text.StringBuilder();
            for (int i = 0; i < line.Length; i++)
            {
                char ch = line[i];
                // Quotes only toggle the in-quotes state and are dropped. So `"a,b",c` yields
                // ["a,b", "c"], and a doubled quote adds no character.
                if (ch == '"')
                {
                    inQuotes = !inQuotes;
                    continue;
                }

                if (ch == ',' && !inQuotes)
                {
                    fields.Add(cur.ToString());
                    cur.Length = 0;
                    continue;
                }

                cur.Append(ch);
            }
            // The last field is added after the loop, so a line without commas yields one field
            // and the caller skips it.
            fields.Add(cur.ToString());
            return fields.ToArray();
        }

        private bool TryGetAntigen(string gene, out string antigen)
        {
            antigen = null;
            EnsureGeneAntigenLoaded();
            if (_geneToAntigen.Count == 0)
                return false;

            gene = NormalizeGene(gene);
            if (string.IsNullOrWhiteSpace(gene))
                return false;

            return _geneToAntigen.TryGetValue(gene, out antigen);
        }

        private void RecalculatePrediction()
        {
            // Cleared first, so every early return below leaves no prediction and IsResultReady
            // false.
            ClearPrediction();

            if (_geneCatalog == null)
                _geneCatalog = FindFirstObjectByType<LabMonsterGeneCatalog>();
            if (_geneCatalog == null)
                return;

            TryFindLeftRightColbs();
            if (_leftColb == null || _rightColb == null)
                return;
            if (!_leftColb.IsReadyForSelection || !_rightColb.IsReadyForSelection)
                return;

            string leftGene = NormalizeGene(_leftColb.SelectedGene);
            string rightGene = NormalizeGene(_rightColb.SelectedGene);
            if (string.IsNullOrWhiteSpace(leftGene) || string.IsNullOrWhiteSpace(rightGene))
                return;

            // Одинаковые гены — комбинации нет.
            if (string.Equals(leftGene, rightGene, System.StringComparison.Ordinal))
                return;

            // Example: left gene "A", right gene "B", CSV row "B,C". The loop then looks for the
            // first catalog entry whose Gene1 to Gene3 include both "A" and "C". Only the right
            // flask's gene is mapped, so swapping the genes between the flasks can give a
            // different result.
            if (!TryGetAntigen(rightGene, out string requiredAntigen))
                return;

            MonsterData found = null;
            // The first match wins, so catalog order decides between entries that share both
            // genes.
            foreach (LabMonsterGeneCatalog.Entry e in _geneCatalog.GetEntries())
            {
                if (EntryContainsGene(e, leftGene) && EntryContainsGene(e, requiredAntigen))
                {
                    found = e.Monster;
                    break;
                }
            }

            _predictedResultMonster = found;
            _isPredictionValid = found != null;
            _isPredictedResultAlreadyOpened = found != null && IsMonsterAlreadyOpened(found);
        }

        /// <summary>
        /// Unlock status comes from the registry. Without a registry, every monster counts as not
        /// yet opened.
        /// </summary>
        private bool IsMonsterAlreadyOpened(MonsterData monster)
        {
            if (monster == null)
                return false;
            if (_unlockRegistry == null)
                _unlockRegistry = FindFirstObjectByType<LabMonsterUnlockRegistry>();
            return _unlockRegistry != null && _unlockRegistry.IsUnlocked(monster);
        }

        private static bool EntryContainsGene(LabMonsterGeneCatalog.Entry e, string gene)
        {
            if (string.IsNullOrWhiteSpace(gene))
                return false;
            string g = NormalizeGene(gene);
            return string.Equals(NormalizeGene(e.Gene1), g, System.StringComparison.Ordinal)
                || string.Equals(NormalizeGene(e.Gene2), g, System.StringComparison.Ordinal)
                || string.Equals(NormalizeGene(e.Gene3), g, System.StringComparison.Ordinal);
        }

        /// <summary>
        /// Static and scene-wide: searches the scene on each call and refreshes every
        /// ColbGenePicker in it.
        /// </summary>
        public static void RefreshAllPersistentGenePickers()
        {
            ColbGenePicker[] pickers = FindObjectsByType<ColbGenePicker>(FindObjectsSortMode.None);
            for (int i = 0; i < pickers.Length; i++)
                pickers[i]?.RefreshPersistent();
        }

        /// <summary>
        /// Like the refresh above, this hides every ColbGenePicker found in the scene.
        /// </summary>
        private static void HideAllGenePickers()
        {
            ColbGenePicker[] pickers = FindObjectsByType<ColbGenePicker>(FindObjectsSortMode.None);
            for (int i = 0; i < pickers.Length; i++)
                pickers[i]?.Hide();
        }
    }
}
