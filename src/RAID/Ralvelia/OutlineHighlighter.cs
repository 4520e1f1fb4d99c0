/*
 * Turns an outline on or off for a set of renderers by adding or removing the outline bits in each
 * renderer's rendering layer mask. Awake fills in any missing renderers and mask, caches each
 * renderer's mask without the outline bits, and then clears the highlight. SetHighlighted writes
 * the cached base mask, with or without the outline bits, and OnDisable clears the highlight.
 */
using UnityEngine;

namespace RAID.Ralvelia
{
    /// <summary>Обводка через отдельный слой рендеринга (rendering layer mask).</summary>
    [DisallowMultipleComponent]
    public sealed class OutlineHighlighter : MonoBehaviour
    {
        private const uint DefaultOutlineLayer = 2u;
        private const uint DefaultBaseLayer = 1u;

        [SerializeField] private Renderer[] _renderers;
        [SerializeField] private RenderingLayerMask _outlineMask;

        /// <summary>
        /// Holds one entry per renderer, in the same order as _renderers, with the outline bits
        /// removed; CacheBaseMasks never stores zero here.
        /// </summary>
        private uint[] _baseMasks;

        private void Awake()
        {
            // If no renderers are assigned, every child renderer is collected, inactive ones
            // included. An unset mask gets the default outline value, and OnValidate applies the
            // same defaults in the editor.
            if (_renderers == null || _renderers.Length == 0)
                _renderers = GetComponentsInChildren<Renderer>(true);
            if (_outlineMask.value == 0u)
                _outlineMask = DefaultOutlineLayer;
            CacheBaseMasks();
            SetHighlighted(false);
        }

        private void OnDisable() => SetHighlighted(false);

        private void OnValidate()
        {
            if (_renderers == null || _renderers.Length == 0)
                _renderers = GetComponentsInChildren<Renderer>(true);
            if (_outlineMask.value == 0u)
                _outlineMask = DefaultOutlineLayer;
        }

        public void SetHighlighted(bool highlighted)
        {
            if (_renderers == null)
                return;
            // The cache is rebuilt when the renderer array is replaced by one of a different
            // length, and reused when the length is the same.
            if (_baseMasks == null || _baseMasks.Length != _renderers.Length)
                CacheBaseMasks();

            var outline = _outlineMask.value;
            for (var i = 0; i < _renderers.Length; i++)
            {
                var r = _renderers[i];
                if (r == null)
                    continue;
                var baseMask = _baseMasks != null && i < _baseMasks.Length
                    ? _baseMasks[i]
                    : r.renderingLayerMask & ~outline;
                // For example, a base of 1 with an outline of 2 gives a mask of 3 when highlighted
                // and 1 when not.
                r.renderingLayerMask = highlighted ? baseMask | outline : baseMask & ~outline;
            }
        }

        private void CacheBaseMasks()
        {
            if (_renderers == null)
            {
                _baseMasks = null;
                return;
            }

            var outline = _outlineMask.value != 0 ? _outlineMask.value : DefaultOutlineLayer;
            _baseMasks = new uint[_renderers.Length];
            for (var i = 0; i < _renderers.Length; i++)
            {
                if (_renderers[i] == null)
                {
                    _baseMasks[i] = DefaultBaseLayer;
                    continue;
                }

                _baseMasks[i] = _renderers[i].renderingLayerMask & ~outline;
                // A renderer whose mask held only outline bits would be left with mask 0 when
                // unhighlighted, so 1 is cached instead. For example, mask 2 with outline 2 caches
                // 1.
                if (_baseMasks[i] == 0u)
                    _baseMasks[i] = DefaultBaseLayer;
            }
        }
    }
}
