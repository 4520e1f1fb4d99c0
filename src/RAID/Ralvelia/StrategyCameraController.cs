/*
 * Drives an RTS-style camera rig: this object's transform is the Cinemachine follow target, and
 * each frame keyboard, screen-edge and mouse input become yaw, tilt, pan and zoom. Pan moves the
 * rig on XZ inside optional bounds, while zoom and tilt change only the distance and unit
 * direction that ApplyZoom multiplies into the CinemachineFollow offset. The focus methods animate
 * position, yaw, distance and direction through one tween and lock input; only ExitFocusPullBack,
 * SetInputLocked or disabling the component unlocks it. While placement is active, middle-mouse
 * orbit and tilt are ignored but keyboard yaw still works.
 */
using Landenia;
using RAID.Ralvelia.Tweening;
using System;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;

namespace RAID.Ralvelia
{
    [DisallowMultipleComponent]
    public sealed class StrategyCameraController : MonoBehaviour
    {
        [Header("Cinemachine")]
        [SerializeField] private CinemachineCamera _virtualCamera;
        /// <summary>
        /// Starting offset from the rig: its length sets the starting zoom distance and its
        /// direction the starting angle; the default is about 16.97 units at 45 degrees.
        /// </summary>
        [SerializeField] private Vector3 _followOffset = new(0f, 12f, -12f);
        [Tooltip("Для RTS лучше 0: damping + HardLookAt даёт подёргивание.")]
        [SerializeField] private float _positionDamping = 0f;
        [SerializeField] private bool _invertMouseRotate = false;
        [SerializeField] private bool _invertMouseTilt = false;

        [Header("Pan")]
        [SerializeField] private float _panSpeed = 20f;
        [SerializeField] private float _edgeSizePixels = 25f;
        [SerializeField] private bool _enableEdgeScroll = true;

        [Header("Zoom")]
        [SerializeField] private float _zoomSpeed = 24f;
        [SerializeField] private float _minDistance = 6f;
        [SerializeField] private float _maxDistance = 40f;

        [Header("Rotate")]
        [SerializeField] private float _keyboardRotateSpeed = 90f;
        /// <summary>
        /// Degrees of yaw per pixel of mouse movement in a frame, not scaled by frame time, unlike
        /// the keyboard speed in degrees per second.
        /// </summary>
        [SerializeField] private float _mouseRotateSpeed = 0.2f;

        [Header("Tilt (MMB)")]
        [SerializeField] private float _mouseTiltSpeed = 0.15f;
        [Tooltip("Угол возвышения камеры над горизонтом (градусы).")]
        [SerializeField] private float _minTiltAngle = 20f;
        [SerializeField] private float _maxTiltAngle = 80f;

        [Header("Placement")]
        [Tooltip("Во время стройки вращение/наклон СКМ отключаются. Если пусто — ищется в сцене.")]
        [SerializeField] private PlacementController _placementController;

        [Header("Bounds (XZ)")]
        [Tooltip("Если задан — зона берётся из world bounds коллайдера (например MapBoundaries).")]
        [SerializeField] private Collider _boundsCollider;
        /// <summary>
        /// Used only when no bounds collider is assigned; the X of these vectors clamps world X and
        /// their Y clamps world Z.
        /// </summary>
        [SerializeField] private bool _useManualBounds;
        [SerializeField] private Vector2 _boundsMin = new(-50f, -50f);
        [SerializeField] private Vector2 _boundsMax = new(50f, 50f);

        [Header("Focus")]
        [SerializeField] private Ease _focusEase = Ease.InOutSine;
        [Tooltip("Смещение камеры относительно CameraTarget в режиме Lab (низкий ракурс как на референсе).")]
        [SerializeField] private Vector3 _labFocusOffset = new(0f, 3.1f, -7.2f);

        private CinemachineFollow _follow;
        /// <summary>
        /// Current zoom distance, kept within the min and max distance wherever it is set.
        /// </summary>
        private float _distance;
        /// <summary>
        /// Unit direction from rig to camera, multiplied by _distance to form the follow offset;
        /// tilt changes its elevation and focus tweens slerp it.
        /// </summary>
        private Vector3 _offsetDir;
        /// <summary>
        /// Normalized starting direction captured in Awake and restored by ExitFocusPullBack.
        /// </summary>
        private Vector3 _defaultOffsetDir;
        /// <summary>
        /// Set while focus animations run and by SetInputLocked; while true, Update ignores all
        /// input.
        /// </summary>
        private bool _inputLocked;
        private bool _middleMouseOrbitBlocked;

        public bool IsInputLocked => _inputLocked;

        /// <summary>
        /// Cinemachine setup must come first because ApplyZoom does nothing while _follow is null.
        /// With the default offset the starting distance is 16.97, already inside 6..40.
        /// </summary>
        private void Awake()
        {
            EnsureCinemachineSetup();
            _defaultOffsetDir = SafeDir(_followOffset, new Vector3(0f, 0.7f, -0.7f));
            _offsetDir = _defaultOffsetDir;
            _distance = Mathf.Clamp(_followOffset.magnitude, _minDistance, _maxDistance);
            ApplyZoom();
        }

        /// <summary>
        /// Subscribes so placement mode can block middle-mouse orbit; a controller found in the
        /// scene here stays cached for the unsubscribe in OnDisable.
        /// </summary>
        private void OnEnable()
        {
            if (_placementController == null)
                _placementController = FindFirstObjectByType<PlacementController>();

            if (_placementController != null)
                _placementController.PlacementActiveChanged += OnPlacementActiveChanged;
        }

        /// <summary>
        /// Stops any running focus tween and clears both flags, so re-enabling never starts with
        /// input locked or orbit blocked by stale state.
        /// </summary>
        private void OnDisable()
        {
            if (_placementController != null)
                _placementController.PlacementActiveChanged -= OnPlacementActiveChanged;

            DOTween.Kill(transform, false);
            _inputLocked = false;
            _middleMouseOrbitBlocked = false;
        }

        public void SetInputLocked(bool locked)
        {
            _inputLocked = locked;
        }

        private void OnPlacementActiveChanged(bool isPlacementActive)
        {
            _middleMouseOrbitBlocked = isPlacementActive;
        }

        /// <summary>
        /// Moves the rig to the lab's look point and turns it to face opposite the lab's front, so
        /// the offset's negative Z puts the camera on the lab's front side looking at it. distance
        /// is used only when _labFocusOffset is no longer than 0.5; the default offset gives about
        /// 7.84, kept because it lies within 6..40. A null lab returns without calling onComplete,
        /// and input stays locked after the tween ends.
        /// </summary>
        public void FocusOnLabFront(LabInteractable lab, float distance, float duration, Action onComplete = null)
        {
            if (lab == null)
                return;

            Vector3 targetPos = lab.LookPoint;
            Vector3 labForward = lab.FrontDirection;
            labForward.y = 0f;

            // A vertical or zero front direction leaves nothing after flattening, so world forward
            // is used instead of handing LookRotation a zero vector.
            if (labForward.sqrMagnitude < 0.0001f)
                labForward = Vector3.forward;

            labForward.Normalize();

            Quaternion targetYaw = Quaternion.LookRotation(-labForward, Vector3.up);
            Vector3 clampedPos = ClampToBounds(targetPos);

            Vector3 offsetDir = SafeDir(_labFocusOffset, new Vector3(0f, 0.4f, -0.9f));
            float offsetLen = _labFocusOffset.magnitude;
            float targetDist = offsetLen >= 0.5f ? offsetLen : distance;
            float clampedDist = Mathf.Clamp(targetDist > 0.5f ? targetDist : distance, _minDistance, _maxDistance);

            AnimateFocus(clampedPos, targetYaw, clampedDist, offsetDir, duration, onComplete);
        }

        /// <summary>Плавно разворачивает камеру фронтом к лаборатории (без зума и панорамирования).</summary>
        public void AlignToLabFront(LabInteractable lab, float duration = 0.35f, Action onComplete = null)
        {
            // A missing lab still invokes the callback, so the caller's sequence continues.
            if (lab == null)
            {
                onComplete?.Invoke();
                return;
            }

            Vector3 labForward = lab.FrontDirection;
            labForward.y = 0f;

            if (labForward.sqrMagnitude < 0.0001f)
                labForward = Vector3.forward;

            labForward.Normalize();

            Quaternion targetYaw = Quaternion.LookRotation(-labForward, Vector3.up);
            // Position and distance stay as they are; only yaw and offset direction animate, with
            // the current direction as fallback if the lab offset is near zero.
            Vector3 offsetDir = SafeDir(_labFocusOffset, _offsetDir);

            AnimateFocus(transform.position, targetYaw, _distance, offsetDir, duration, onComplete);
        }

        public void ExitFocusPullBack(float duration, Action onComplete = null)
        {
            // After Awake the default direction has unit length, so this takes the follow offset's
            // length, clamped: 16.97 for the default offset.
            float pullbackDist = Mathf.Clamp(_defaultOffsetDir.magnitude > 0.1f ? _followOffset.magnitude : _distance + 12f, _minDistance, _maxDistance);
            // Raises the rig 2.5 units and clamps it to the XZ bounds again; the current yaw is
            // kept.
            Vector3 pos = ClampToBounds(transform.position + Vector3.up * 2.5f);
            Quaternion yaw = transform.rotation;

            // This completion is what unlocks input, so a focus started by the other methods stays
            // locked until this runs or SetInputLocked(false) is called.
            AnimateFocus(pos, yaw, pullbackDist, _defaultOffsetDir, duration, () =>
            {
                _inputLocked = false;
                onComplete?.Invoke();
            });
        }

        /// <summary>
        /// Shared animation for every focus move: cancels any earlier tween on this transform,
        /// locks input, captures the start values and interpolates all four of them with the
        /// configured ease.
        /// </summary>
        private void AnimateFocus(Vector3 targetPos, Quaternion targetYaw, float targetDistance, Vector3 targetOffsetDir, float duration, Action onComplete)
        {
            DOTween.Kill(transform, false);
            _inputLocked = true;

            Vector3 startPos = transform.position;
            Quaternion startRot = transform.rotation;
            float startDistance = _distance;
            Vector3 startDir = _offsetDir;
            float clampedDistance = Mathf.Clamp(targetDistance, _minDistance, _maxDistance);
            Vector3 endDir = SafeDir(targetOffsetDir, startDir);

            DOTween.To(t =>
            {
                // Unclamped interpolation lets an overshooting ease carry values slightly past the
                // target instead of flattening at it.
                transform.position = Vector3.LerpUnclamped(startPos, targetPos, t);
                transform.rotation = Quaternion.SlerpUnclamped(startRot, targetYaw, t);
                _distance = Mathf.LerpUnclamped(startDistance, clampedDistance, t);
                _offsetDir = Vector3.SlerpUnclamped(startDir, endDir, t).normalized;
                ApplyZoom();
            }, Mathf.Max(0.05f, duration), _focusEase, transform).OnComplete(() =>
            {
                // Snaps to the exact target values, since eased steps and per-frame normalization
                // may not land on them precisely.
                _distance = clampedDistance;
                _offsetDir = endDir;
                ApplyZoom();
                onComplete?.Invoke();
            });
        }

        /// <summary>
        /// Keeps inspector values usable: minimum distance at least 0.5, maximum not below it, tilt
        /// limits within 5..85 and 5..89 with max not below min; for example min 30 with max 10
        /// becomes max 30.
        /// </summary>
        private void OnValidate()
        {
            _minDistance = Mathf.Max(0.5f, _minDistance);
            _maxDistance = Mathf.Max(_minDistance, _maxDistance);
            _edgeSizePixels = Mathf.Max(1f, _edgeSizePixels);
            _minTiltAngle = Mathf.Clamp(_minTiltAngle, 5f, 85f);
            _maxTiltAngle = Mathf.Clamp(Mathf.Max(_minTiltAngle, _maxTiltAngle), 5f, 89f);

            // Restores the default offsets when either is near zero, because no direction could be
            // derived from it.
            if (_followOffset.sqrMagnitude < 0.0001f)
                _followOffset = new Vector3(0f, 12f, -12f);

            if (_labFocusOffset.sqrMagnitude < 0.0001f)
                _labFocusOffset = new Vector3(0f, 3.1f, -7.2f);
        }

        private void Update()
        {
            // Skipped entirely while a focus tween or a caller holds the lock, or when no keyboard
            // or mouse is present.
            if (_inputLocked || Keyboard.current == null || Mouse.current == null)
                return;

            ApplyRotation();

            Vector2 panInput = ReadKeyboardPan() + ReadEdgePan();
            // Keyboard and edge input are added and then limited to length 1: W with the cursor at
            // the top edge gives (0, 2), reduced to (0, 1), and a diagonal (1, 1) becomes about
            // (0.71, 0.71).
            if (panInput.sqrMagnitude > 1f) panInput.Normalize();
            if (panInput.sqrMagnitude > 0.0001f) ApplyPan(panInput);

            float scrollY = Mouse.current.scroll.ReadValue().y;
            if (Mathf.Abs(scrollY) > 0.01f)
            {
                // Scroll is divided by 120, so a reading of 120 at zoom speed 24 moves 24 units;
                // scrolling up shrinks the distance and zooms in.
                float wheelSteps = scrollY / 120f;
                _distance = Mathf.Clamp(_distance - wheelSteps * _zoomSpeed, _minDistance, _maxDistance);
                ApplyZoom();
            }
        }

        /// <summary>
        /// Q adds and E subtracts the keyboard speed in degrees per second, and mouse deltas are
        /// added per frame; the sum is applied around world up so the rig never pitches or rolls.
        /// </summary>
        private void ApplyRotation()
        {
            float yawDelta = 0f;

            Keyboard keyboard = Keyboard.current;
            if (keyboard.qKey.isPressed) yawDelta += 1f;
            if (keyboard.eKey.isPressed) yawDelta -= 1f;

            if (Mathf.Abs(yawDelta) > 0.01f)
                yawDelta *= _keyboardRotateSpeed * Time.deltaTime;

            Mouse mouse = Mouse.current;
            if (!_middleMouseOrbitBlocked && mouse.middleButton.isPressed)
            {
                Vector2 mouseDelta = mouse.delta.ReadValue();
                float horizontalDelta = mouseDelta.x * _mouseRotateSpeed;
                if (_invertMouseRotate)
                    horizontalDelta = -horizontalDelta;

                yawDelta += horizontalDelta;

                float tiltDelta = mouseDelta.y * _mouseTiltSpeed;
                if (_invertMouseTilt)
                    tiltDelta = -tiltDelta;

                // Moving the mouse up gives a positive tilt delta that is negated here, lowering
                // the camera's elevation; the invert flag reverses this.
                if (Mathf.Abs(tiltDelta) > 0.0001f)
                    ApplyTilt(-tiltDelta);
            }

            if (Mathf.Abs(yawDelta) > 0.0001f)
                transform.Rotate(0f, yawDelta, 0f, Space.World);
        }

        /// <summary>
        /// Reads the current elevation from the Y of the unit offset direction, clamps the new
        /// angle to the tilt limits and rebuilds the direction on the same horizontal heading. The
        /// default direction (0, 0.707, -0.707) is 45 degrees; adding 50 would give 95, clamped to
        /// 80.
        /// </summary>
        private void ApplyTilt(float deltaDegrees)
        {
            float currentAngle = Mathf.Asin(Mathf.Clamp(_offsetDir.y, -1f, 1f)) * Mathf.Rad2Deg;
            float newAngle = Mathf.Clamp(currentAngle + deltaDegrees, _minTiltAngle, _maxTiltAngle);

            Vector3 horizontalDir = new(_offsetDir.x, 0f, _offsetDir.z);
            // A straight-up direction has no heading, so the camera falls back to viewing from
            // negative Z.
            if (horizontalDir.sqrMagnitude < 0.0001f)
                horizontalDir = Vector3.back;

            horizontalDir.Normalize();
            float angleRad = newAngle * Mathf.Deg2Rad;

            _offsetDir = (horizontalDir * Mathf.Cos(angleRad) + Vector3.up * Mathf.Sin(angleRad)).normalized;
            ApplyZoom();
        }

        private Vector2 ReadKeyboardPan()
        {
            Vector2 pan = Vector2.zero;
            Keyboard keyboard = Keyboard.current;

            if (keyboard.wKey.isPressed || keyboard.upArrowKey.isPressed) pan.y += 1f;
            if (keyboard.sKey.isPressed || keyboard.downArrowKey.isPressed) pan.y -= 1f;
            if (keyboard.aKey.isPressed || keyboard.leftArrowKey.isPressed) pan.x -= 1f;
            if (keyboard.dKey.isPressed || keyboard.rightArrowKey.isPressed) pan.x += 1f;

            return pan;
        }

        /// <summary>
        /// Returns a direction when the cursor is within _edgeSizePixels of a window edge, with
        /// both axes set in corners; a cursor outside the window gives zero so it does not keep
        /// scrolling.
        /// </summary>
        private Vector2 ReadEdgePan()
        {
            if (!_enableEdgeScroll)
                return Vector2.zero;

            Vector2 mousePos = Mouse.current.position.ReadValue();
            if (mousePos.x < 0f || mousePos.y < 0f || mousePos.x > Screen.width || mousePos.y > Screen.height)
                return Vector2.zero;

            Vector2 pan = Vector2.zero;
            if (mousePos.x <= _edgeSizePixels) pan.x -= 1f;
            if (mousePos.x >= Screen.width - _edgeSizePixels) pan.x += 1f;
            if (mousePos.y <= _edgeSizePixels) pan.y -= 1f;
            if (mousePos.y >= Screen.height - _edgeSizePixels) pan.y += 1f;

            return pan;
        }

        /// <summary>
        /// Uses yaw only, so panning stays horizontal at _panSpeed units per second whatever the
        /// tilt, then clamps the result to the bounds.
        /// </summary>
        private void ApplyPan(Vector2 input)
        {
            float yaw = transform.eulerAngles.y;
            Quaternion yawRot = Quaternion.Euler(0f, yaw, 0f);
            Vector3 forward = yawRot * Vector3.forward;
            Vector3 right = yawRot * Vector3.right;

            Vector3 move = (forward * input.y + right * input.x) * (_panSpeed * Time.deltaTime);
            transform.position = ClampToBounds(transform.position + move);
        }

        /// <summary>
        /// A bounds collider takes priority over manual bounds; with neither, the position is
        /// returned unchanged, and height is never clamped.
        /// </summary>
        private Vector3 ClampToBounds(Vector3 pos)
        {
            if (_boundsCollider != null)
            {
                Bounds b = _boundsCollider.bounds;
                pos.x = Mathf.Clamp(pos.x, b.min.x, b.max.x);
                pos.z = Mathf.Clamp(pos.z, b.min.z, b.max.z);
                return pos;
            }

            if (_useManualBounds)
            {
                pos.x = Mathf.Clamp(pos.x, _boundsMin.x, _boundsMax.x);
                pos.z = Mathf.Clamp(pos.z, _boundsMin.y, _boundsMax.y);
            }

            return pos;
        }

        /// <summary>
        /// Writes the follow offset as direction times distance; if both the current direction and
        /// the follow offset are near zero, normalized (0, 0.7, -0.7) is used.
        /// </summary>
        private void ApplyZoom()
        {
            if (_follow == null)
                return;

            Vector3 dir = SafeDir(_offsetDir, SafeDir(_followOffset, new Vector3(0f, 0.7f, -0.7f)));
            _follow.FollowOffset = dir * _distance;
        }

        /// <summary>
        /// Normalizes value, or the fallback when value is shorter than 0.01; the result has unit
        /// length unless the fallback is also near zero.
        /// </summary>
        private static Vector3 SafeDir(Vector3 value, Vector3 fallback)
        {
            if (value.sqrMagnitude < 0.0001f)
                return fallback.normalized;

            return value.normalized;
        }

        /// <summary>
        /// Also runnable from the inspector's context menu. Finds a camera if none is assigned,
        /// makes this transform its follow target, and adds CinemachineFollow and
        /// CinemachineHardLookAt when missing. The binding mode turns the offset with the rig's yaw
        /// only, which is why Q/E and mouse orbit swing the camera around the rig.
        /// </summary>
        [ContextMenu("Ensure Cinemachine Setup")]
        public void EnsureCinemachineSetup()
        {
            if (_virtualCamera == null)
                _virtualCamera = FindFirstObjectByType<CinemachineCamera>();

            if (_virtualCamera == null)
            {
                Debug.LogWarning("StrategyCameraController: CinemachineCamera не найден.", this);
                return;
            }

            _virtualCamera.Follow = transform;

            _follow = _virtualCamera.GetComponent<CinemachineFollow>();
            if (_follow == null)
                _follow = _virtualCamera.gameObject.AddComponent<CinemachineFollow>();

            _follow.FollowOffset = _followOffset;

            // The tracker settings are edited and then assigned back as a whole; damping applies
            // equally on all three axes.
            var settings = _follow.TrackerSettings;
            settings.BindingMode = Unity.Cinemachine.TargetTracking.BindingMode.LockToTargetWithWorldUp;
            settings.PositionDamping = Vector3.one * _positionDamping;
            _follow.TrackerSettings = settings;

            if (_virtualCamera.GetComponent<CinemachineHardLookAt>() == null)
                _virtualCamera.gameObject.AddComponent<CinemachineHardLookAt>();
        }
    }
}
