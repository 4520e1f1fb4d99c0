/*
 * Holds one colb's highlight and assignment state. The outline is lit while the colb is hovered or
 * selected, and the monster, the chosen gene and its slot index are stored for other components to
 * read. Assigning or clearing a monster also clears the gene, so a gene picked for one monster is
 * dropped when the monster changes.
 */
using UnityEngine;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Красная кнопка CoLB: подсветка при hover/selection, выбор монстра и гена.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(OutlineHighlighter))]
    public sealed class ColbSelectable : MonoBehaviour
    {
        [SerializeField]
        private OutlineHighlighter _outline;

        [SerializeField]
        private string _displayName;

        [SerializeField]
        private Landenia.MonsterData _assignedMonster;

        [SerializeField]
        private string _selectedGene;

        /// <summary>
        /// -1 means no gene slot is chosen.
        /// </summary>
        [SerializeField]
        private int _selectedGeneIndex = -1;

        private bool _hovered;

        public string DisplayName => string.IsNullOrWhiteSpace(_displayName) ? gameObject.name : _displayName;

        public bool IsSelected { get; private set; }

        public Landenia.MonsterData AssignedMonster => _assignedMonster;

        public string SelectedGene => _selectedGene;

        public int SelectedGeneIndex => _selectedGeneIndex;

        /// <summary>
        /// True only with both a monster and a non-blank gene; a whitespace-only gene counts as
        /// none.
        /// </summary>
        public bool IsReadyForSelection => _assignedMonster != null && !string.IsNullOrWhiteSpace(_selectedGene);

        private void OnValidate()
        {
            if (_outline == null)
            {
                _outline = GetComponent<OutlineHighlighter>();
            }

            // Writes the object name into the serialized field, so renaming the object later no
            // longer changes DisplayName.
            if (string.IsNullOrWhiteSpace(_displayName))
            {
                _displayName = gameObject.name;
            }
        }

        private void Awake()
        {
            if (_outline == null)
            {
                _outline = GetComponent<OutlineHighlighter>();
            }

            // Starts with hover and selection off and the outline unlit.
            ForceClearOutline();
        }

        private void OnDisable()
        {
            // Disabling drops hover and selection as well, so a re-enabled colb comes back
            // unselected.
            ForceClearOutline();
        }

        public void OnHoverEnter()
        {
            _hovered = true;
            RefreshOutline();
        }

        public void OnHoverExit()
        {
            _hovered = false;
            RefreshOutline();
        }

        public void ClearHover()
        {
            _hovered = false;
            RefreshOutline();
        }

        public void SetSelected(bool selected)
        {
            IsSelected = selected;
            // Deselecting also drops hover, so the outline goes dark even while the pointer is
            // still over the colb, until the next OnHoverEnter.
            if (!selected)
            {
                _hovered = false;
            }

            RefreshOutline();
        }

        public void ForceClearOutline()
        {
            _hovered = false;
            IsSelected = false;
            // Turns the outline off directly instead of through RefreshOutline; the result is the
            // same because both flags are now false.
            _outline?.SetHighlighted(false);
        }

        public void AssignMonster(Landenia.MonsterData monster)
        {
            _assignedMonster = monster;
            ClearGene();
        }

        public void AssignGene(string gene, int index)
        {
            _selectedGene = gene;
            // Changes no highlight state; the outline is refreshed separately through
            // RefreshVisual.
            _selectedGeneIndex = index;
        }

        public void ClearMonster()
        {
            _assignedMonster = null;
            ClearGene();
        }

        public void ClearGene()
        {
            _selectedGene = null;
            _selectedGeneIndex = -1;
        }

        public void RefreshVisual()
        {
            RefreshOutline();
        }

        private void RefreshOutline()
        {
            _outline?.SetHighlighted(_hovered || IsSelected);
        }
    }
}
