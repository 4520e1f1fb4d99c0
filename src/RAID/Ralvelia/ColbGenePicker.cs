/*
 * Drives the gene panel for one colb. When the lab UI is active and gene editing is not locked, it
 * asks the gene catalog for the assigned monster's genes, writes them onto a fixed row of buttons
 * and labels indexed by gene slot, and shows the panel. A button click sends its slot index to
 * OnGeneClicked, which stores the gene on the colb and redraws the labels so the checkmark and
 * colors follow. It then tells the selection controller and the start button. _currentGenes is the
 * state shared between showing and clicking, so a click reads the genes from the last successful
 * show.
 */
using Landenia;
using UnityEngine;
using UnityEngine.UI;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Красная кнопка CoLB: слева список ген текущего Monster, справа START.
    /// Выбранный ген — на «столе» CoLB; монстр остаётся виден в боксе сверху.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class ColbGenePicker : MonoBehaviour
    {
        [SerializeField]
        private ColbSelectable _colb;

        [SerializeField]
        private LabMonsterGeneCatalog _geneCatalog;

        [SerializeField]
        private LabSelectionStartButton _startButton;

        [SerializeField]
        private RectTransform _panel;

        /// <summary>
        /// Button i stands for gene slot i in _currentGenes, and label i is its text; both arrays
        /// are kept at the catalog's gene count.
        /// </summary>
        [SerializeField]
        private Button[] _buttons = new Button[LabMonsterGeneCatalog.GeneCount];

        [SerializeField]
        private Text[] _labels = new Text[LabMonsterGeneCatalog.GeneCount];

        /// <summary>
        /// Filled by the catalog in ShowForMonster and not cleared by Hide, so it keeps the last
        /// shown monster's genes.
        /// </summary>
        private string[] _currentGenes;
        /// <summary>
        /// Panel-wide click gate set by SetInteractable; while false, OnGeneClicked ignores clicks
        /// and ApplyGeneLabels keeps every button off.
        /// </summary>
        private bool _interactable = true;
        private bool _visible;

        [SerializeField]
        private LabSelectionController _selection;

        public bool IsVisible => _visible;

        private void OnValidate()
        {
            if (_colb == null)
            {
                _colb = GetComponent<ColbSelectable>();
            }

            if (_geneCatalog == null)
            {
                _geneCatalog = FindFirstObjectByType<LabMonsterGeneCatalog>();
            }

            if (_startButton == null)
            {
                _startButton = FindFirstObjectByType<LabSelectionStartButton>();
            }

            if (_selection == null)
            {
                _selection = FindFirstObjectByType<LabSelectionController>();
            }

            // A wrong-sized array is replaced by a fresh empty one of the catalog size, which
            // drops any buttons assigned in the old one.
            if (_buttons == null || _buttons.Length != LabMonsterGeneCatalog.GeneCount)
            {
                _buttons = new Button[LabMonsterGeneCatalog.GeneCount];
            }

            if (_labels == null || _labels.Length != LabMonsterGeneCatalog.GeneCount)
            {
                _labels = new Text[LabMonsterGeneCatalog.GeneCount];
            }
        }

        private void Awake()
        {
            if (_colb == null)
            {
                _colb = GetComponent<ColbSelectable>();
            }

            if (_geneCatalog == null)
            {
                _geneCatalog = FindFirstObjectByType<LabMonsterGeneCatalog>();
            }

            if (_startButton == null)
            {
                _startButton = FindFirstObjectByType<LabSelectionStartButton>();
            }

            if (_selection == null)
            {
                _selection = FindFirstObjectByType<LabSelectionController>();
            }
            WireButtons();
            // The panel starts hidden and opens only through RefreshPersistent or ShowForMonster.
            Hide();
        }

        private void OnDestroy()
        {
            UnwireButtons();
        }

        /// <summary>
        /// Перезапросить показ панели по текущему ColbSelectable (после Refresh выбора / переключения Lab).
        /// </summary>
        public void RefreshPersistent()
        {
            // With no monster on the colb there is nothing to list, so the panel closes instead of
            // keeping the previous monster's genes.
            if (_colb == null || _colb.AssignedMonster == null)
            {
                Hide();
                return;
            }

            if (_selection == null || !_selection.IsLabUiActive || _selection.IsGeneEditLocked)
            {
                Hide();
                return;
            }

            ShowForMonster(_colb.AssignedMonster, keepSelectionOutline: false);
        }

        public void ShowForMonster(MonsterData monster, bool keepSelectionOutline = false)
        {
            // Missing references return without hiding, so an already open panel stays as it was.
            if (_colb == null || monster == null || _geneCatalog == null || _panel == null)
            {
                return;
            }

            if (_selection == null || !_selection.IsLabUiActive || _selection.IsGeneEditLocked)
            {
                Hide();
                return;
            }

            // The out parameter always overwrites _currentGenes, even when the lookup fails; on
            // failure the panel is left in its prior visible state.
            if (!_geneCatalog.TryGetGenes(monster, out _currentGenes) || _currentGenes == null)
            {
                return;
            }

            // Turns all buttons back on; ApplyGeneLabels runs after it and sets the disabled state.
            SetInteractable(true);
            ApplyGeneLabels();
            _panel.gameObject.SetActive(true);
            _visible = true;

            // This only turns the outline on; a false flag leaves the colb's current selection
            // state untouched.
            if (keepSelectionOutline)
            {
                _colb.SetSelected(true);
            }
        }

        public void Hide()
        {
            if (_panel != null)
            {
                _panel.gameObject.SetActive(false);
            }

            _visible = false;
        }

        public void SetInteractable(bool interactable)
        {
            _interactable = interactable;

            if (_buttons == null)
            {
                return;
            }

            for (int i = 0; i < _buttons.Length; i++)
            {
                if (_buttons[i] != null)
                {
                    // Per-gene disabled state is not consulted here, so every button gets the same
                    // value.
                    _buttons[i].interactable = interactable;
                }
            }
        }

        private void WireButtons()
        {
            if (_buttons == null)
            {
                return;
            }

            for (int i = 0; i < _buttons.Length; i++)
            {
                if (_buttons[i] == null)
                {
                    continue;
                }

                // Copies the loop counter so each closure keeps its own slot; capturing i directly
                // would give every button the counter's final value.
                int geneIndex = i;
                // Clears earlier runtime listeners first so repeated wiring does not run
                // OnGeneClicked twice per click.
                _buttons[i].onClick.RemoveAllListeners();
                _buttons[i].onClick.AddListener(() => OnGeneClicked(geneIndex));
            }
        }

        private void UnwireButtons()
        {
            if (_buttons == null)
            {
                return;
            }

            for (int i = 0; i < _buttons.Length; i++)
            {
                if (_buttons[i] != null)
                {
                    _buttons[i].onClick.RemoveAllListeners();
                }
            }
        }

        private void OnGeneClicked(int index)
        {
            if (!_interactable)
            {
                return;
            }

            if (_selection != null && _selection.IsGeneEditLocked)
            {
                return;
            }

            // Slots past the end of _currentGenes show placeholder labels, and this range check
            // keeps their clicks from assigning anything.
            if (_colb == null || _currentGenes == null || index < 0 || index >= _currentGenes.Length)
            {
                return;
            }

            string gene = _currentGenes[index];
            if (string.IsNullOrWhiteSpace(gene))
            {
                return;
            }

            if (_colb.AssignedMonster == null)
            {
                return;
            }

            if (_selection != null && _selection.IsGeneDisabled(_colb, gene))
            {
                return;
            }

            // The gene is stored first, so the label redraw moves the checkmark to this slot and
            // the later calls run against a colb that already holds the new gene.
            _colb.AssignGene(gene, index);
            ApplyGeneLabels();
            _selection?.NotifyGeneChanged(_colb);
            _startButton?.RefreshVisibility();
        }

        private void ApplyGeneLabels()
        {
            int selectedIndex = _colb != null ? _colb.SelectedGeneIndex : -1;

            for (int i = 0; i < LabMonsterGeneCatalog.GeneCount; i++)
            {
                // For example, if the catalog returned three genes and the catalog count is
                // larger, slot index 3 gets the placeholder "Ген 4".
                string gene = _currentGenes != null && i < _currentGenes.Length
                    ? _currentGenes[i]
                    : $"Ген {i + 1}";

                // SelectedGeneIndex is -1 when the colb has no gene, so no slot matches and no
                // checkmark is drawn.
                bool isSelected = i == selectedIndex;
                bool isDisabled = _selection != null && _selection.IsGeneDisabled(_colb, gene);

                if (_labels != null && i < _labels.Length && _labels[i] != null)
                {
                    _labels[i].text = isSelected ? "✓ " + gene : gene;
                }

                if (_buttons != null && i < _buttons.Length && _buttons[i] != null)
                {
                    // A button is clickable only when the panel-wide gate is open and this gene is
                    // not disabled for the colb.
                    _buttons[i].interactable = _interactable && !isDisabled;

                    Image targetImage = _buttons[i].targetGraphic as Image;
                    if (targetImage != null)
                    {
                        // The disabled color takes priority over the selected one, but a selected
                        // gene that is disabled still keeps its checkmark in the label.
                        if (isDisabled)
                        {
                            targetImage.color = new Color(0.25f, 0.25f, 0.25f, 0.55f);
                        }
                        else
                        {
                            targetImage.color = isSelected
                                ? new Color(0.2f, 0.45f, 0.28f, 0.95f)
                                : new Color(0.18f, 0.28f, 0.42f, 0.95f);
                        }
                    }
                }
            }
        }
    }
}
