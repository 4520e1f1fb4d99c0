// Stand-in for the engine's API: perspective cameras projecting through their transform (no real engine here).
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public static Camera main
        {
            get
            {
                foreach (Camera cam in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (cam.isActiveAndEnabled && cam.gameObject.tag == "MainCamera")
                        return cam;
                return null;
            }
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float aspect = (float)Screen.width / Screen.height;
            var local = new Vector3((position.x / Screen.width * 2f - 1f) * h * aspect, (position.y / Screen.height * 2f - 1f) * h, 1f);
            // The ray starts at the camera's position here, while Unity starts it on the near clip
            // plane.
            return new Ray(transform.position, transform.rotation * local.normalized);
        }
    }
}
