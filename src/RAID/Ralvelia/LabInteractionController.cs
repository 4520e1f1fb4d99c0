/*
 * Drives pointer interaction in the lab room through three modes. In World, it raycasts the mouse
 * against a layer mask for LabInteractable objects, keeps one of them hovered and, on a left
 * click, asks the strategy camera to fly to that lab (Focusing). When the flight reports
 * completion, control goes to LabSelectionController.Open. If no LabSelectionController is set,
 * the strategy camera is locked and this class enters LabSelection itself, where it raycasts for
 * ColbSelectable objects and reports choices through a caller-supplied callback. Landenia world
 * camera and selection are suppressed when focusing starts and restored by ExitLabSelectionMode or
 * OnDisable, and a PlacementController event pauses all pointer handling while placement runs.
 */
using System;
using Landenia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Controls the room view:
    /// default mode (clickable lab objects) and lab-selection mode (clickable Colb objects only).
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class LabInteractionController : MonoBehaviour
    {
        /// <summary>
        /// OnFocusCompleted leaves the mode at Focusing when it hands over to
        /// LabSelectionController.Open. Here the mode only moves on from Focusing through
        /// EnterLabSelectionMode or ExitLabSelectionMode.
        /// </summary>
        private enum Mode
        {
            World,
            Focusing,
            LabSelection
        }

        [SerializeField]
        private Camera _camera;
        [SerializeField]
        private StrategyCameraController _cameraController;
        [SerializeField]
        private LabSelectionController _selectionController;
        [Tooltip("Мир Landenia: cradle/placed items. В Lab selection отключаем.")]
        [SerializeField]
        private CameraController _worldCameraController;
        [SerializeField]
        private SelectionController _worldSelection;
        [Tooltip("Во время стройки выбор объектов отключается. Если пусто — ищется в сцене.")]
        [SerializeField]
        private PlacementController _placementController;
        /// <summary>
        /// Used by both the lab raycast and the Colb raycast. A value of 0 counts as unset and is
        /// replaced by the "Clickable" layer mask.
        /// </summary>
        [SerializeField]
        private LayerMask _layerMask;
        /// <summary>
        /// Passed to FocusOnLabFront. OnValidate clamps it to at least 0.05 s.
        /// </summary>
        [SerializeField]
        private float _focusDuration = 0.85f;
        /// <summary>
        /// Passed to FocusOnLabFront. OnValidate clamps it to at least 1 unit.
        /// </summary>
        [SerializeField]
        private float _focusDistance = 7.5f;

        private Mode _mode = Mode.World;
        private LabInteractable _hoveredLab;
        private ColbSelectable _hoveredColb;
        private ColbSelectable _selectedColb;
        /// <summary>
        /// Gets the current selection on EnterLabSelectionMode, the picked Colb on a click, and
        /// null whenever a click or a hover clears the selection.
        /// </summary>
        private Action<ColbSelectable> _onColbSelected;
        /// <summary>
        /// Mirrors placement activity; while true, Update returns before any raycast.
        /// </summary>
        private bool _interactionsBlocked;
        /// <summary>
        /// The last state applied to the world controllers, so SetWorldInteractionsSuppressed acts
        /// only on real changes.
        /// </summary>
        private bool _worldInteractionsSuppressed;
        /// <summary>
        /// Kept so that lifting suppression does not re-enable the world camera while a placement
        /// is still running.
        /// </summary>
        private bool _placementActive;

        public ColbSelectable SelectedColb => _selectedColb;

        private void OnValidate()
        {
            // OnValidate runs in the editor; Awake repeats these lookups so they are also made at
            // runtime.
            if (_camera == null)
            {
                _camera = Camera.main;
            }

            if (_cameraController == null)
            {
                _cameraController = FindFirstObjectByType<StrategyCameraController>();
            }

            if (_selectionController == null)
            {
                _selectionController = FindFirstObjectByType<LabSelectionController>();
            }

            if (_worldCameraController == null)
            {
                _worldCameraController = FindFirstObjectByType<CameraController>();
            }

            if (_worldSelection == null)
            {
                _worldSelection = FindFirstObjectByType<SelectionController>();
            }

            if (_placementController == null)
            {
                _placementController = FindFirstObjectByType<PlacementController>();
            }

            // Zero means no layer was chosen in the Inspector.
            if (_layerMask.value == 0)
            {
                _layerMask = LayerMask.GetMask("Clickable");
            }

            _focusDuration = Mathf.Max(0.05f, _focusDuration);
            _focusDistance = Mathf.Max(1f, _focusDistance);
        }

        private void Awake()
        {
            if (_camera == null)
            {
                _camera = Camera.main;
            }

            if (_cameraController == null)
            {
                _cameraController = FindFirstObjectByType<StrategyCameraController>();
            }

            if (_selectionController == null)
            {
                _selectionController = FindFirstObjectByType<LabSelectionController>();
            }

            if (_worldCameraController == null)
            {
                _worldCameraController = FindFirstObjectByType<CameraController>();
            }

            if (_worldSelection == null)
            {
                _worldSelection = FindFirstObjectByType<SelectionController>();
            }

            if (_placementController == null)
            {
                _placementController = FindFirstObjectByType<PlacementController>();
            }

            if (_layerMask.value == 0)
            {
                _layerMask = LayerMask.GetMask("Clickable");
            }
        }

        /// <summary>
        /// Repeats the lookup in case Awake found no PlacementController; the same instance is
        /// unsubscribed in OnDisable, so enable/disable cycles stay balanced.
        /// </summary>
        private void OnEnable()
        {
            if (_placementController == null)
            {
                _placementController = FindFirstObjectByType<PlacementController>();
            }

            if (_placementController != null)
            {
                _placementController.PlacementActiveChanged += OnPlacementActiveChanged;
            }
        }

        private void OnDisable()
        {
            if (_placementController != null)
            {
                _placementController.PlacementActiveChanged -= OnPlacementActiveChanged;
            }

            // Clearing through the setters sends OnHoverExit to whatever was hovered, so no
            // highlight survives the disable.
            ClearWorldHover();
            ClearColbHover();
            ClearSelection();
            // Without a LabSelectionController, OnFocusCompleted locked the strategy camera.
            if (_mode == Mode.LabSelection && _selectionController == null)
            {
                _cameraController?.SetInputLocked(false);
            }

            // This runs before _placementActive is reset, so if placement was active the world
            // camera stays non-interactive.
            SetWorldInteractionsSuppressed(false);
            _interactionsBlocked = false;
            _placementActive = false;
            _mode = Mode.World;
        }

        /// <summary>
        /// Ending placement does not restore hovers; the next Update raycasts again. It also does
        /// not re-enable the world camera, which only SetWorldInteractionsSuppressed(false) does.
        /// </summary>
        private void OnPlacementActiveChanged(bool isPlacementActive)
        {
            _placementActive = isPlacementActive;
            _interactionsBlocked = isPlacementActive;
            if (!isPlacementActive)
            {
                return;
            }

            ClearWorldHover();
            ClearColbHover();
        }

        private void Update()
        {
            if (_interactionsBlocked || _camera == null || Mouse.current == null)
            {
                return;
            }

            // Computed once per frame; each mode decides what a pointer over UI means.
            bool overUi = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();

            switch (_mode)
            {
                case Mode.World:
                    UpdateWorldMode(overUi);
                    break;
                // During the camera flight no hover is allowed, even if the pointer crosses a lab.
                case Mode.Focusing:
                    ClearWorldHover();
                    ClearColbHover();
                    break;
                case Mode.LabSelection:
                    UpdateLabSelectionMode(overUi);
                    break;
            }
        }

        /// <summary>
        /// Invokes the callback at once with the current selection so the caller starts in sync.
        /// After ExitLabSelectionMode or OnDisable that value is null.
        /// </summary>
        public void EnterLabSelectionMode(Action<ColbSelectable> onColbSelected)
        {
            ClearWorldHover();
            SetWorldInteractionsSuppressed(true);
            _onColbSelected = onColbSelected;
            _mode = Mode.LabSelection;
            _onColbSelected?.Invoke(_selectedColb);
        }

        /// <summary>
        /// Only the fallback path, with no LabSelectionController, locked the strategy camera, so
        /// only that path unlocks it here.
        /// </summary>
        public void ExitLabSelectionMode()
        {
            ClearColbHover();
            ClearSelection();
            _onColbSelected = null;
            if (_mode == Mode.LabSelection && _selectionController == null)
            {
                _cameraController?.SetInputLocked(false);
            }

            _mode = Mode.World;
            // Sweeps every Colb in the scene, not only the one this class selected, before world
            // interaction is restored.
            ForceClearAllColbOutlines();
            SetWorldInteractionsSuppressed(false);
        }

        /// <summary>Снять голубой outline со всех Колб (даже если кто-то меня обошёл).</summary>
        public static void ForceClearAllColbOutlines()
        {
            // A scene-wide search on each call; the overload without a FindObjectsInactive
            // argument skips inactive objects.
            ColbSelectable[] all = FindObjectsByType<ColbSelectable>(FindObjectsSortMode.None);
            for (int i = 0; i < all.Length; i++)
            {
                all[i]?.ForceClearOutline();
            }
        }

        /// <summary>
        /// A pointer over UI drops the hover. A click starts focusing only when a lab is under the
        /// pointer and a strategy camera exists; otherwise the click does nothing here.
        /// </summary>
        private void UpdateWorldMode(bool overUi)
        {
            if (overUi)
            {
                ClearWorldHover();
                return;
            }

            LabInteractable lab = RaycastLab();
            SetHoveredLab(lab);

            if (Mouse.current.leftButton.wasPressedThisFrame && lab != null && _cameraController != null)
            {
                // The mode changes before FocusOnLabFront so that a completion callback fired at
                // any point sees Focusing.
                _mode = Mode.Focusing;
                ClearWorldHover();
                SetWorldInteractionsSuppressed(true);
                _cameraController.FocusOnLabFront(
                    lab,
                    _focusDistance,
                    _focusDuration,
                    OnFocusCompleted);
            }
        }

        /// <summary>
        /// Suppressing clears the world selection and turns off world camera interaction. Lifting
        /// it turns the camera back on only while no placement is active.
        /// </summary>
        private void SetWorldInteractionsSuppressed(bool suppressed)
        {
            if (_worldInteractionsSuppressed == suppressed)
            {
                return;
            }

            _worldInteractionsSuppressed = suppressed;
            if (suppressed)
            {
                _worldSelection?.ClearSelection();
                _worldCameraController?.SetInteractionState(false);
                return;
            }

            if (!_placementActive)
            {
                _worldCameraController?.SetInteractionState(true);
            }
        }

        /// <summary>
        /// The guard drops a stale completion, for example one arriving after ExitLabSelectionMode
        /// or OnDisable has already reset the mode to World.
        /// </summary>
        private void OnFocusCompleted()
        {
            if (_mode != Mode.Focusing)
            {
                return;
            }

            if (_selectionController != null)
            {
                _selectionController.Open();
                return;
            }

            _cameraController?.SetInputLocked(true);

            EnterLabSelectionMode(null);
        }

        /// <summary>
        /// Unlike World mode, a pointer over UI keeps the current Colb hover. A click on empty
        /// space clears the selection and reports null.
        /// </summary>
        private void UpdateLabSelectionMode(bool overUi)
        {
            if (overUi)
            {
                return;
            }

            ColbSelectable colb = RaycastColb();
            SetHoveredColb(colb);

            if (!Mouse.current.leftButton.wasPressedThisFrame)
            {
                return;
            }

            if (colb != null)
            {
                SelectColb(colb);
            }
            else
            {
                ClearSelection();
                _onColbSelected?.Invoke(null);
            }
        }

        /// <summary>
        /// Physics.Raycast returns only the nearest hit. If that collider has no LabInteractable
        /// among its parents, the result is null even when a lab lies behind it.
        /// </summary>
        private LabInteractable RaycastLab()
        {
            Ray ray = _camera.ScreenPointToRay(Mouse.current.position.ReadValue());
            if (!Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, _layerMask))
            {
                return null;
            }

            return hit.collider.GetComponentInParent<LabInteractable>();
        }

        private ColbSelectable RaycastColb()
        {
            Ray ray = _camera.ScreenPointToRay(Mouse.current.position.ReadValue());
            if (!Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, _layerMask))
            {
                return null;
            }

            return hit.collider.GetComponentInParent<ColbSelectable>();
        }

        /// <summary>
        /// The old object gets OnHoverExit before the new one gets OnHoverEnter; passing null only
        /// exits.
        /// </summary>
        private void SetHoveredLab(LabInteractable next)
        {
            if (_hoveredLab == next)
            {
                return;
            }

            _hoveredLab?.OnHoverExit();
            _hoveredLab = next;
            _hoveredLab?.OnHoverEnter();
        }

        private void ClearWorldHover()
        {
            SetHoveredLab(null);
        }

        /// <summary>
        /// Example: with Colb A selected, hovering Colb B clears A and reports null, while moving
        /// onto empty space (next is null) keeps A selected.
        /// </summary>
        private void SetHoveredColb(ColbSelectable next)
        {
            if (_hoveredColb == next)
            {
                return;
            }

            _hoveredColb?.OnHoverExit();
            _hoveredColb = next;
            _hoveredColb?.OnHoverEnter();

            // Чужой hover больше не должен «держать» выбор — отменяем его.
            if (_selectedColb != null && next != null && next != _selectedColb)
            {
                ClearSelection();
                _onColbSelected?.Invoke(null);
            }
        }

        private void ClearColbHover()
        {
            SetHoveredColb(null);
        }

        /// <summary>Снять hover и выбор.</summary>
        public void ClearCurrentSelection()
        {
            ClearColbHover();
            ClearSelection();
        }

        /// <summary>
        /// The callback fires on every click, even when the same Colb is clicked again.
        /// </summary>
        private void SelectColb(ColbSelectable colb)
        {
            if (_selectedColb != null && _selectedColb != colb)
            {
                _selectedColb.ForceClearOutline();
            }

            _selectedColb = colb;
            _selectedColb?.ForceClearOutline();
            _onColbSelected?.Invoke(_selectedColb);
        }

        /// <summary>
        /// Does not notify the callback; callers that must report the loss invoke it with null
        /// themselves.
        /// </summary>
        private void ClearSelection()
        {
            if (_selectedColb != null)
            {
                _selectedColb.ForceClearOutline();
                _selectedColb = null;
            }
        }
    }
}
