/*
 * Switches an outline on and off for a set of renderers by adding or removing the configured
 * rendering layers in each renderer's mask. Awake and OnDisable both clear the outline, so an
 * object starts unmarked and loses the outline when disabled.
 */
using UnityEngine;

namespace Landenia
{
    public class OutlineHighlighter : MonoBehaviour
    {
        
        [SerializeField] private Renderer[] _renderers;
        [SerializeField] private RenderingLayerMask _outlineMask;

        private void OnValidate()
        {
            
        }

        private void Awake()
        {
            SetHighlighted(false);
        }

        private void OnDisable()
        {
            SetHighlighted(false);
        }

        public void SetHighlighted(bool highlighted)
        {
            for (int i = 0; i < _renderers.Length; i++)
            {
                Renderer renderer = _renderers[i];
                // Empty slots in the renderer array are skipped rather than failing.
                if (renderer == null)
                    continue;
                
                // OR adds only the outline bits and AND NOT removes only them; a mask of 0b0001
                // with outline 0b0100 becomes 0b0101 and back, leaving other layers intact.
                if (highlighted)
                    renderer.renderingLayerMask |= _outlineMask.value;
                
                else
                    renderer.renderingLayerMask &= ~_outlineMask.value;
            }
        }
    }
}
