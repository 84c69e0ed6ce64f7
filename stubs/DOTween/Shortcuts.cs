// Stand-in for DOTween's shortcut extensions: ShortcutExtensions (Transform, Camera), DOTweenModuleUI/Audio/Sprite, DOTween Pro's ShortcutExtensionsTMPText.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration) =>
            DOScale(target, new Vector3(endValue, endValue, endValue), duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration) =>
            ShortcutTweens.Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleX(this Transform target, float endValue, float duration) =>
            ShortcutTweens.Axis(target, () => target.localScale, v => target.localScale = v, 0, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration) =>
            ShortcutTweens.Vector(target, () => target.position, v => target.position = v, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration) =>
            ShortcutTweens.Axis(target, () => target.position, v => target.position = v, 0, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            ShortcutTweens.Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration) =>
            ShortcutTweens.Axis(target, () => target.localPosition, v => target.localPosition = v, 0, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration) =>
            ShortcutTweens.Axis(target, () => target.localPosition, v => target.localPosition = v, 1, endValue, duration);

        /// <summary>
        /// DOTween builds the jump from separate tweens for the horizontal movement and a looping
        /// vertical tween. Here one linear tween adds a parabolic arc of height jumpPower per jump
        /// on top of a straight move.
        /// </summary>
        public static Sequence DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            int jumps = Math.Max(1, numJumps);
            var jump = new TweenerCore<Vector3, Vector3, VectorOptions>(() => target.localPosition, v => target.localPosition = v, endValue, duration, target,
                (a, b, t) => Vector3.LerpUnclamped(a, b, t) + Vector3.up * (jumpPower * ShortcutTweens.Arc(t * jumps)), (a, b) => a + b);
            return DOTween.Sequence().Append(jump.SetEase(Ease.Linear));
        }

        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f,
            bool snapping = false, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full) =>
            ShortcutTweens.Shake(target, () => target.localPosition, v => target.localPosition = v, duration,
                new Vector3(strength, strength, strength), vibrato, randomness, snapping, fadeOut, true);

        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f,
            bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            var baseRotation = Quaternion.identity;
            return ShortcutTweens.Shake(target, () => { baseRotation = target.localRotation; return Vector3.zero; },
                v => target.localRotation = v == Vector3.zero ? baseRotation : baseRotation * Quaternion.Euler(v.x, v.y, v.z), duration,
                new Vector3(strength, strength, strength), vibrato, randomness, false, fadeOut, false);
        }

        public static Tweener DOShakeRotation(this Camera target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f,
            bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            var t = DOShakeRotation(target.transform, duration, strength, vibrato, randomness, fadeOut, randomnessMode);
            ((TweenerCore<Vector3, Vector3, VectorOptions>)t).target = target;
            return t;
        }

        public static TweenerCore<float, float, FloatOptions> DOOrthoSize(this Camera target, float endValue, float duration) =>
            ShortcutTweens.Float(target, () => target.orthographicSize, v => target.orthographicSize = v, endValue, duration);
    }

    public static class DOTweenModuleUI
    {
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Image target, float endValue, float duration) =>
            ShortcutTweens.Fade(target, () => target.color, c => target.color = c, endValue, duration);
    }

    public static class DOTweenModuleAudio
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource target, float endValue, float duration) =>
            ShortcutTweens.Float(target, () => target.volume, v => target.volume = v, Mathf.Clamp01(endValue), duration);
    }

    public static class DOTweenModuleSprite
    {
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration) =>
            ShortcutTweens.Fade(target, () => target.color, c => target.color = c, endValue, duration);
    }

    public static class ShortcutExtensionsTMPText
    {
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this TMP_Text target, float endValue, float duration) =>
            ShortcutTweens.Fade(target, () => target.color, c => target.color = c, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this TMP_Text target, float endValue, float duration) =>
            ShortcutTweens.Vector(target, () => target.transform.localScale, v => target.transform.localScale = v, new Vector3(endValue, endValue, endValue), duration);

        public static TweenerCore<string, string, StringOptions> DOText(this TMP_Text target, string endValue, float duration) =>
            new TweenerCore<string, string, StringOptions>(() => target.text, v => target.text = v, endValue ?? "", duration, target,
                ShortcutTweens.Reveal, (a, b) => (a ?? "") + b);
    }

    static class ShortcutTweens
    {
        static readonly System.Random random = new System.Random();

        public static TweenerCore<Vector3, Vector3, VectorOptions> Vector(UnityEngine.Object target, DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 end, float duration) =>
            new TweenerCore<Vector3, Vector3, VectorOptions>(get, set, end, duration, target, Vector3.LerpUnclamped, (a, b) => a + b);

        public static TweenerCore<Vector3, Vector3, VectorOptions> Axis(UnityEngine.Object target, DOGetter<Vector3> get, DOSetter<Vector3> set, int axis, float end, float duration) =>
            new TweenerCore<Vector3, Vector3, VectorOptions>(get, set, With(Vector3.zero, axis, end), duration, target,
                (a, b, t) => With(get(), axis, Values.Lerp(Get(a, axis), Get(b, axis), t)),
                (a, b) => With(b, axis, Get(a, axis) + Get(b, axis)));

        public static TweenerCore<float, float, FloatOptions> Float(UnityEngine.Object target, DOGetter<float> get, DOSetter<float> set, float end, float duration) =>
            new TweenerCore<float, float, FloatOptions>(get, set, end, duration, target, Values.Lerp, Values.Add);

        public static TweenerCore<Color, Color, ColorOptions> Fade(UnityEngine.Object target, DOGetter<Color> get, DOSetter<Color> set, float alpha, float duration) =>
            new TweenerCore<Color, Color, ColorOptions>(get, set, new Color(0f, 0f, 0f, alpha), duration, target,
                (a, b, t) => { var c = get(); c.a = Values.Lerp(a.a, b.a, t); return c; },
                (a, b) => new Color(b.r, b.g, b.b, a.a + b.a));

        public static Tweener Shake(UnityEngine.Object target, DOGetter<Vector3> get, DOSetter<Vector3> set, float duration, Vector3 strength,
            int vibrato, float randomness, bool snapping, bool fadeOut, bool ignoreZ)
        {
            Vector3[] points = null;
            return new TweenerCore<Vector3, Vector3, VectorOptions>(get, set, Vector3.zero, duration, target, (a, b, t) =>
            {
                if (points == null) points = ShakePoints(strength, duration, vibrato, randomness, fadeOut, ignoreZ);
                var v = a + ShakeOffset(points, t);
                return snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
            }, null);
        }

        static Vector3[] ShakePoints(Vector3 strength, float duration, int vibrato, float randomness, bool fadeOut, bool ignoreZ)
        {
            int n = Math.Max(2, (int)(vibrato * duration));
            var points = new Vector3[n];
            float angle = (float)random.NextDouble() * 360f;
            for (int i = 0; i < n - 1; i++)
            {
                float decay = fadeOut ? 1f - (float)i / (n - 1) : 1f;
                if (i > 0) angle += 180f + ((float)random.NextDouble() * 2f - 1f) * randomness;
                float rad = angle * Mathf.Deg2Rad;
                float z = ignoreZ ? 0f : (float)random.NextDouble() * 2f - 1f;
                points[i] = new Vector3(Mathf.Cos(rad) * strength.x * decay, Mathf.Sin(rad) * strength.y * decay, z * strength.z * decay);
            }
            points[n - 1] = Vector3.zero;
            return points;
        }

        static Vector3 ShakeOffset(Vector3[] points, float t)
        {
            if (t >= 1f) return Vector3.zero;
            float segment = Mathf.Max(0f, t) * points.Length;
            int i = Math.Min((int)segment, points.Length - 1);
            var from = i == 0 ? Vector3.zero : points[i - 1];
            return Vector3.LerpUnclamped(from, points[i], segment - i);
        }

        public static float Arc(float x)
        {
            float u = x - Mathf.Floor(x);
            return 4f * u * (1f - u);
        }

        // Rich-text tags are revealed whole.
        public static string Reveal(string from, string to, float t)
        {
            from = from ?? "";
            if (t >= 1f) return to;
            int n = Mathf.Clamp(Mathf.RoundToInt(to.Length * t), 0, to.Length);
            if (n > 0)
            {
                int open = to.LastIndexOf('<', n - 1);
                int close = open < 0 ? -1 : to.IndexOf('>', open);
                if (open >= 0 && close >= n) n = close + 1;
            }
            int keep = Mathf.Clamp(Mathf.RoundToInt(from.Length * (1f - t)), 0, from.Length);
            return keep > n ? to.Substring(0, n) + from.Substring(n, keep - n) : to.Substring(0, n);
        }

        static float Get(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;

        static Vector3 With(Vector3 v, int axis, float value)
        {
            if (axis == 0) v.x = value;
            else if (axis == 1) v.y = value;
            else v.z = value;
            return v;
        }
    }
}
