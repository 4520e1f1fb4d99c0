/*
 * Supplies a look point and a unit front direction for a lab object, both recomputed from the
 * current transform each time they are read. It also lights the attached outline while hovered.
 */
using UnityEngine;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Лабораторный предмет или зона «лицом к Lab» для fly-камеры.
    /// Для зоны задаётся точка взгляда и локальное направление «лица».
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(OutlineHighlighter))]
    public sealed class LabInteractable : MonoBehaviour
    {
        [SerializeField]
        private OutlineHighlighter _outline;

        [Tooltip("Локальное направление «лица» Lab (обычно forward).")]
        [SerializeField]
        private Vector3 _frontLocalDirection = Vector3.forward;

        [Tooltip("Смещение точки взгляда относительно центра Lab (world/local через useLocalLookOffset).")]
        [SerializeField]
        private Vector3 _lookOffset = new Vector3(0.25f, 8.15f, -0.2f);

        [SerializeField]
        private bool _lookOffsetIsLocal = true;

        public Vector3 LookPoint =>
            _lookOffsetIsLocal ? transform.TransformPoint(_lookOffset) : transform.position + _lookOffset;

        public Vector3 FrontDirection
        {
            get
            {
                // A zero local direction normalizes to zero; the length check catches this and
                // substitutes transform.forward, and the final normalize keeps the result at unit
                // length.
                Vector3 dir = transform.TransformDirection(_frontLocalDirection.normalized);
                if (dir.sqrMagnitude < 0.0001f)
                {
                    dir = transform.forward;
                }

                return dir.normalized;
            }
        }

        private void OnValidate()
        {
            if (_outline == null)
            {
                _outline = GetComponent<OutlineHighlighter>();
            }

            // Resets a zero direction in the editor; the getter also guards against it at runtime.
            if (_frontLocalDirection.sqrMagnitude < 0.0001f)
            {
                _frontLocalDirection = Vector3.forward;
            }
        }

        private void Awake()
        {
            if (_outline == null)
            {
                _outline = GetComponent<OutlineHighlighter>();
            }
        }

        public void OnHoverEnter()
        {
            // Hover drives the outline directly; there is no selected state to combine it with.
            _outline?.SetHighlighted(true);
        }

        public void OnHoverExit()
        {
            _outline?.SetHighlighted(false);
        }
    }
}
