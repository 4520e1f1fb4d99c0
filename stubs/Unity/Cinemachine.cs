// Stand-in for the engine's API: a follow camera placed in LateUpdate (no real engine here).
using UnityEngine;

namespace Unity.Cinemachine.TargetTracking
{
    public enum BindingMode { LockToTargetWithWorldUp }

    public struct TrackerSettings
    {
        public BindingMode BindingMode;
        public Vector3 PositionDamping;
    }
}

namespace Unity.Cinemachine
{
    using Unity.Cinemachine.TargetTracking;

    public sealed class CinemachineFollow : MonoBehaviour
    {
        public Vector3 FollowOffset;
        public TrackerSettings TrackerSettings;
    }

    public sealed class CinemachineHardLookAt : MonoBehaviour { }

    // On the main camera: the camera takes the pose of the active CinemachineCamera.
    public sealed class CinemachineBrain : MonoBehaviour { }

    public sealed class CinemachineCamera : MonoBehaviour
    {
        public Transform Follow;
        public Transform LookAt;

        // No damping: the camera sits at the target plus the offset turned by the target's yaw, looking at the target.
        private void LateUpdate()
        {
            if (Follow == null)
                return;
            var follow = GetComponent<CinemachineFollow>();
            Vector3 offset = follow != null ? follow.FollowOffset : Vector3.zero;
            Vector3 pos = Follow.position + Quaternion.Euler(0f, Follow.eulerAngles.y, 0f) * offset;
            Transform target = LookAt != null ? LookAt : Follow;
            Vector3 look = target.position - pos;
            Quaternion rot = look.sqrMagnitude > 1e-8f ? Quaternion.LookRotation(look) : transform.rotation;
            transform.position = pos;
            transform.rotation = rot;

            Camera cam = Camera.main;
            if (cam != null && cam.gameObject != gameObject && cam.GetComponent<CinemachineBrain>() != null)
            {
                cam.transform.position = pos;
                cam.transform.rotation = rot;
            }
        }
    }
}
