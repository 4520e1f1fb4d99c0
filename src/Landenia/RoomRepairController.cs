using UnityEngine;

namespace Landenia
{
    /// <summary>
    /// Shows the repair confirmation when a room is selected and repairs it on confirm. The service
    /// may arrive after OnEnable, in which case Initialize opens the panel.
    /// </summary>
    public class RoomRepairController : MonoBehaviour
    {
        [SerializeField]
        private SelectionController _selectionController;
        [SerializeField]
        private RoomRepairView _roomRepairView;

        private RoomRepairService _roomRepairService;
        
        private Room _currentRoom;

        private void OnEnable()
        {
            _selectionController.SelectionChanged += OnSelectionChanged;

            // Before Initialize there is no service to ask CanRepair, so the panel stays hidden
            // instead of throwing in OnSelectionChanged.
            if (_roomRepairService == null)
            {
                _roomRepairView.Hide();
                return;
            }

            OnSelectionChanged(_selectionController.Selected);
        }

        private void OnDisable()
        {
            _selectionController.SelectionChanged -= OnSelectionChanged;

            _currentRoom = null;
            _roomRepairView.Hide();
        }

        public void Initialize(RoomRepairService roomRepairService)
        {
            _roomRepairService = roomRepairService;

            // Catches up on a selection made before the service existed; while the component is
            // disabled, OnEnable handles this instead.
            if (isActiveAndEnabled)
            {
                OnSelectionChanged(_selectionController.Selected);
            }
        }

        private void Awake()
        {
            _roomRepairView.ConfirmButton.onClick.AddListener(OnConfirmClicked);
            _roomRepairView.CancelButton.onClick.AddListener(OnCancelClicked);
        }

        private void OnDestroy()
        {
            _roomRepairView.ConfirmButton.onClick.RemoveListener(OnConfirmClicked);
            _roomRepairView.CancelButton.onClick.RemoveListener(OnCancelClicked);
        }

        /// <summary>
        /// Any selection that is not a RoomView, including null, hides the panel and forgets the
        /// room; so does a selection made before Initialize, which opens the panel later.
        /// </summary>
        private void OnSelectionChanged(IInteractable interactable)
        {
            if (interactable is RoomView roomView && _roomRepairService != null)
            {
                _currentRoom = roomView.Room;
                _roomRepairView.Show(_currentRoom);
                // Affordability is only checked at the moment the panel opens, so it is checked
                // again in TryRepair on confirm.
                _roomRepairView.ConfirmButton.interactable = _roomRepairService.CanRepair(_currentRoom);
                return;
            }

            _currentRoom = null;
            _roomRepairView.Hide();
        }

        private void OnConfirmClicked()
        {
            if (_roomRepairService == null)
                return;
            
            if (_currentRoom == null)
                return;

            if (_roomRepairService.TryRepair(_currentRoom))
            {
                // Clearing the selection fires SelectionChanged(null), which hides the panel
                // through OnSelectionChanged.
                _selectionController.ClearSelection();
            }
        }

        private void OnCancelClicked()
        {
            _selectionController.ClearSelection();
        }
    }
}
