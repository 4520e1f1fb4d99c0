/*
 * Makes a placed item hoverable and clickable as an IInteractable, toggling an outline on hover.
 * It exposes the PlacedItem so click handlers can reach the item's data and placement.
 */
using UnityEngine;

namespace Landenia
{
    public class PlacedItemView : MonoBehaviour, IInteractable
    {
        [SerializeField]
        private PlacedItem _placedItem;

        [SerializeField]
        private OutlineHighlighter _outlineHighlighter;

        public PlacedItem PlacedItem => _placedItem;

        /// <summary>
        /// Always interactable, unlike RoomView, which depends on its room.
        /// </summary>
        public bool CanInteract => true;

        /// <summary>
        /// Runs in the editor and fills empty references from the same GameObject.
        /// </summary>
        private void OnValidate()
        {
            if (_placedItem == null)
                _placedItem = GetComponent<PlacedItem>();

            if (_outlineHighlighter == null)
                _outlineHighlighter = GetComponent<OutlineHighlighter>();
        }

        public void OnHoverEnter()
        {
            _outlineHighlighter.SetHighlighted(true);
        }

        public void OnHoverExit()
        {
            _outlineHighlighter.SetHighlighted(false);
        }
    }
}
