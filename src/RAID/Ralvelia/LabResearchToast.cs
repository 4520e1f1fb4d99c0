/*
 * Shows a one-line notification that slides in from an offset, holds, then slides back and fades
 * out. Its resting position is read once from the RectTransform's anchored position and kept, so
 * later moves are ignored until RecacheRestPosition is called. Each ShowMessage kills the running
 * sequence and restarts it from the hidden position, so a newer message replaces an older one. The
 * show, hold and hide steps are chained through OnComplete callbacks on one tween target, so
 * killing that target stops whichever step is running. Helper methods only build message text and
 * pass it to ShowMessage.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RAID.Ralvelia.Tweening;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Всплывающее уведомление справа: выезд из-за экрана, пауза, обратный выезд.
    /// Позиция покоя берётся из RectTransform в сцене; анимируется anchoredPosition
    /// и прозрачность CanvasGroup. Текст — в _label или дочернем объекте Label.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class LabResearchToast : MonoBehaviour
    {
        [Header("Animation")]
        [Tooltip("Смещение скрытого состояния относительно твоей позиции в сцене (обычно вправо за экран).")]
        [SerializeField] private Vector2 _hiddenOffset = new Vector2(280f, 0f);
        [SerializeField] private float _showDuration = 0.4f;
        [SerializeField] private float _holdDuration = 2.2f;
        [SerializeField] private float _hideDuration = 0.35f;
        [SerializeField] private Ease _showEase = Ease.OutCubic;
        [SerializeField] private Ease _hideEase = Ease.InOutSine;

        [SerializeField] private RectTransform _root;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private Text _label;

        private Vector2 _restPosition;
        private bool _restCached;
        private object _tweenTarget;

        private void Awake()
        {
            // "==" also sees an empty inspector slot or a destroyed object as null, so both are
            // filled.
            if (_root == null) _root = GetComponent<RectTransform>();
            if (_canvasGroup == null) _canvasGroup = GetComponent<CanvasGroup>();
            if (_label == null)
            {
                var t = transform.Find("Label");
                if (t != null) _label = t.GetComponent<Text>();
            }

            // Cached before ForceHideImmediate, which only moves the toast when a rest position is
            // known; the offset is then added to the scene position, not to an already hidden one.
            CacheRestPosition();
            _tweenTarget = _root != null ? _root : this;
            ForceHideImmediate();
        }

        private void OnDestroy()
        {
            KillTween();
        }

        public void ShowResearchCompleted(string monsterName)
        {
            // A blank name falls back to a default word rather than an empty slot in the message.
            string name = string.IsNullOrWhiteSpace(monsterName) ? "новый вид" : monsterName;
            ShowMessage($"Исследование завершено: {name}");
        }

        public void ShowSpecialOrderArrived(string customerName)
        {
            string name = string.IsNullOrWhiteSpace(customerName) ? "заказчик" : customerName;
            ShowMessage($"Новый особый заказ: {name}");
        }

        /// <summary>
        /// Несколько заказов в одном тике — одно уведомление, чтобы не мигать тостом
        /// на каждом имени. Один заказ — тот же текст «Новый особый заказ: X».
        /// </summary>
        public void ShowSpecialOrdersArrived(IReadOnlyList<string> customerNames)
        {
            if (customerNames == null || customerNames.Count == 0) return;
            if (customerNames.Count == 1)
            {
                ShowSpecialOrderArrived(customerNames[0]);
                return;
            }

            // Three names give one message with count 3 and the names joined by commas.
            string joined = string.Join(", ", customerNames);
            ShowMessage($"Новые особые заказы ({customerNames.Count}): {joined}");
        }

        public void ShowSpecialOrderDeadlineSoon(string customerName)
        {
            string name = string.IsNullOrWhiteSpace(customerName) ? "заказчик" : customerName;
            ShowMessage($"Особый заказ скоро закончится: {name}");
        }

        public void ShowSpecialOrderCompleted(string reportOrCustomer)
        {
            string text = string.IsNullOrWhiteSpace(reportOrCustomer)
                ? "Особый заказ выполнен."
                : reportOrCustomer;
            ShowMessage(text);
        }

        public void ShowSpecialOrderFailed(string reportOrCustomer)
        {
            string text = string.IsNullOrWhiteSpace(reportOrCustomer)
                ? "Особый заказ провален."
                : reportOrCustomer;
            ShowMessage(text);
        }

        /// <summary>Подсказка после закрытия дня: можно открыть БР.</summary>
        public void ShowDailyReportReady()
        {
            ShowMessage("Дневной отчёт готов.");
        }

        public void ShowMessage(string message)
        {
            if (_root == null) _root = GetComponent<RectTransform>();
            if (_root == null) return;

            // Activates this object and every inactive parent; a hidden ancestor would otherwise
            // keep the toast invisible.
            EnsureActiveInHierarchy();
            CacheRestPosition();

            if (_label != null)
            {
                _label.text = string.IsNullOrWhiteSpace(message) ? "..." : message;
            }

            // Stops any earlier sequence, so a new message restarts from hidden instead of mixing
            // two tweens.
            KillTween();
            _tweenTarget = _root;

            Vector2 shown = _restPosition;
            Vector2 hidden = _restPosition + _hiddenOffset;
            // Durations are floored so a zero inspector value still gives a short visible
            // animation.
            float showDur = Mathf.Max(0.05f, _showDuration);
            float holdDur = Mathf.Max(0.01f, _holdDuration);
            float hideDur = Mathf.Max(0.05f, _hideDuration);

            // Start state is set before the first tween frame, so the toast never flashes at its
            // rest position.
            SetPos(hidden);
            SetAlpha(0f);

            DOTween.To(t =>
            {
                // With rest (-20, 100) and offset (280, 0), hidden is (260, 100); at t = 0.5 the
                // toast is at (120, 100) with alpha 0.5. LerpUnclamped lets an ease that goes past
                // 1 overshoot.
                SetPos(Vector2.LerpUnclamped(hidden, shown, t));
                SetAlpha(t);
            }, showDur, _showEase, _tweenTarget).OnComplete(() =>
            {
                // Держим «на месте», потом уезжаем.
                DOTween.To(_ => { /* пауза */ }, holdDur, Ease.Linear, _tweenTarget).OnComplete(() =>
                {
                    DOTween.To(t =>
                    {
                        SetPos(Vector2.LerpUnclamped(shown, hidden, t));
                        SetAlpha(1f - t);
                    }, hideDur, _hideEase, _tweenTarget).OnComplete(ForceHideImmediate);
                });
            });
        }

        private void CacheRestPosition()
        {
            if (_root == null) return;
            // Caches only once; a later call will not overwrite the rest position with a hidden or
            // mid-tween position.
            if (!_restCached)
            {
                _restPosition = _root.anchoredPosition;
                _restCached = true;
            }
        }

        /// <summary>
        /// Если макет UI пересобрали после первого Awake, вызовите один раз.
        /// Обычно не нужно.
        /// </summary>
        public void RecacheRestPosition()
        {
            if (_root == null) return;
            _restPosition = _root.anchoredPosition;
            _restCached = true;
        }

        private void EnsureActiveInHierarchy()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                // Only activeSelf is changed; objects that are already active are left alone.
                if (!t.gameObject.activeSelf) t.gameObject.SetActive(true);
            }
        }

        private void SetPos(Vector2 pos)
        {
            if (_root != null) _root.anchoredPosition = pos;
        }

        private void SetAlpha(float a)
        {
            if (_canvasGroup != null) _canvasGroup.alpha = a;
        }

        private void KillTween()
        {
            // Kills under the stored target and under _root, since the target falls back to this
            // component when no RectTransform was found in Awake.
            if (_tweenTarget != null)
            {
                DOTween.Kill(_tweenTarget);
            }
            if (_root != null)
            {
                DOTween.Kill(_root);
            }
        }

        private void ForceHideImmediate()
        {
            // Without a cached rest position only the alpha is reset.
            if (_restCached)
            {
                SetPos(_restPosition + _hiddenOffset);
            }
            SetAlpha(0f);
            if (_canvasGroup != null)
            {
                // Once hidden, the toast stops blocking clicks and ignores input.
                _canvasGroup.blocksRaycasts = false;
                _canvasGroup.interactable = false;
            }
        }
    }
}
