// Stand-in for DOTween's API (DG.Tweening): DOTween, DOVirtual, tween settings and controls, and the shortcuts src calls.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        internal static float Lerp(float a, float b, float t) => a + (b - a) * t;
        internal static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
        internal static Color Lerp(Color a, Color b, float t) => new Color(Lerp(a.r, b.r, t), Lerp(a.g, b.g, t), Lerp(a.b, b.b, t), Lerp(a.a, b.a, t));

        public static Sequence Sequence() => new Sequence();
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            new TweenerCore<float>(getter, setter, endValue, duration, Lerp);
        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) =>
            new TweenerCore<int>(getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * t));
        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            new TweenerCore<Vector3>(getter, setter, endValue, duration, Lerp);
        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            new TweenerCore<Color>(getter, setter, endValue, duration, Lerp);
        /// <summary>Tweens only the alpha; the other channels are read anew each frame.</summary>
        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration) =>
            To(() => getter().a, a => { var c = getter(); c.a = a; setter(c); }, endValue, duration);
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var s = DOTween.Sequence().AppendInterval(delay);
            s.onStepComplete = callback;
            s.ignoreTimeScale = ignoreTimeScale;
            return s;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.easeType = ease; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loopType = loopType; return t.SetLoops(loops); }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; t.delayComplete = delay <= 0; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { t.onPlay = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            if (t.active && !t.isPlaying && !t.isComplete)
            {
                t.isPlaying = true;
                if (t.playedOnce && t.delayComplete) TweenManager.Fire(t.onPlay);
            }
            return t;
        }
        public static T Pause<T>(this T t) where T : Tween { if (t.active) t.isPlaying = false; return t; }
        /// <summary>Kills the tween (none: nothing happens); with complete it is first sent to its end (OnComplete fires, OnStart does not).</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active || t.isSequenced) return;
            if (complete && TweenManager.Complete(t) && t.autoKill) return;
            TweenManager.Kill(t);
        }
        public static bool IsPlaying(this Tween t) => t.active && t.isPlaying;
        public static bool IsComplete(this Tween t) => t.active && t.isComplete;
        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new WaitWhile(() => t.active && !t.isComplete);
    }

    public static class ShortcutExtensions
    {
        private static Tweener Target(Tweener t, object target) { t.target = target; return t; }
        private static float Snap(float v, bool snapping) => snapping ? Mathf.Round(v) : v;

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            Target(DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration), target);
        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            Target(DOTween.To(() => target.position, x => target.position = x, endValue, duration), target);
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            Target(DOTween.To(() => target.localPosition, x => target.localPosition = x, endValue, duration), target);
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            Target(DOTween.To(() => target.localPosition.x, x => { var p = target.localPosition; p.x = Snap(x, snapping); target.localPosition = p; }, endValue, duration), target);
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            Target(DOTween.To(() => target.localPosition.y, y => { var p = target.localPosition; p.y = Snap(y, snapping); target.localPosition = p; }, endValue, duration), target);

        /// <summary>Tweens the euler angles; Fast takes the shortest way on each axis.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var t = new TweenerCore<Vector3>(() => target.eulerAngles, x => target.rotation = Quaternion.Euler(x), endValue, duration, DOTween.Lerp);
            if (mode == RotateMode.Fast)
                t.fixEnd = (s, e) => s + new Vector3(Shortest(e.x - s.x), Shortest(e.y - s.y), Shortest(e.z - s.z));
            return Target(t, target);
        }
        private static float Shortest(float d) { d %= 360; return d > 180 ? d - 360 : d < -180 ? d + 360 : d; }

        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration) =>
            Target(new TweenerCore<Quaternion>(() => target.localRotation, x => target.localRotation = x, endValue, duration, Nlerp), target);
        private static Quaternion Nlerp(Quaternion a, Quaternion b, float t)
        {
            if (a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0) b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
            var q = new Quaternion(DOTween.Lerp(a.x, b.x, t), DOTween.Lerp(a.y, b.y, t), DOTween.Lerp(a.z, b.z, t), DOTween.Lerp(a.w, b.w, t));
            float m = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return m > 1e-6f ? new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m) : b;
        }

        /// <summary>Shakes around the start position (vibrato shakes a second, a fixed pattern instead of random) and ends back on it.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            var t = new TweenerCore<Vector3>(() => target.position, x => target.position = x, Vector3.zero, duration, (s, _, e) =>
            {
                if (e >= 1) return s;
                // randomness is never read here; in DOTween it sets how far, in degrees, each
                // shake's direction may stray.
                float a = e * duration * vibrato * 2 * Mathf.PI;
                var v = s + Vector3.Scale(strength, new Vector3(Mathf.Sin(a), Mathf.Sin(a + 2), Mathf.Sin(a + 4))) * (fadeOut ? 1 - e : 1);
                return snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
            });
            return Target(t.SetEase(Ease.Linear), target);
        }

        public static Tweener DOColor(this Material target, Color endValue, float duration) =>
            Target(DOTween.To(() => target.color, x => target.color = x, endValue, duration), target);

        /// <summary>Kills the running tweens whose target is this component.</summary>
        public static int DOKill(this Component target, bool complete = false) => TweenManager.KillTarget(target, complete);
    }
}
