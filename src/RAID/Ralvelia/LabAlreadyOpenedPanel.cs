/*
 * Slides a message panel up from below the screen while fading it in, and back down while fading
 * it out. Awake records the panel's resting anchored position once, then hides it and deactivates
 * the GameObject. Show reactivates the panel, sets the text and tweens it from the rest position
 * plus _hiddenOffset up to the rest position, with alpha going from 0 to 1. Hide tweens from
 * wherever the panel is now back to the hidden spot, fading from the current alpha, and ends with
 * ForceHideImmediate. Every tween is registered under _tweenTarget, so KillTween can stop it
 * before a new tween starts or when the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using RAID.Ralvelia.Tweening;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Слайд «Результат уже открыт» в стиле 2D из низу экрана.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class LabAlreadyOpenedPanel : MonoBehaviour
    {
        [Header("Animation")]
        [SerializeField] private Vector2 _hiddenOffset = new Vector2(0f, -28f);
        /// <summary>
        /// Show and Hide both raise their duration to at least 0.05 seconds before tweening.
        /// </summary>
        [SerializeField] private float _showDuration = 0.35f;
        [SerializeField] private float _hideDuration = 0.25f;
        [SerializeField] private Ease _showEase = Ease.OutCubic;
        [SerializeField] private Ease _hideEase = Ease.InOutSine;

        [SerializeField] private RectTransform _root;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private Text _label;

        private Vector2 _restPosition;
        private bool _restCached;
        private bool _isShown;
        private object _tweenTarget;

        public bool IsShown => _isShown;

        private void Awake()
        {
            if (_root == null)
                _root = GetComponent<RectTransform>();
            if (_canvasGroup == null)
                _canvasGroup = GetComponent<CanvasGroup>();

            if (_label == null)
            {
                Transform labelT = transform.Find("Label");
                if (labelT != null)
                    _label = labelT.GetComponent<Text>();
            }

            CacheRestPosition();
            // Set before ForceHideImmediate, so that its KillTween has a key to stop.
            _tweenTarget = _root != null ? _root : this;
            // Every panel starts hidden, with its GameObject deactivated, whatever state it was
            // saved in.
            ForceHideImmediate();
        }

        private void OnDestroy()
        {
            KillTween();
        }

        public void Show(string message)
        {
            if (_root == null)
                _root = GetComponent<RectTransform>();
            if (_root == null)
                return;

            EnsureActiveInHierarchy();
            CacheRestPosition();

            if (_label != null)
                _label.text = string.IsNullOrWhiteSpace(message) ? "Результат уже открыт" : message;

            // A second Show while the panel is shown only replaces the text and snaps to the final
            // pose, without replaying the slide.
            if (_isShown)
            {
                SetPos(_restPosition);
                SetAlpha(1f);
                return;
            }

            _isShown = true;
            KillTween();
            _tweenTarget = _root;

            Vector2 shown = _restPosition;
            Vector2 hidden = _restPosition + _hiddenOffset;
            float dur = Mathf.Max(0.05f, _showDuration);

            // Стартовое состояние сразу (до первого кадра твина), чтобы не мигал жёсткий Show.
            SetPos(hidden);
            SetAlpha(0f);

            // The tween passes a progress value t to the callback. At t = 0 the panel is at the
            // hidden pose with alpha 0; at t = 1 it is at rest with alpha 1.
            DOTween.To(t =>
            {
                SetPos(Vector2.LerpUnclamped(hidden, shown, t));
                SetAlpha(t);
            }, dur, _showEase, _tweenTarget);
        }

        public void Hide()
        {
            // The panel is not shown and is already transparent, so there is nothing to animate.
            // The panel is still reset to the hidden pose and deactivated.
            if (!_isShown && (_canvasGroup == null || _canvasGroup.alpha <= 0.01f))
            {
                ForceHideImmediate();
                return;
            }

            if (_root == null)
                return;

            CacheRestPosition();
            KillTween();
            _tweenTarget = _root;

            _isShown = false;
            Vector2 hidden = _restPosition + _hiddenOffset;
            // Starting from the live position and alpha lets a Hide that interrupts a
            // half-finished Show reverse from where the panel is, without first jumping to the
            // rest pose.
            Vector2 shown = _root.anchoredPosition;

            float dur = Mathf.Max(0.05f, _hideDuration);
            float startAlpha = _canvasGroup != null ? _canvasGroup.alpha : 1f;

            // When the slide ends, ForceHideImmediate also turns off raycasts and interaction and
            // deactivates the GameObject.
            DOTween.To(t =>
            {
                SetPos(Vector2.LerpUnclamped(shown, hidden, t));
                SetAlpha(Mathf.Lerp(startAlpha, 0f, t));
            }, dur, _hideEase, _tweenTarget)
                .OnComplete(ForceHideImmediate);
        }

        public void ForceHideImmediate()
        {
            KillTween();
            _isShown = false;

            // Until a rest position is cached, the position is left alone, because rest plus
            // offset would otherwise be computed from a zero vector.
            if (_restCached)
                SetPos(_restPosition + _hiddenOffset);

            SetAlpha(0f);

            if (_canvasGroup != null)
            {
                _canvasGroup.blocksRaycasts = false;
                _canvasGroup.interactable = false;
            }

            if (gameObject.activeSelf)
                gameObject.SetActive(false);
        }

        private void CacheRestPosition()
        {
            if (_root == null)
                return;
            // Базовая позиция: куда выезжает вверх. Сохраняем только первый раз –
            // иначе _root.anchoredPosition уже укрыт на hidden, и Hide по-тихому закончит
            // скольжение с точки в точку, в итоге панель остаётся внизу экрана, но невидимой.
            if (!_restCached)
            {
                _restPosition = _root.anchoredPosition;
                _restCached = true;
            }
        }

        private void EnsureActiveInHierarchy()
        {
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);
            // The first activation of a panel that started inactive runs Awake, which hides it
            // again.
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);
        }

        private void SetPos(Vector2 pos)
        {
            if (_root != null)
                _root.anchoredPosition = pos;
        }

        private void SetAlpha(float a)
        {
            if (_canvasGroup != null)
                _canvasGroup.alpha = a;
        }

        private void KillTween()
        {
            // Both keys are killed because a tween may have been registered under either
            // _tweenTarget or _root.
            if (_tweenTarget != null)
                DOTween.Kill(_tweenTarget, false);
            if (_root != null)
                DOTween.Kill(_root, false);
        }
    }
}
