/*
 * Small tweening system built on coroutines: DOTween.To creates a Tween that registers itself and
 * runs on one shared TweenRunner object, feeding an eased 0-to-1 value into a setter each frame.
 * The static Active list records running tweens so Kill can stop or finish every tween tied to a
 * target. A tween leaves that list when it finishes, through Tween.Kill, or through DOTween.Kill.
 * The Transform extensions capture the start value at call time and interpolate toward the end
 * value using the tween as the target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RAID.Ralvelia.Tweening
{
    public static class DOTween
    {
        /// <summary>
        /// Holds running tweens in creation order; the same tween can be reached here and through
        /// its own Kill method.
        /// </summary>
        private static readonly List<Tween> Active = new List<Tween>();

        /// <summary>
        /// Runs when play mode starts so entries from an earlier session are dropped if static
        /// fields survive between sessions.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            Active.Clear();
        }

        public static void Kill(object target, bool complete = false)
        {
            // Walks backward so RemoveAt does not shift the entries still to be visited.
            for (var i = Active.Count - 1; i >= 0; i--)
            {
                // An OnComplete callback may have killed other tweens and shortened the list.
                if (i >= Active.Count)
                    continue;

                Tween tween = Active[i];
                if (tween == null || tween.Target != target)
                    continue;

                // The list is cleared here because KillImmediate and CompleteImmediate do not
                // touch it, and before OnComplete runs, while i still points at this tween.
                Active.RemoveAt(i);

                // With complete true the setter jumps to 1 and OnComplete fires; otherwise the
                // tween stops where it is without a callback.
                if (complete)
                    tween.CompleteImmediate();
                else
                    tween.KillImmediate();
            }
        }

        public static Tween To(Action<float> setter, float duration, Ease ease = Ease.InOutSine, object target = null)
        {
            // Without a target the setter delegate itself becomes the key, so Kill finds such a
            // tween only when given that same delegate.
            return new Tween(target ?? setter, duration, ease, setter, TweenRunner.Get());
        }

        internal static void Register(Tween tween)
        {
            Active.Add(tween);
        }

        internal static void Unregister(Tween tween)
        {
            Active.Remove(tween);
        }
    }

    public sealed class Tween
    {
        internal object Target { get; }

        private readonly Action<float> _setter;
        private float _duration;
        private Ease _ease;
        private Action _onComplete;
        private float _elapsed;
        private bool _killed;
        private readonly MonoBehaviour _runner;
        private Coroutine _routine;

        internal Tween(object target, float duration, Ease ease, Action<float> setter, MonoBehaviour runner)
        {
            Target = target;
            // A floor above zero keeps the division by duration defined; a zero duration ends on
            // the next frame.
            _duration = Mathf.Max(0.0001f, duration);
            _ease = ease;
            _setter = setter;
            _runner = runner;

            DOTween.Register(this);
            // StartCoroutine runs Run up to its first yield at once, so the setter has already
            // received 0 and one eased step before any chained SetEase, SetDuration or OnComplete
            // takes effect.
            _routine = _runner.StartCoroutine(Run());
        }

        public Tween SetEase(Ease ease)
        {
            _ease = ease;
            return this;
        }

        public Tween SetDuration(float duration)
        {
            _duration = Mathf.Max(0.0001f, duration);
            return this;
        }

        public Tween OnComplete(Action callback)
        {
            _onComplete = callback;
            return this;
        }

        /// <summary>
        /// Stops the coroutine without moving the value or firing OnComplete, then removes the
        /// tween from the active list.
        /// </summary>
        public void Kill()
        {
            KillImmediate();
            DOTween.Unregister(this);
        }

        internal void KillImmediate()
        {
            // The flag makes repeated kills harmless, and it is also set when Run ends.
            if (_killed)
                return;

            _killed = true;
            if (_routine != null && _runner != null)
                _runner.StopCoroutine(_routine);
        }

        internal void CompleteImmediate()
        {
            // A finished or killed tween is left alone, so OnComplete never fires twice.
            if (_killed)
                return;

            _setter(1f);
            KillImmediate();
            _onComplete?.Invoke();
        }

        private IEnumerator Run()
        {
            _setter(0f);

            // Elapsed time grows by the frame time; with duration 0.5 and frames of 0.02, t runs
            // 0.04, 0.08 and so on until it reaches 1.
            while (_elapsed < _duration)
            {
                _elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(_elapsed / _duration);
                _setter(Evaluate(_ease, t));
                yield return null;
            }

            // Writes exactly 1 after the loop so the final value does not depend on the easing
            // formula landing on 1.
            _setter(1f);
            _killed = true;
            DOTween.Unregister(this);
            _onComplete?.Invoke();
        }

        /// <summary>
        /// Maps linear progress to eased progress, all starting at 0 and ending at 1; at t 0.5
        /// InOutSine gives 0.5, InOutQuad gives 0.125 at t 0.25, and OutCubic gives 0.875 at t 0.5.
        /// </summary>
        private static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InOutSine:
                    return -(Mathf.Cos(Mathf.PI * t) - 1f) * 0.5f;
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) * 0.5f;
                case Ease.OutCubic:
                    return 1f - Mathf.Pow(1f - t, 3f);
                // OutBack rises past 1 before settling, for example about 1.046 at t 0.8; the
                // shortcuts use unclamped interpolation so that overshoot reaches the transform.
                case Ease.OutBack:
                    const float c1 = 1.70158f;
                    const float c3 = c1 + 1f;
                    return 1f + c3 * Mathf.Pow(t - 1f, 3f) + c1 * Mathf.Pow(t - 1f, 2f);
                default:
                    return t;
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tween DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = target.position;
            // The start position is read when the tween is created, not when it first moves;
            // passing the transform as target lets DOTween.Kill stop all of its tweens together.
            return DOTween.To(t =>
            {
                // Unity's null check also covers a destroyed transform, so the tween keeps running
                // without touching it.
                if (target != null)
                    target.position = Vector3.LerpUnclamped(start, endValue, t);
            }, duration, Ease.InOutSine, target);
        }

        public static Tween DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            Quaternion start = target.rotation;
            return DOTween.To(t =>
            {
                if (target != null)
                    target.rotation = Quaternion.SlerpUnclamped(start, endValue, t);
            }, duration, Ease.InOutSine, target);
        }

        public static Tween DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = target.localScale;
            return DOTween.To(t =>
            {
                if (target != null)
                    target.localScale = Vector3.LerpUnclamped(start, endValue, t);
            }, duration, Ease.OutCubic, target);
        }

        public static Tween DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(Vector3.one * endValue, duration);
        }

        public static Tween DOPunchScale(this Transform target, Vector3 punch, float duration)
        {
            Vector3 baseScale = target.localScale;
            return DOTween.To(t =>
            {
                if (target == null)
                    return;

                // The sine rises from 0 to 1 at eased t 0.5 and falls back, so the scale peaks at
                // base plus punch.
                float wave = Mathf.Sin(t * Mathf.PI);
                target.localScale = baseScale + punch * wave;
            }, duration, Ease.OutCubic, target).OnComplete(() =>
            {
                if (target != null)
                    target.localScale = baseScale;
            });
        }
    }

    internal sealed class TweenRunner : MonoBehaviour
    {
        private static TweenRunner _instance;

        /// <summary>
        /// Creates the runner on first use and keeps it across scene loads, so tweens are not
        /// stopped when a scene unloads.
        /// </summary>
        internal static TweenRunner Get()
        {
            if (_instance != null)
                return _instance;

            var go = new GameObject("[DOTweenMini]");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<TweenRunner>();
            return _instance;
        }

        /// <summary>
        /// Clearing the instance lets the next Get build a new runner after this one is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (_instance == this)
                _instance = null;
        }
    }
}
