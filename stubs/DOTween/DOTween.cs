// Stand-in for DOTween (Demigiant): Tween, Tweener, Sequence, TweenerCore, eases, settings, controls and the per-frame tween runner.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only a subset of DOTween's easing types is present here, and any other value would fall to
    /// linear in EaseCurves.
    /// </summary>
    public enum Ease { Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InCubic, OutCubic, InQuart, OutQuart, OutExpo, OutBounce }

    /// <summary>
    /// Only Full is defined, while DOTween also offers Harmonic.
    /// </summary>
    public enum ShakeRandomnessMode { Full }

    public abstract class Tween
    {
        public TweenCallback onPlay, onPause, onRewind, onUpdate, onStepComplete, onComplete, onKill;
        internal TweenCallback onStart;
        internal Ease ease;
        internal bool isRelative, active = true, isPlaying = true, startupDone, isComplete;
        internal float duration, position;
        internal Sequence sequenceParent;

        internal Tween(float duration, Ease ease)
        {
            this.duration = Mathf.Max(0f, duration);
            this.ease = ease;
            TweenRunner.Add(this);
        }

        internal abstract void Startup();
        internal abstract void Apply(float position, bool callbacks);
        internal abstract bool TargetDestroyed { get; }

        internal float Eased(float pos) => duration > 0f ? duration * EaseCurves.Evaluate(ease, pos / duration) : pos;

        internal void GotoPosition(float to, bool callbacks)
        {
            if (!startupDone)
            {
                startupDone = true;
                Startup();
                if (callbacks) Fire(onStart);
            }
            position = duration - to < 1e-5f ? duration : Mathf.Clamp(to, 0f, duration);
            if (position < duration) isComplete = false;
            Apply(position, callbacks);
            if (callbacks) Fire(onUpdate);
            if (!isComplete && position >= duration)
            {
                isComplete = true;
                if (callbacks)
                {
                    Fire(onStepComplete);
                    Fire(onComplete);
                }
            }
        }

        internal void Step(float deltaTime)
        {
            if (!active || !isPlaying) return;
            if (TargetDestroyed) { DoKill(); return; }
            if (!startupDone) Fire(onPlay);
            GotoPosition(position + deltaTime, true);
            // Here a finished tween is always killed, whereas DOTween keeps a finished tween alive
            // when autokill is turned off for it.
            if (active && isComplete) DoKill();
        }

        internal void DoGoto(float to, bool andPlay)
        {
            bool wasPlaying = isPlaying;
            GotoPosition(to, true);
            if (!active) return;
            if (isComplete) { DoKill(); return; }
            isPlaying = andPlay;
            if (andPlay && !wasPlaying) Fire(onPlay);
            else if (!andPlay && wasPlaying) Fire(onPause);
        }

        internal void DoComplete(bool withCallbacks)
        {
            if (!isComplete || position < duration)
            {
                if (!startupDone) { startupDone = true; Startup(); Fire(onStart); }
                position = duration;
                Apply(duration, withCallbacks);
                Fire(onUpdate);
                isComplete = true;
                Fire(onStepComplete);
                Fire(onComplete);
            }
            if (active) DoKill();
        }

        internal virtual void DoKill()
        {
            if (!active) return;
            active = false;
            isPlaying = false;
            TweenRunner.Remove(this);
            Fire(onKill);
        }

        internal static void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener(float duration) : base(duration, Ease.OutQuad) { }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(Tween tween, float start)> items = new List<(Tween, float)>();
        float lastInsert, lastApplied;

        internal Sequence() : base(0f, Ease.Linear) { }

        internal void Insert(float at, Tween t)
        {
            if (startupDone || !active || t == null || !t.active || t.startupDone || t.sequenceParent != null || t == this) return;
            TweenRunner.Remove(t);
            t.sequenceParent = this;
            t.isPlaying = false;
            items.Add((t, at));
            lastInsert = at;
            duration = Mathf.Max(duration, at + t.duration);
        }

        internal void AddInterval(float interval)
        {
            if (startupDone) return;
            lastInsert = duration;
            duration += Mathf.Max(0f, interval);
        }

        internal float End => duration;
        internal float LastInsert => lastInsert;

        internal override void Startup() => lastApplied = 0f;

        internal override void Apply(float pos, bool callbacks)
        {
            float p = Eased(pos);
            bool backwards = p < lastApplied;
            lastApplied = p;
            for (int n = 0; n < items.Count; n++)
            {
                var (t, start) = items[backwards ? items.Count - 1 - n : n];
                if (!t.active) continue;
                if (!t.startupDone && p < start) continue;
                float local = Mathf.Clamp(p - start, 0f, t.duration);
                if (t.startupDone && t.position == local) continue;
                t.GotoPosition(local, callbacks);
            }
        }

        internal override bool TargetDestroyed
        {
            get
            {
                foreach (var (t, _) in items) if (t.active && t.TargetDestroyed) return true;
                return false;
            }
        }

        internal override void DoKill()
        {
            if (!active) return;
            base.DoKill();
            foreach (var (t, _) in items) t.DoKill();
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();

        public static TweenerCore<float, float, Plugins.Options.FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            new TweenerCore<float, float, Plugins.Options.FloatOptions>(getter, setter, endValue, duration, null, Values.Lerp, Values.Add);

        public static TweenerCore<Vector2, Vector2, Plugins.Options.VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
            new TweenerCore<Vector2, Vector2, Plugins.Options.VectorOptions>(getter, setter, endValue, duration, null, Vector2.LerpUnclamped, (a, b) => a + b);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.active) t.ease = ease;
            return t;
        }

        public static T SetRelative<T>(this T t) where T : Tween
        {
            if (t != null && t.active && !t.startupDone) t.isRelative = true;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onComplete = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s?.Insert(s.End, t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            s?.Insert(s.LastInsert, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s?.AddInterval(interval);
            return s;
        }
    }

    public static class TweenExtensions
    {
        static bool Controllable(Tween t) => t != null && t.active && t.sequenceParent == null;

        public static bool IsActive(this Tween t) => t != null && t.active;

        public static void Kill(this Tween t, bool complete = false)
        {
            if (!Controllable(t)) return;
            if (complete) t.DoComplete(true);
            else t.DoKill();
        }

        public static void Complete(this Tween t, bool withCallbacks = false)
        {
            if (Controllable(t)) t.DoComplete(withCallbacks);
        }

        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (Controllable(t)) t.DoGoto(to, andPlay);
        }
    }

    static class EaseCurves
    {
        public static float Evaluate(Ease ease, float t)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            switch (ease)
            {
                case Ease.InSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case Ease.OutSine: return Mathf.Sin(t * Mathf.PI / 2f);
                case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { float u = 1f - t; return 1f - u * u * u; }
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: { float u = 1f - t; return 1f - u * u * u * u; }
                case Ease.OutExpo: return 1f - Mathf.Pow(2f, -10f * t);
                case Ease.OutBounce: return Bounce(t);
                default: return t;
            }
        }

        static float Bounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }

    static class Values
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * t;
        public static float Add(float a, float b) => a + b;
        public static Color Lerp(Color a, Color b, float t) => new Color(Lerp(a.r, b.r, t), Lerp(a.g, b.g, t), Lerp(a.b, b.b, t), Lerp(a.a, b.a, t));
    }

    sealed class DOTweenComponent : MonoBehaviour
    {
        void Update() => TweenRunner.Step(Time.deltaTime);
    }

    static class TweenRunner
    {
        static readonly List<Tween> running = new List<Tween>();
        static DOTweenComponent component;

        public static void Add(Tween t)
        {
            if (component == null)
            {
                if (!(component is null)) running.Clear();
                var go = new GameObject("[DOTween]");
                component = go.AddComponent<DOTweenComponent>();
                UnityEngine.Object.DontDestroyOnLoad(go);
            }
            running.Add(t);
        }

        public static void Remove(Tween t) => running.Remove(t);

        public static void Step(float deltaTime)
        {
            foreach (var t in running.ToArray()) t.Step(deltaTime);
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        readonly DOGetter<T1> getter;
        readonly DOSetter<T1> setter;
        readonly T2 endValue;
        T1 startValue;
        internal UnityEngine.Object target;
        readonly Func<T1, T2, float, T1> evaluate;
        readonly Func<T1, T2, T2> addRelative;
        T2 end;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, UnityEngine.Object target,
            Func<T1, T2, float, T1> evaluate, Func<T1, T2, T2> addRelative) : base(duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.target = target;
            this.evaluate = evaluate;
            this.addRelative = addRelative;
        }

        internal override void Startup()
        {
            startValue = getter();
            end = isRelative && addRelative != null ? addRelative(startValue, endValue) : endValue;
        }

        internal override void Apply(float pos, bool callbacks)
        {
            float t = duration > 0f ? EaseCurves.Evaluate(ease, pos / duration) : 1f;
            setter(evaluate(startValue, end, t));
        }

        internal override bool TargetDestroyed => !(target is null) && target == null;
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions { }
    public struct VectorOptions { }
    public struct ColorOptions { }
    public struct StringOptions { }
}
