// Stand-in for DOTween (DG.Tweening): tweens that move, scale, rotate and fade their targets over simulated time on the engine's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Unset,
        Linear,
        OutQuad,
        InOutQuad,
        OutCubic,
        OutCirc,
        OutExpo,
        InBack,
        OutBack
    }

    public enum RotateMode
    {
        Fast,
        FastBeyond360
    }

    public enum PathType
    {
        Linear
    }

    public enum PathMode
    {
        Full3D,
        TopDown2D
    }

    public class Tween
    {
        internal Object _target;
        internal float _duration;
        internal float _delay;
        internal Ease _ease = Ease.OutQuad;
        internal TweenCallback _onStart;
        internal TweenCallback _onComplete;
        internal bool _killed;
        private readonly Func<Action<float>> _begin;
        private Action<float> _apply;
        private float _elapsed;

        // begin reads the start value when the tween starts and gives the setter for an eased progress.
        internal Tween(Object target, float duration, Func<Action<float>> begin)
        {
            _target = target;
            _duration = duration;
            _begin = begin;
        }

        internal void Update(float deltaTime)
        {
            if (Object.IsNull(_target))
            {
                _killed = true;
                return;
            }
            _elapsed += deltaTime;
            if (_apply == null && _elapsed >= _delay - 1e-6f)
            {
                Start();
            }
            if (_apply != null)
            {
                float progress = _duration <= 0 ? 1f : (_elapsed - _delay) / _duration;
                if (progress >= 1f - 1e-6f)
                {
                    Complete();
                }
                else
                {
                    _apply(Evaluate(progress));
                }
            }
        }

        private void Start()
        {
            _apply = _begin();
            _onStart?.Invoke();
        }

        internal void Complete()
        {
            if (_apply == null)
            {
                Start();
            }
            _killed = true;
            _apply(1f);
            _onComplete?.Invoke();
        }

        private float Evaluate(float t)
        {
            const float s = 1.70158f;
            switch (_ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                case Ease.OutCubic:
                    return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.OutCirc:
                    return (float)Math.Sqrt(1f - (t - 1f) * (t - 1f));
                case Ease.OutExpo:
                    return 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InBack:
                    return t * t * ((s + 1f) * t - s);
                case Ease.OutBack:
                    t -= 1f;
                    return t * t * ((s + 1f) * t + s) + 1f;
                default:
                    return t * (2f - t);
            }
        }
    }

    public class Tweener : Tween
    {
        internal Tweener(Object target, float duration, Func<Action<float>> begin) : base(target, duration, begin)
        {
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> _tweens = new List<Tween>();
        private static bool _registered;

        static DOTween()
        {
            Engine.OnReset(() =>
            {
                _tweens.Clear();
                _registered = false;
            });
        }

        internal static Tweener Add(Object target, float duration, Func<Action<float>> begin)
        {
            if (!_registered)
            {
                _registered = true;
                Engine.AddUpdater(Update);
            }
            Tweener tween = new Tweener(target, duration, begin);
            _tweens.Add(tween);
            return tween;
        }

        private static void Update()
        {
            foreach (Tween tween in _tweens.ToArray())
            {
                if (!tween._killed && !Engine.Guard(() => tween.Update(Time.deltaTime)))
                {
                    tween._killed = true;
                }
            }
            _tweens.RemoveAll(t => t._killed);
        }

        internal static int Kill(object target, bool complete)
        {
            List<Tween> killed = _tweens.FindAll(t => !t._killed && ReferenceEquals(t._target, target));
            foreach (Tween tween in killed)
            {
                if (complete)
                {
                    tween.Complete();
                }
                tween._killed = true;
            }
            return killed.Count;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t._ease = ease == Ease.Unset ? Ease.OutQuad : ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t._delay = delay;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t._onStart = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t._onComplete = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        // A tween of one float or one Vector3 read from get at the start and written through set.
        private static Tweener Float(Object target, float duration, Func<float> get, Action<float> set, float end)
        {
            return DOTween.Add(target, duration, () =>
            {
                float start = get();
                return t => set(Mathf.LerpUnclamped(start, end, t));
            });
        }

        private static Tweener Vector(Object target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 end)
        {
            return DOTween.Add(target, duration, () =>
            {
                Vector3 start = get();
                return t => set(Vector3.LerpUnclamped(start, end, t));
            });
        }

        /// <summary>
        /// The snapping argument is ignored here and in the other move shortcuts, unlike DOTween,
        /// which rounds the tweened values to whole numbers when snapping is true.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector(target, duration, () => target.position, v => target.position = v, endValue);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, duration, () => target.position.y, v => target.position = new Vector3(target.position.x, v, target.position.z), endValue);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, duration, () => target.localPosition.x, v => target.localPosition.x = v, endValue);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, duration, () => target.localPosition.y, v => target.localPosition.y = v, endValue);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Vector(target, duration, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue);
        }

        /// <summary>
        /// Tweens localPosition.y, unlike DOTween, which tweens anchoredPosition.y.
        /// </summary>
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, duration, () => target.localPosition.y, v => target.localPosition.y = v, endValue);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, duration, () => target.localScale, v => target.localScale = v, endValue);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return Float(target, duration, () => target.color.a, v => target.color.a = v, endValue);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return DOTween.Add(target, duration, () =>
            {
                Func<float, Quaternion> rotation = Rotation(target.eulerAngles, endValue, mode);
                return t => target.rotation = rotation(t);
            });
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return DOTween.Add(target, duration, () =>
            {
                Func<float, Quaternion> rotation = Rotation(target.localEulerAngles, endValue, mode);
                return t => target.localRotation = rotation(t);
            });
        }

        // Fast takes the short way round each axis; FastBeyond360 turns the full amount.
        private static Func<float, Quaternion> Rotation(Vector3 start, Vector3 end, RotateMode mode)
        {
            Vector3 delta = end - start;
            if (mode == RotateMode.Fast)
            {
                delta = new Vector3(Shortest(delta.x), Shortest(delta.y), Shortest(delta.z));
            }
            return t => Quaternion.Euler(t == 1f ? end : start + delta * t);
        }

        private static float Shortest(float angle)
        {
            angle %= 360f;
            return angle > 180f ? angle - 360f : angle < -180f ? angle + 360f : angle;
        }

        // A linear path from the current local position through each point, at constant speed.
        public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D)
        {
            return DOTween.Add(target, duration, () =>
            {
                List<Vector3> points = new List<Vector3> { target.localPosition };
                points.AddRange(path);
                float total = 0f;
                for (int i = 1; i < points.Count; i++)
                {
                    total += Vector3.Distance(points[i - 1], points[i]);
                }
                return t =>
                {
                    float left = total * t;
                    int i = 1;
                    while (i < points.Count - 1 && left > Vector3.Distance(points[i - 1], points[i]))
                    {
                        left -= Vector3.Distance(points[i - 1], points[i]);
                        i++;
                    }
                    float length = Vector3.Distance(points[i - 1], points[i]);
                    target.localPosition = t >= 1f ? points[points.Count - 1] : Vector3.LerpUnclamped(points[i - 1], points[i], length > 0 ? left / length : 1f);
                };
            });
        }

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}
