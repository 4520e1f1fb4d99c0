/*
 * Shows the lab's start-selection button only when the lab UI is open, gene editing is unlocked,
 * both colbs are ready and the controller reports a result ready. When the predicted result is
 * already opened, the button stays visible but disabled, and a panel names that monster. This
 * class never calls RefreshVisibility itself, so the shown state is only as current as the last
 * outside call; Awake starts the button hidden. A click rechecks the conditions before handing
 * both colbs to the controller's StartProduction.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Кнопка «Запустить селекцию» под столами.
    /// Активна только когда на каждом из двух ColbSelectable выбран монстр и вариация гена.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class LabSelectionStartButton : MonoBehaviour
    {
        [SerializeField] private ColbSelectable _leftColb;
        [SerializeField] private ColbSelectable _rightColb;
        [SerializeField] private LabSelectionController _selection;
        [SerializeField] private RectTransform _root;
        [SerializeField] private Button _button;
        [SerializeField] private Text _label;
        [Tooltip("Чёрная панель «Результат уже открыт: …» (DOTween).")]
        [SerializeField] private LabAlreadyOpenedPanel _alreadyOpenedPanel;

        public bool IsVisible => _root != null && _root.gameObject.activeSelf;

        private void OnValidate()
        {
            // Editor-time autofill picks colbs by object name, taking the first one found whose
            // name contains "Left" or "Right". Assigned fields are never overwritten.
            if (_leftColb == null || _rightColb == null)
            {
                var all = FindObjectsByType<ColbSelectable>(FindObjectsSortMode.None);
                for (var i = 0; i < all.Length; i++)
                {
                    if (all[i] == null) continue;
                    var n = all[i].gameObject.name;
                    if (_leftColb == null && n.Contains("Left")) _leftColb = all[i];
                    if (_rightColb == null && n.Contains("Right")) _rightColb = all[i];
                }
            }

            if (_selection == null) _selection = FindFirstObjectByType<LabSelectionController>();

            // The button and a child named "Label" are taken from the root only when those fields
            // are empty.
            if (_root != null)
            {
                if (_button == null) _button = _root.GetComponent<Button>();
                if (_label == null)
                {
                    var t = _root.Find("Label");
                    if (t != null) _label = t.GetComponent<Text>();
                }
            }
        }

        private void Awake()
        {
            if (_selection == null) _selection = FindFirstObjectByType<LabSelectionController>();
            if (_root != null && _button == null) _button = _root.GetComponent<Button>();

            if (_button != null)
            {
                // Clearing all listeners drops any inspector-set handlers, so a click runs only
                // OnStartClicked.
                _button.onClick.RemoveAllListeners();
                _button.onClick.AddListener(OnStartClicked);
            }

            // The default caption is applied only when the label text is blank, so a caption set
            // in the scene is kept.
            if (_label != null && string.IsNullOrWhiteSpace(_label.text))
                _label.text = "Запустить селекцию";

            // The button starts hidden until the first RefreshVisibility.
            ForceHide();
        }

        private void OnDestroy()
        {
            if (_button != null) _button.onClick.RemoveListener(OnStartClicked);
        }

        public void RefreshVisibility()
        {
            // Without a controller, labOpen and resultReady are false, so the button never shows.
            var labOpen = _selection != null && _selection.IsLabUiActive;
            var editLocked = _selection != null && _selection.IsGeneEditLocked;
            var ready = _leftColb != null && _rightColb != null
                && _leftColb.IsReadyForSelection && _rightColb.IsReadyForSelection;
            var resultReady = _selection != null && _selection.IsResultReady;
            var predictedOpened = _selection != null && _selection.IsPredictedResultAlreadyOpened;

            // Both colbs ready with an already-opened predicted result gives show = true,
            // interactable = false, and the panel visible.
            var show = labOpen && !editLocked && ready && resultReady;

            if (_root != null) _root.gameObject.SetActive(show);
            if (_button != null) _button.interactable = show && !predictedOpened;
            RefreshAlreadyOpenedMessage(show && predictedOpened);
        }

        public void ForceHide()
        {
            if (_root != null) _root.gameObject.SetActive(false);
            if (_button != null) _button.interactable = false;
            // The panel is hidden immediately here rather than through its animated Hide.
            _alreadyOpenedPanel?.ForceHideImmediate();
        }

        private void RefreshAlreadyOpenedMessage(bool show)
        {
            if (_alreadyOpenedPanel == null) return;
            // The panel text uses the monster's DisplayName, or its asset name when that is blank.
            // In every other case the panel is hidden.
            if (show && _selection != null && _selection.PredictedResultMonster != null)
            {
                var name = _selection.PredictedResultMonster.DisplayName;
                if (string.IsNullOrWhiteSpace(name)) name = _selection.PredictedResultMonster.name;
                _alreadyOpenedPanel.Show("Результат уже открыт: " + name);
            }
            else
                _alreadyOpenedPanel.Hide();
        }

        private void OnStartClicked()
        {
            // The guards are repeated because state can change after the last refresh while the
            // button still looks active. Each failing guard returns silently.
            if (_leftColb == null || _rightColb == null) return;
            if (!_leftColb.IsReadyForSelection || !_rightColb.IsReadyForSelection) return;
            if (_selection != null && _selection.IsGeneEditLocked) return;
            if (_selection != null && !_selection.CanStartSelection) return;

            Debug.Log(
                $"[Lab] Селекция: {_leftColb.AssignedMonster.DisplayName}/{_leftColb.SelectedGene} + " +
                $"{_rightColb.AssignedMonster.DisplayName}/{_rightColb.SelectedGene}",
                this);

            _selection?.StartProduction(_leftColb, _rightColb);
        }
    }
}
