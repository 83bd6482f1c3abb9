// Stand-in for DOTween (DG.Tweening): tweens that move, scale, rotate and fade their targets over simulated time on the engine's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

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
        FastBeyond360,
        WorldAxisAdd,
        LocalAxisAdd
    }

    public enum PathType
    {
        Linear,
        CatmullRom
    }

    public enum PathMode
    {
        Ignore,
        Full3D,
        TopDown2D,
        Sidescroller2D
    }

    public abstract class Tween
    {
        internal UnityEngine.Object _target;
        internal float _duration;
        internal float _delay;
        internal Ease _ease = Ease.OutQuad;
        internal TweenCallback _onStart;
        internal TweenCallback _onComplete;
        internal bool _started;
        internal bool _killed;
        private float _elapsed;

        // Reads the start value; Apply sets the value at eased progress t (0..1).
        internal abstract void Begin();
        internal abstract void Apply(float t);

        public void Kill(bool complete = false)
        {
            if (_killed)
            {
                return;
            }
            if (complete)
            {
                Finish();
            }
            _killed = true;
        }

        internal void Update(float deltaTime)
        {
            if (UnityEngine.Object.IsNull(_target))
            {
                _killed = true;
                return;
            }
            _elapsed += deltaTime;
            if (!_started)
            {
                if (_elapsed < _delay - 1e-6f)
                {
                    return;
                }
                _started = true;
                Begin();
                _onStart?.Invoke();
            }
            float progress = _duration <= 0 ? 1f : (_elapsed - _delay) / _duration;
            if (progress >= 1f - 1e-6f)
            {
                Finish();
            }
            else if (!_killed)
            {
                Apply(Evaluate(_ease, progress));
            }
        }

        private void Finish()
        {
            if (!_started)
            {
                _started = true;
                Begin();
                _onStart?.Invoke();
            }
            _killed = true;
            Apply(1f);
            _onComplete?.Invoke();
        }

        internal static float Evaluate(Ease ease, float t)
        {
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : 1f - (2f - 2f * t) * (2f - 2f * t) / 2f;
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
        private readonly Func<object> _getter;
        private readonly Action<object, float> _apply;
        private object _start;

        internal Tweener(UnityEngine.Object target, float duration, Func<object> getter, Action<object, float> apply)
        {
            _target = target;
            _duration = duration;
            _getter = getter;
            _apply = apply;
        }

        internal override void Begin() => _start = _getter();
        internal override void Apply(float t) => _apply(_start, t);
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

        internal static T Add<T>(T tween) where T : Tween
        {
            if (!_registered)
            {
                _registered = true;
                Engine.AddUpdater(Update);
            }
            _tweens.Add(tween);
            return tween;
        }

        private static void Update()
        {
            float deltaTime = Time.deltaTime;
            foreach (Tween tween in _tweens.ToArray())
            {
                if (!tween._killed)
                {
                    try
                    {
                        tween.Update(deltaTime);
                    }
                    catch (Exception e)
                    {
                        tween._killed = true;
                        Engine.Exceptions.Add(e);
                        Debug.LogException(e);
                    }
                }
            }
            _tweens.RemoveAll(t => t._killed);
        }

        internal static int Kill(object target, bool complete)
        {
            int count = 0;
            foreach (Tween tween in _tweens.ToArray())
            {
                if (!tween._killed && ReferenceEquals(tween._target, target))
                {
                    tween.Kill(complete);
                    count++;
                }
            }
            return count;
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
        private static Vector3 Lerp(object start, Vector3 end, float t) => Vector3.LerpUnclamped((Vector3)start, end, t);

        private static Tweener Make(UnityEngine.Object target, float duration, Func<object> getter, Action<object, float> apply)
        {
            return DOTween.Add(new Tweener(target, duration, getter, apply));
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Make(target, duration, () => target.position, (s, t) => target.position = Lerp(s, endValue, t));
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, duration, () => target.position.y, (s, t) =>
            {
                Vector3 p = target.position;
                p.y = Mathf.LerpUnclamped((float)s, endValue, t);
                target.position = p;
            });
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, duration, () => target.localPosition.x, (s, t) => target.localPosition.x = Mathf.LerpUnclamped((float)s, endValue, t));
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, duration, () => target.localPosition.y, (s, t) => target.localPosition.y = Mathf.LerpUnclamped((float)s, endValue, t));
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Make(target, duration, () => target.localScale, (s, t) => target.localScale = Lerp(s, endValue, t));
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Make(target, duration, () => target.eulerAngles, (s, t) => target.rotation = Rotation((Vector3)s, endValue, t, mode));
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Make(target, duration, () => target.localEulerAngles, (s, t) => target.localRotation = Rotation((Vector3)s, endValue, t, mode));
        }

        // Fast takes the short way round each axis; FastBeyond360 turns the full amount.
        private static Quaternion Rotation(Vector3 start, Vector3 end, float t, RotateMode mode)
        {
            if (t == 1f)
            {
                return Quaternion.Euler(end);
            }
            Vector3 delta = end - start;
            if (mode == RotateMode.Fast)
            {
                delta = new Vector3(Shortest(delta.x), Shortest(delta.y), Shortest(delta.z));
            }
            return Quaternion.Euler(start + delta * t);
        }

        private static float Shortest(float angle)
        {
            angle %= 360f;
            return angle > 180f ? angle - 360f : angle < -180f ? angle + 360f : angle;
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, duration, () => target.anchoredPosition.y, (s, t) =>
            {
                Vector2 p = target.anchoredPosition;
                p.y = Mathf.LerpUnclamped((float)s, endValue, t);
                target.anchoredPosition = p;
            });
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Make(target, duration, () => target.anchoredPosition, (s, t) => target.anchoredPosition = Vector2.LerpUnclamped((Vector2)s, endValue, t));
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return Make(target, duration, () => target.color.a, (s, t) => target.color.a = Mathf.LerpUnclamped((float)s, endValue, t));
        }

        // A linear path from the current local position through each point, at constant speed.
        public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D)
        {
            return Make(target, duration, () => target.localPosition, (s, t) =>
            {
                List<Vector3> points = new List<Vector3> { (Vector3)s };
                points.AddRange(path);
                float total = 0f;
                for (int i = 1; i < points.Count; i++)
                {
                    total += Vector3.Distance(points[i - 1], points[i]);
                }
                float left = total * t;
                for (int i = 1; i < points.Count; i++)
                {
                    float length = Vector3.Distance(points[i - 1], points[i]);
                    if (i == points.Count - 1 || left <= length)
                    {
                        target.localPosition = t >= 1f ? points[points.Count - 1] : Vector3.LerpUnclamped(points[i - 1], points[i], length > 0 ? left / length : 1f);
                        return;
                    }
                    left -= length;
                }
            });
        }

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}
