// Stand-in for the engine's API: the UI event system (no real engine here).
namespace UnityEngine.EventSystems
{
    public sealed class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; internal set; }

        private void OnEnable() => current = this;

        private void OnDisable()
        {
            if (current == this)
                current = null;
        }

        public bool IsPointerOverGameObject() => EngineHost.RaycastUi(InputSystem.Mouse.current.position.ReadValue()) != null;
    }
}
