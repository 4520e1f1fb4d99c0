/*
 * Scene object for a room. It builds the Room model in Awake from the serialized data and initial
 * access state, outlines itself on hover, and allows interaction only while the room can be
 * repaired.
 */
using UnityEngine;

namespace Landenia
{
    public class RoomView : MonoBehaviour, IInteractable
    {
        [SerializeField]
        private RoomData _roomData;
        [SerializeField]
        private RoomAccessState _initialAccessState;
        
        [SerializeField] 
        private OutlineHighlighter _outlineHighlighter;

        public RoomData RoomData => _roomData;
        public Room Room { get; private set; }
        /// <summary>
        /// False before Awake has created Room and whenever the room reports it cannot be repaired.
        /// </summary>
        public bool CanInteract => Room != null && Room.CanRepair;

        private void OnValidate()
        {
            if (_outlineHighlighter == null)
                _outlineHighlighter = GetComponent<OutlineHighlighter>();
        }

        /// <summary>
        /// Room is created here, so other components should read it only after this Awake has run.
        /// </summary>
        private void Awake()
        {
            Room = new Room(_roomData, _initialAccessState);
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
