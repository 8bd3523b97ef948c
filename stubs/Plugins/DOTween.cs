// Replaces the DOTween tweening library (DG.Tweening): the tweens, settings and sequences the game calls, run each frame.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public enum Ease { Linear, OutQuad, OutBack, InBack }
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast, LocalAxisAdd }

    public class Tween
    {
        public TweenCallback onComplete;
        internal UnityEngine.Object target;
        internal float duration, delay, time;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool started, dead;
        internal float Length => loops < 0 ? float.PositiveInfinity : duration * Math.Max(loops, 1);
        internal virtual void Begin() { }
        internal virtual void Apply(float t) { }

        internal void Tick(float dt)
        {
            if (target == null) { dead = true; return; }
            time += dt;
            if (time < delay) return;
            if (!started) { started = true; Begin(); }
            float p = time - delay, f = 1;
            bool end = p >= Length;
            if (end) { if (loopType == LoopType.Yoyo && loops % 2 == 0) f = 0; }
            else if (duration > 0)
            {
                int n = (int)(p / duration);
                f = p / duration - n;
                if (loopType == LoopType.Yoyo && n % 2 == 1) f = 1 - f;
            }
            const float s = 1.70158f;
            float u = f - 1;
            Apply(ease switch
            {
                Ease.Linear => f,
                Ease.OutBack => u * u * ((s + 1) * u + s) + 1,
                Ease.InBack => f * f * ((s + 1) * f - s),
                _ => f * (2 - f)
            });
            if (end) { dead = true; onComplete?.Invoke(); }
        }
    }

    public class Tweener : Tween { }

    public class TweenerCore<T> : Tweener
    {
        bool hasStart;
        public T startValue, endValue;
        internal Func<T> get;
        internal Action<T> set;
        internal Func<T, T, float, T> lerp;
        internal Func<T, T> toEnd;
        // As in DOTween, the start value is read at startup unless ChangeStartValue set it.
        public Tweener ChangeStartValue(T newStartValue) { startValue = newStartValue; hasStart = true; return this; }
        internal override void Begin() { if (!hasStart) startValue = get(); if (toEnd != null) endValue = toEnd(startValue); }
        internal override void Apply(float t) => set(lerp(startValue, endValue, t));
    }

    /// <summary>
    /// Unlike DOTween, a Sequence is never added to the update list, so its own loops, ease and
    /// onComplete never run and it does not take over its children. Each inserted tween keeps
    /// running on its own, with its delay replaced by its insert position, counted from when that
    /// tween was created.
    /// </summary>
    public class Sequence : Tween
    {
        public Sequence Append(Tween t) => Insert(duration, t);
        public Sequence Insert(float at, Tween t)
        {
            t.delay = at;
            duration = Math.Max(duration, at + t.Length);
            return this;
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new();
        static Runner runner;
        static readonly System.Random rnd = new();

        public static Sequence Sequence() => new();

        internal static float R() => (float)rnd.NextDouble() * 2 - 1;

        internal static TweenerCore<T> Add<T>(TweenerCore<T> t)
        {
            if (runner == null)
            {
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<Runner>();
            }
            tweens.Add(t);
            return t;
        }

        internal static int Kill(object target)
        {
            int n = 0;
            foreach (var t in tweens)
                if (!t.dead && ReferenceEquals(t.target, target)) { t.dead = true; n++; }
            return n;
        }

        class Runner : MonoBehaviour
        {
            void Update()
            {
                foreach (var t in tweens.ToArray()) if (!t.dead) t.Tick(Time.deltaTime);
                tweens.RemoveAll(t => t.dead);
            }
        }
    }

    public static class TweenExtensions
    {
        public static T SetEase<T>(this T t, Ease e) where T : Tween { t.ease = e; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType type = LoopType.Restart) where T : Tween { t.loops = loops; t.loopType = type; return t; }
        public static T Play<T>(this T t) where T : Tween => t;
        public static int DOKill(this Component c) => DOTween.Kill(c);

        static TweenerCore<T> To<T>(UnityEngine.Object o, Func<T> g, Action<T> s, T end, float d, Func<T, T, float, T> l, Func<T, T> toEnd = null) =>
            DOTween.Add(new TweenerCore<T> { target = o, get = g, set = s, endValue = end, duration = d, lerp = l, toEnd = toEnd });
        static Vector3 V(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
        static float F(float a, float b, float t) => a + (b - a) * t;
        static float A(float a) => (a % 360 + 540) % 360 - 180;

        public static TweenerCore<Vector3> DOScale(this Transform t, Vector3 v, float d) => To(t, () => t.localScale, x => t.localScale = x, v, d, V);
        public static TweenerCore<Vector3> DOMove(this Transform t, Vector3 v, float d) => To(t, () => t.position, x => t.position = x, v, d, V);
        public static TweenerCore<Vector3> DORotate(this Transform t, Vector3 v, float d, RotateMode m = RotateMode.Fast) => m == RotateMode.LocalAxisAdd
            ? To(t, () => t.localEulerAngles, x => t.localEulerAngles = x, v, d, V, s => s + v)
            : To(t, () => t.eulerAngles, x => t.eulerAngles = x, v, d, V, s => s + new Vector3(A(v.x - s.x), A(v.y - s.y), A(v.z - s.z)));

        /// <summary>
        /// randomness and snapping are ignored here. Each axis gets a fresh uniform offset within
        /// ±strength about vibrato times per second, shrinking linearly to zero when fadeOut is
        /// set, and the start position comes back at the end.
        /// </summary>
        public static TweenerCore<Vector3> DOShakePosition(this Transform t, float d, Vector3 strength, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            int step = -1;
            Vector3 off = default;
            return To(t, () => t.localPosition, x => t.localPosition = x, default, d, (s, e, f) =>
            {
                if (f >= 1) return s;
                int k = (int)(f * d * vibrato);
                if (k != step)
                {
                    step = k;
                    off = new Vector3(DOTween.R() * strength.x, DOTween.R() * strength.y, DOTween.R() * strength.z) * (fadeOut ? 1 - f : 1);
                }
                return s + off;
            }).SetEase(Ease.Linear);
        }

        public static TweenerCore<Color> DOColor(this Graphic g, Color c, float d) =>
            To(g, () => g.color, x => g.color = x, c, d, (a, b, t) => new Color(F(a.r, b.r, t), F(a.g, b.g, t), F(a.b, b.b, t), F(a.a, b.a, t)));
        public static TweenerCore<float> DOFade(this Graphic g, float a, float d) =>
            To(g, () => g.color.a, x => { var c = g.color; c.a = x; g.color = c; }, a, d, F);
        public static TweenerCore<float> DOFade(this CanvasGroup g, float a, float d) => To(g, () => g.alpha, x => g.alpha = x, a, d, F);
    }
}
