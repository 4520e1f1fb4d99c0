/*
 * Turns the mouse position into world interaction each frame: a ray from the camera is cast
 * against the configured layers, the nearest IInteractable on the hit collider gets hover enter
 * and exit calls, and button presses are raised as events for other components to handle. Hover
 * state lives in one field and changes only through SetHovered, so each exit follows its earlier
 * enter. SetInteractionState switches the whole loop off and on.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Landenia
{
    public class CameraController : MonoBehaviour
    {
        [SerializeField] private InputActionReference _leftMouseButton;
        [SerializeField] private InputActionReference _rightMouseButton;
        
        [SerializeField] private Camera _camera;
        [SerializeField] private LayerMask _layerMask;

        private IInteractable _currentInteractable;
        private bool _canInteractWithObjects = true;

        public event Action<IInteractable> Clicked;
        public event Action<PlacedItem, Vector2> PlacedItemRightClicked;

        /// <summary>
        /// Runs in the editor and fills an empty camera slot with the scene's main camera.
        /// </summary>
        private void OnValidate()
        {
            if (_camera == null)
                _camera = Camera.main;
        }
        
        private void Awake()
        {
            // A mask value of 0 selects no layers and every raycast would miss, so it falls back
            // to the layer named Clickable.
            if (_layerMask.value == 0)
                _layerMask = LayerMask.GetMask("Clickable");
        }
        
        private void OnDisable()
        {
            SetHovered(null);
        }
        
        private void Update()
        {
            if (!_canInteractWithObjects)
                return;
            
            if (_camera == null || Mouse.current == null)
                return;

            // Over UI the hover is cleared and clicks are skipped, so presses on panels do not
            // also reach objects behind them.
            if (EventSystem.current.IsPointerOverGameObject())
            {
                SetHovered(null);
                return;
            }

            Vector2 mousePosition = Mouse.current.position.ReadValue();
            Ray ray = _camera.ScreenPointToRay(mousePosition);
            IInteractable nextInteractable = null;
            PlacedItem nextPlacedItem = null;

            if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, _layerMask))
            {
                // GetComponentInParent also checks the collider's own object, so a child collider
                // reports the component found on itself or its nearest ancestor.
                nextInteractable = hit.collider.GetComponentInParent<IInteractable>();
                nextPlacedItem = hit.collider.GetComponentInParent<PlacedItem>();
            }
            
            // An interactable that refuses interaction is treated like empty space: no hover, and
            // a left click reports null.
            if (nextInteractable != null && !nextInteractable.CanInteract)
                nextInteractable = null;
            
            SetHovered(nextInteractable);

            if (_leftMouseButton.action.WasPressedThisFrame())
            {
                // Fires on every left press, with null when nothing interactable is under the
                // cursor.
                Clicked?.Invoke(nextInteractable);
            }

            if (_rightMouseButton.action.WasPressedThisFrame())
            {
                // Right click ignores CanInteract and passes the screen position in pixels; the
                // item is null on a miss.
                PlacedItemRightClicked?.Invoke(nextPlacedItem, mousePosition);
            }
        }

        public void SetInteractionState(bool state)
        {
            if (_canInteractWithObjects == state)
                return;

            _canInteractWithObjects = state;
            // Disabling drops the hover at once; re-enabling waits for the next Update to pick a
            // target.
            if (!_canInteractWithObjects)
                SetHovered(null);
        }

        private void SetHovered(IInteractable nextInteractable)
        {
            // Returns early on the same target so enter and exit fire only when the hovered object
            // changes, not every frame.
            if (_currentInteractable == nextInteractable)
                return;
            
            _currentInteractable?.OnHoverExit();
            _currentInteractable = nextInteractable;
            _currentInteractable?.OnHoverEnter();
        }
    }
}
