/*
 * Shows a context menu for a placed item at the screen position where it was right-clicked, and
 * routes the menu's buttons to selling or moving that item. A right-click from the camera
 * controller stores the item in CurrentItem and opens the menu, clamped inside its parent rect. A
 * left click, the start of placement, enabling, disabling or cancelling a sale all clear the item
 * and hide both panels. Sell swaps the menu for a confirmation panel, and confirming asks the sale
 * service, destroying the item's object only when the sale succeeds. Initialize must supply the
 * sale service before a sale is confirmed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Landenia
{
    public class PlaceItemMenuController : MonoBehaviour
    {
        [SerializeField]
        private CameraController _cameraController;
        [SerializeField]
        private SelectionController _selectionController;
        [SerializeField]
        private PlacementController _placementController;

        [SerializeField]
        private GameObject _placedItemMenuPanel;
        [SerializeField]
        private Button _sellButton;
        [SerializeField]
        private Button _moveButton;

        [SerializeField]
        private GameObject _saleConfirmationPanel;
        [SerializeField]
        private Button _confirmButton;
        [SerializeField]
        private Button _cancelButton;

        /// <summary>
        /// Added to the cursor's local point before clamping; with y growing upward in
        /// RectTransform space, (12, -12) puts the menu's pivot right of and below the cursor.
        /// </summary>
        [SerializeField]
        private Vector2 _menuOffset = new Vector2(12f, -12f);
        /// <summary>
        /// Gap kept between the menu's edges and its parent's edges when the position is clamped.
        /// </summary>
        [SerializeField, Min(0f)]
        private float _screenPadding = 8f;

        private PlacedItemSaleService _placedItemSaleService;
        /// <summary>
        /// Set by a right-click and reset to null by ClearCurrentItem; sale confirmation and move
        /// both act on whatever it holds at that moment.
        /// </summary>
        public PlacedItem CurrentItem { get; private set; }

        /// <summary>
        /// The menu panel's RectTransform; its parent, held in _menuBoundsRect, is both the space
        /// the cursor point is converted into and the area the menu is clamped to.
        /// </summary>
        private RectTransform _menuRect;
        private RectTransform _menuBoundsRect;
        
        /// <summary>
        /// Runs in the editor and fills empty references from the same GameObject;
        /// _placementController is not filled here.
        /// </summary>
        private void OnValidate()
        {
            if (_cameraController == null)
                _cameraController = GetComponent<CameraController>();
            
            if (_selectionController == null)
                _selectionController = GetComponent<SelectionController>();
        }

        private void OnEnable()
        {
            _cameraController.PlacedItemRightClicked += OnRightClicked;
            _cameraController.Clicked += OnLeftClicked;
            _placementController.PlacementActiveChanged += OnPlacementChanged;
            // Clearing on enable makes the component start with both panels hidden and no item.
            ClearCurrentItem();
        }

        private void OnDisable()
        {
            _cameraController.PlacedItemRightClicked -= OnRightClicked;
            _cameraController.Clicked -= OnLeftClicked;
            _placementController.PlacementActiveChanged -= OnPlacementChanged;
            ClearCurrentItem();
        }

        /// <summary>
        /// Removes the button listeners that Awake added.
        /// </summary>
        private void OnDestroy()
        {
            _sellButton.onClick.RemoveListener(OnSellButtonClicked);
            _moveButton.onClick.RemoveListener(OnMoveButtonClicked);
            _confirmButton.onClick.RemoveListener(OnConfirmSaleClicked);
            _cancelButton.onClick.RemoveListener(OnCancelSaleClicked);
        }

        /// <summary>
        /// The casts need the panel and its parent to be RectTransforms; otherwise they throw
        /// InvalidCastException. The listeners are added here, not in OnEnable, so disable and
        /// enable cycles do not stack duplicates.
        /// </summary>
        private void Awake()
        {
            _menuRect = (RectTransform)_placedItemMenuPanel.transform;
            _menuBoundsRect = (RectTransform)_menuRect.parent;

            _sellButton.onClick.AddListener(OnSellButtonClicked);
            _moveButton.onClick.AddListener(OnMoveButtonClicked);
            _confirmButton.onClick.AddListener(OnConfirmSaleClicked);
            _cancelButton.onClick.AddListener(OnCancelSaleClicked);
        }

        public void Initialize(PlacedItemSaleService placedItemSaleService)
        {
            _placedItemSaleService = placedItemSaleService;
        }

        private void OnRightClicked(PlacedItem item, Vector2 screenPosition)
        {
            // A right-clicked item replaces any left-click selection.
            _selectionController.ClearSelection();
            // A sale confirmation still open for the previous item is closed, so confirming can
            // only sell the item it was opened for.
            _saleConfirmationPanel.SetActive(false);
            
            CurrentItem = item;
            // A null item closes the menu and leaves no current item.
            if (CurrentItem == null)
            {
                _placedItemMenuPanel.SetActive(false);
                return;
            }

            // Positioned before activation, so the panel never shows a frame at its old place.
            SetMenuPosition(screenPosition);

            _placedItemMenuPanel.SetActive(true);
        }
        
        /// <summary>
        /// The null camera passed to ScreenPointToLocalPointInRectangle is the form used for a
        /// Screen Space Overlay canvas. If the conversion fails, the menu keeps its previous
        /// position.
        /// </summary>
        private void SetMenuPosition(Vector2 screenPosition)
        {
            var result = RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _menuBoundsRect,
                screenPosition,
                null,
                out var localPoint
            );

            if (!result)
                return;

            localPoint += _menuOffset;

            var boundsRect = _menuBoundsRect.rect;
            var menuRect = _menuRect.rect;

            // Example: bounds xMin -400 and xMax 400, padding 8, menu rect xMin 0 and xMax 200
            // give minX = -400 + 8 - 0 = -392 and maxX = 400 - 8 - 200 = 192, so a cursor point at
            // 350 is pulled back to 192.
            var minX = boundsRect.xMin + _screenPadding - menuRect.xMin;
            var maxX = boundsRect.xMax - _screenPadding - menuRect.xMax;

            var minY = boundsRect.yMin + _screenPadding - menuRect.yMin;
            var maxY = boundsRect.yMax - _screenPadding - menuRect.yMax;

            localPoint.x = Mathf.Clamp(localPoint.x, minX, maxX);
            localPoint.y = Mathf.Clamp(localPoint.y, minY, maxY);

            _menuRect.anchoredPosition = localPoint;
        }

        /// <summary>
        /// The clicked target is ignored, so any left click closes the menu and the confirmation.
        /// </summary>
        private void OnLeftClicked(IInteractable interactable)
        {
            ClearCurrentItem();
        }

        private void ClearCurrentItem()
        {
            CurrentItem = null;
            _placedItemMenuPanel.SetActive(false);
            _saleConfirmationPanel.SetActive(false);
        }

        /// <summary>
        /// Only entering placement clears the menu; leaving placement changes nothing.
        /// </summary>
        private void OnPlacementChanged(bool state)
        {
            if (state)
                ClearCurrentItem();
        }

        /// <summary>
        /// CurrentItem is kept so the confirmation knows what to sell.
        /// </summary>
        private void OnSellButtonClicked()
        {
            _placedItemMenuPanel.SetActive(false);
            _saleConfirmationPanel.SetActive(true);
        }

        /// <summary>
        /// The item is copied to a local because ClearCurrentItem nulls CurrentItem before Destroy
        /// runs. If TrySell refuses, the confirmation stays open and nothing is cleared.
        /// </summary>
        private void OnConfirmSaleClicked()
        {
            var currentItem = CurrentItem;

            if (!_placedItemSaleService.TrySell(currentItem))
                return;

            ClearCurrentItem();
            Destroy(currentItem.gameObject);
        }

        /// <summary>
        /// The menu is not hidden here; it closes through OnPlacementChanged when the move switches
        /// placement on from idle.
        /// </summary>
        private void OnMoveButtonClicked()
        {
            _placementController.StartMove(CurrentItem);
        }

        /// <summary>
        /// Cancelling closes both panels and forgets the item rather than returning to the menu.
        /// </summary>
        private void OnCancelSaleClicked()
        {
            ClearCurrentItem();
        }
    }
}
