/*
 * Keeps the cradle panel in step with the current selection: each selection change shows the panel
 * for a selected CradleView's cradle together with the game's production system, and hides it for
 * anything else, including null. Subscribing in OnEnable and unsubscribing in OnDisable pairs the
 * handler with the component's active time.
 */
using UnityEngine;

namespace Landenia
{
    public class CradleMenuController : MonoBehaviour
    {
        [SerializeField] private GameManager _gameManager;
        [SerializeField] private SelectionController _selectionController;
        [SerializeField] private CradleMenuView _cradleView;

        private void OnEnable()
        {
            _selectionController.SelectionChanged += OnSelectionChanged;
            // Applies the current selection at once, since it may have changed while this
            // component was disabled.
            OnSelectionChanged(_selectionController.Selected);
        }
        
        private void OnDisable()
        {
            _selectionController.SelectionChanged -= OnSelectionChanged;
        }

        private void OnSelectionChanged(IInteractable interactable)
        {
            if (interactable is CradleView cradleView)
            {
                _cradleView.ShowPanel(cradleView.Cradle, _gameManager.ProductionSystem);
                return;
            }

            _cradleView.HidePanel();
        }
    }
}
