/*
 * Tracks the single interactable selected by camera clicks and raises SelectionChanged only when
 * that selection actually changes. Clicking the same thing again does nothing. Disabling the
 * controller clears the selection and notifies listeners with null.
 */
using System;
using UnityEngine;

namespace Landenia
{
    public class SelectionController : MonoBehaviour
    {
        [SerializeField]
        private CameraController _cameraController;

        public IInteractable Selected { get; private set; }
        public event Action<IInteractable> SelectionChanged;

        private void OnEnable()
        {
            _cameraController.Clicked += ChangeSelection;
        }

        private void OnDisable()
        {
            _cameraController.Clicked -= ChangeSelection;
            // Clearing after unsubscribing makes listeners see null when the controller switches
            // off.
            ChangeSelection(null);
        }

        public void ClearSelection()
        {
            ChangeSelection(null);
        }

        /// <summary>
        /// Comparing with == on the interface is a reference comparison, so only a different object
        /// or null counts as a change.
        /// </summary>
        private void ChangeSelection(IInteractable interactable)
        {
            if (Selected == interactable)
                return;

            Selected = interactable;
            SelectionChanged?.Invoke(Selected);
        }
    }
}
