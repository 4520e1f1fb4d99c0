/*
 * Runs interactive placement each frame, either for buying a new item or for moving one already
 * placed. StartPlacement and StartMove spawn a ghost copy of the prefab with its colliders off and
 * switch the mode. Update then raycasts the pointer onto a build surface, works out the rotated
 * footprint and start cell, checks room, money and every cell, tints the ghost, and on a place
 * press either moves the item through the move service or instantiates a new one, occupies its
 * cells, pays and raises ItemPlaced. A successful move or a cancel returns to None, while new-item
 * mode stays active so several copies can be placed. Initialize must supply the economy and move
 * service before a mode is started.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Landenia
{
    public class PlacementController : MonoBehaviour
    {
        /// <summary>
        /// None means idle; Update does nothing in that mode.
        /// </summary>
        private enum PlacementMode
        {
            None,
            NewItem,
            MoveExistingItem,
        }
        
        [Header("Input action references")]
        [SerializeField]
        private InputActionReference _pointAction;
        [SerializeField]
        private InputActionReference _placeAction;
        [SerializeField]
        private InputActionReference _cancelAction;
        [SerializeField]
        private InputActionReference _rotateAction;

        [Header("Camera and layer settings")]
        [SerializeField]
        private Camera _camera;
        [SerializeField]
        private LayerMask _buildSurfaceMask;
        
        [Header("Placement materials")]
        [SerializeField]
        private Material _ghostValid;
        [SerializeField]
        private Material _ghostInvalid;
        
        /// <summary>
        /// Why the hovered placement is refused, written every frame of placement; None when it
        /// can be placed.
        /// </summary>
        [SerializeField]
        private PlacementInvalidReasons _invalidReason;
        private Economy _economy;

        private PlacedItemMoveService _moveService;
        
        /// <summary>
        /// Data the ghost and checks use; in move mode it is the moved item's Data.
        /// </summary>
        private PlaceableData _placeableData;

        /// <summary>
        /// Set by StartMove and cleared when the move ends or is cancelled; the item stays inactive
        /// in the meantime.
        /// </summary>
        private PlacedItem _movedItem;
        
        private GameObject _ghost;
        /// <summary>
        /// Cached so the valid or invalid material can be swapped every frame without searching the
        /// hierarchy.
        /// </summary>
        private Renderer[] _ghostRenderers;

        private PlacementMode _currentMode;
        /// <summary>
        /// Its integer value is used directly as the Y angle in degrees when the ghost and item are
        /// rotated.
        /// </summary>
        private PlacementRotation _currentRotation;
        public PlacementInvalidReasons PlacementInvalidReason => _invalidReason;
        
        public event Action<bool> PlacementActiveChanged;
        public event Action<PlacedItem> ItemPlaced;

        /// <summary>
        /// Runs in the editor and falls back to Camera.main when no camera is assigned.
        /// </summary>
        private void OnValidate()
        {
            if (_camera == null)
                _camera = Camera.main;
        }

        public void Initialize(Economy economy, PlacedItemMoveService placedItemMoveService)
        {
            _economy = economy;
                
            _moveService = placedItemMoveService;
        }

        private void Update()
        {
            if (_currentMode == PlacementMode.None)
                return;

            // Cancel is checked first, so a cancel and a place pressed in the same frame only
            // cancel.
            if (_cancelAction.action.WasPressedThisFrame())
            {
                CancelPlacement();
                return;
            }

            // Rotation is applied before the footprint is computed, so the new orientation is
            // checked and shown in the same frame.
            if (_rotateAction.action.WasPressedThisFrame())
            {
                RotateObject();
            }

            // With the pointer over UI or off any build surface, the ghost hides and the reason
            // becomes NoBuildSurface.
            if (!TryGetCellUnderPointer(out var roomGrid, out var cell))
            {
                _invalidReason = PlacementInvalidReasons.NoBuildSurface;
                _ghost.SetActive(false);
                return;
            }

            var footprint = GetCurrentFootprint(_placeableData.FootprintSize);
            var anchor = GetCurrentAnchor(_placeableData.FootprintSize, _placeableData.AnchorCell);

            // Example: footprint (3,2) with anchor (1,0) rotated 90 degrees becomes footprint
            // (2,3) and anchor (0,1). Hovering cell (5,5) gives start (5,4), which covers x 5 to 6
            // and y 4 to 6.
            var startCell = cell - anchor;

            // The moved item is passed to the grid checks in move mode and null for a new item.
            var movingItem = _currentMode == PlacementMode.MoveExistingItem ? _movedItem : null;

            var roomAccepted = roomGrid.CanAcceptItem(_placeableData, movingItem);
            // Money is checked only for new items, so moves cost nothing.
            var economyAccepted = _currentMode != PlacementMode.NewItem || _economy.Money >= _placeableData.Price;
            var canPlace = roomAccepted && economyAccepted;
            // An incompatible room is reported before a lack of money; an occupied cell found in
            // the loop below overwrites either.
            _invalidReason = !roomAccepted ? PlacementInvalidReasons.IncompatibleRoom
                : !economyAccepted ? PlacementInvalidReasons.NotEnoughMoney : PlacementInvalidReasons.None;

            // Every cell is visited even after one fails, so each gets its own green or red debug
            // ray in the Scene view.
            for (var x = 0; x < footprint.x; x++)
            {
                for (var y = 0; y < footprint.y; y++)
                {
                    var offset = new Vector2Int(x, y);

                    var currentCell = startCell + offset;

                    var available = _currentMode == PlacementMode.MoveExistingItem
                        ? roomGrid.IsCellAvailableFor(currentCell, _movedItem)
                        : roomGrid.IsCellAvailableFor(currentCell);

                    if (!available)
                    {
                        canPlace = false;
                        _invalidReason = PlacementInvalidReasons.Occupied;
                    }

                    var cellCenter = roomGrid.GetCellCenterWorld(currentCell);
                    var color = available ? Color.green : Color.red;

                    Debug.DrawRay(cellCenter, Vector3.up, color);
                }
            }

            // The ghost and the placed item sit at the hovered cell's centre, which is the anchor
            // cell, not at the footprint's centre.
            var hoveredCellWorldCenter = roomGrid.GetCellCenterWorld(cell);

            var frameColor = canPlace ? Color.green : Color.red;

            var baseMaterial = canPlace ? _ghostValid : _ghostInvalid;

            foreach (var ghostRenderer in _ghostRenderers)
                ghostRenderer.sharedMaterial = baseMaterial;

            Debug.DrawRay(hoveredCellWorldCenter, Vector3.up * 2f, frameColor);

            _ghost.SetActive(true);
            _ghost.transform.position = hoveredCellWorldCenter;

            var rotation = Quaternion.Euler(new Vector3(0, (int)_currentRotation, 0));

            _ghost.transform.rotation = rotation;

            // Placement happens only on the frame the place action is pressed.
            if (!_placeAction.action.WasPressedThisFrame())
                return;

            if (!canPlace)
                return;

            // TryMove re-validates and moves the cells; only after it succeeds is the transform
            // moved, the item shown again and the mode set back to None.
            if (_currentMode == PlacementMode.MoveExistingItem)
            {
                if (!_moveService.TryMove(_movedItem, roomGrid, startCell, footprint, _currentRotation))
                    return;

                _movedItem.transform.SetPositionAndRotation(hoveredCellWorldCenter, rotation);
                _movedItem.gameObject.SetActive(true);
                _ghost.SetActive(false);

                _movedItem = null;
                SetPlacementMode(PlacementMode.None);

                return;
            }

            // The object is created before its cells are taken because TryOccupyCells needs the
            // PlacedItem. It is destroyed if refused, and money is paid only after success. The
            // mode stays NewItem for further copies.
            var item = Instantiate(_placeableData.PlaceablePrefab, hoveredCellWorldCenter, rotation);
            var placedItem = item.GetComponent<PlacedItem>();

            placedItem.Initialize(_placeableData, roomGrid, startCell, footprint, _currentRotation);

            if (!roomGrid.TryOccupyCells(startCell, footprint, placedItem))
            {
                Destroy(item);
                return;
            }

            _economy.Pay(_placeableData.Price);
            ItemPlaced?.Invoke(placedItem);
        }
        
        /// <summary>
        /// Requests with null data, no prefab or a prefab without PlacedItem are ignored. An
        /// ongoing move is cancelled first, so the moved item reappears. The rotation is reset to
        /// 0.
        /// </summary>
        public void StartPlacement(PlaceableData placeableData)
        {
            if (placeableData == null || placeableData.PlaceablePrefab == null)
                return;

            if (!placeableData.PlaceablePrefab.TryGetComponent<PlacedItem>(out _))
                return;

            if (_currentMode == PlacementMode.MoveExistingItem)
                CancelPlacement();

            _movedItem = null;

            // Destroy takes effect at the end of the frame, so the old ghost is also hidden at
            // once.
            if (_ghost != null)
            {
                _ghost.SetActive(false);
                Destroy(_ghost);
            }

            _placeableData = placeableData;

            CreateGhost();

            _currentRotation = PlacementRotation.Degrees0;

            SetPlacementMode(PlacementMode.NewItem);
        }

        /// <summary>
        /// Keeps the item's current rotation and hides the original while the ghost is shown. The
        /// item's cells stay occupied until TryMove succeeds.
        /// </summary>
        public void StartMove(PlacedItem placedItem)
        {
            _movedItem = placedItem;
            _placeableData = _movedItem.Data;
            _currentRotation = _movedItem.Rotation;
            
            if (_ghost != null)
                Destroy(_ghost);

            CreateGhost();

            _movedItem.gameObject.SetActive(false);

            SetPlacementMode(PlacementMode.MoveExistingItem);
        }
        
        /// <summary>
        /// Colliders, including those on inactive children, are disabled so the ghost takes no part
        /// in physics or raycasts. The ghost starts hidden until Update finds a cell.
        /// </summary>
        private void CreateGhost()
        {
            _ghost = Instantiate(_placeableData.PlaceablePrefab);
            var colliders = _ghost.GetComponentsInChildren<Collider>(true);

            foreach (var col in colliders)
            {
                col.enabled = false;
            }

            _ghostRenderers = _ghost.GetComponentsInChildren<Renderer>();
            _ghost.SetActive(false);
        }

        /// <summary>
        /// Returns false without a camera, when the pointer is over UI or when the ray hits nothing
        /// on the build surface mask. The grid is taken from the hit collider's parents and
        /// converts the hit point to a cell.
        /// </summary>
        private bool TryGetCellUnderPointer(out RoomGrid roomGrid, out Vector2Int cell)
        {
            roomGrid = null;
            cell = default;

            if (_camera == null)
                return false;

            if (EventSystem.current.IsPointerOverGameObject())
                return false;

            Vector2 screenPoint = _pointAction.action.ReadValue<Vector2>();
            var ray = _camera.ScreenPointToRay(screenPoint);

            if (!Physics.Raycast(ray, out var hit, Mathf.Infinity, _buildSurfaceMask))
                return false;

            roomGrid = hit.collider.GetComponentInParent<RoomGrid>();
            return roomGrid.TryGetCell(hit.point, out cell);
        }

        /// <summary>
        /// Steps 90 degrees per press and wraps from 270 back to 0.
        /// </summary>
        private void RotateObject()
        {
            switch (_currentRotation)
            {
                case PlacementRotation.Degrees0:
                    _currentRotation = PlacementRotation.Degrees90;
                    break;
                case PlacementRotation.Degrees90:
                    _currentRotation = PlacementRotation.Degrees180;
                    break;
                case PlacementRotation.Degrees180:
                    _currentRotation = PlacementRotation.Degrees270;
                    break;
                case PlacementRotation.Degrees270:
                    _currentRotation = PlacementRotation.Degrees0;
                    break;
            }
        }

        /// <summary>
        /// At 90 and 270 degrees, width and depth swap; for example, (3,2) becomes (2,3).
        /// </summary>
        private Vector2Int GetCurrentFootprint(Vector2Int defaultFootprint)
        {
            if (_currentRotation is PlacementRotation.Degrees0 or PlacementRotation.Degrees180)
                return defaultFootprint;

            return new Vector2Int(defaultFootprint.y, defaultFootprint.x);
        }

        /// <summary>
        /// Maps the anchor into the rotated footprint. For footprint (3,2) and anchor (1,0), 180
        /// degrees gives (3-1-1, 2-1-0) = (1,1), and 270 degrees gives (2-1-0, 1) = (1,1).
        /// </summary>
        private Vector2Int GetCurrentAnchor(Vector2Int defaultFootprint, Vector2Int defaultAnchor)
        {
            switch (_currentRotation)
            {
                case PlacementRotation.Degrees90:
                    return new Vector2Int(
                        defaultAnchor.y,
                        defaultFootprint.x - 1 - defaultAnchor.x
                    );
                case PlacementRotation.Degrees180:
                    return new Vector2Int(
                        defaultFootprint.x - 1 - defaultAnchor.x,
                        defaultFootprint.y - 1 - defaultAnchor.y
                    );
                case PlacementRotation.Degrees270:
                    return new Vector2Int(
                        defaultFootprint.y - 1 - defaultAnchor.y,
                        defaultAnchor.x
                    );
                default:
                    return defaultAnchor;
            }
        }

        /// <summary>
        /// PlacementActiveChanged fires only when crossing between None and an active mode; a
        /// switch from NewItem to MoveExistingItem raises nothing.
        /// </summary>
        private void SetPlacementMode(PlacementMode state)
        {
            if (_currentMode == state)
                return;

            var oldState = _currentMode != PlacementMode.None;

            _currentMode = state;

            var newState = _currentMode != PlacementMode.None;

            if (oldState != newState)
                PlacementActiveChanged?.Invoke(newState);
        }

        /// <summary>
        /// A cancelled move only shows the item again, because its cells and transform were never
        /// changed during the move.
        /// </summary>
        private void CancelPlacement()
        {
            if (_currentMode == PlacementMode.MoveExistingItem)
            {
                _movedItem.gameObject.SetActive(true);
            }

            _ghost.SetActive(false);
            _movedItem = null;

            SetPlacementMode(PlacementMode.None);
        }
    }
}
