/*
 * Scene object for a cradle that always allows interaction and outlines itself while hovered.
 * Initialize lazily creates the Cradle model from serialized data.
 */
using UnityEngine;

namespace Landenia
{
    public class CradleView : MonoBehaviour, IInteractable
    {
        [SerializeField] private CradleData _data;
        [SerializeField] private OutlineHighlighter _outliner;

        public Cradle Cradle { get; private set; }
        public bool CanInteract => true;

        private void OnValidate()
        {
            // OnValidate runs in the editor, so the highlighter on the same GameObject is picked
            // up without manual assignment.
            _outliner = GetComponent<OutlineHighlighter>();
        }

        public void Initialize()
        {
            // GameManager calls Initialize both at startup and after placement; this check keeps
            // the first Cradle instead of creating a second one.
            if (Cradle == null)
                Cradle = new Cradle(_data);
        }

        public void OnHoverEnter()
        {
            _outliner.SetHighlighted(true);
        }

        public void OnHoverExit()
        {
            _outliner.SetHighlighted(false);
        }
    }
}
