// Stand-in for DOTween's core (DG.Tweening): tweens and sequences that the engine's frame loop advances.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease { Unset, Linear, OutQuad, OutCubic, InOutQuart, OutCirc, InOutCirc, OutBounce }
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, FastBeyond360 }
    internal enum UpdateMode { Update, Goto }

    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, elapsedDelay, position;
        internal int loops = 1, completedLoops;
        internal LoopType loopType;
        internal Ease easeType = Ease.OutQuad;
        internal bool active = true, isPlaying = true, autoKill = true, delayComplete = true, ignoreTimeScale;
        internal bool isSequenced, startupDone, playedOnce, isComplete;
        internal TweenCallback onStart, onPlay, onUpdate, onStepComplete, onComplete, onKill;

        internal Tween() => TweenManager.Add(this);

        internal virtual void Startup() { }
        /// <summary>Sets the values for the new position/completedLoops, coming from the previous ones.</summary>
        internal abstract void Apply(float prevPosition, int prevLoops, bool inverse, UpdateMode mode);

        /// <summary>Jumps to a time counted from the start of the first loop (DOTween's TweenManager.Goto).</summary>
        internal bool Goto(float to, UpdateMode mode)
        {
            delayComplete = true; elapsedDelay = delay;
            int done = duration <= 0 ? 1 : (int)Math.Floor(to / duration);
            float pos = duration <= 0 ? 0 : to % duration;
            if (loops != -1 && done >= loops) { done = loops; pos = duration; }
            else if (pos >= duration) pos = 0;
            return DoGoto(pos, done, mode);
        }

        /// <summary>DOTween's Tween.DoGoto: returns whether the tween must now be killed.</summary>
        internal bool DoGoto(float toPosition, int toLoops, UpdateMode mode)
        {
            if (!startupDone) { startupDone = true; Startup(); }
            if (!playedOnce && mode == UpdateMode.Update)
            {
                playedOnce = true;
                TweenManager.Fire(onStart);
                if (!active) return false;
                TweenManager.Fire(onPlay);
                if (!active) return false;
            }
            float prevPos = position; int prevLoops = completedLoops;
            bool wasComplete = isComplete;
            completedLoops = toLoops;
            if (loops != -1) isComplete = completedLoops == loops;
            int steps = mode == UpdateMode.Update ? Math.Max(0, completedLoops - prevLoops) : 0;
            position = toPosition > duration ? duration : toPosition > 0 ? toPosition : completedLoops > 0 || isComplete ? duration : 0;
            if (isPlaying) isPlaying = !isComplete;
            Apply(prevPos, prevLoops, loopType == LoopType.Yoyo && (position < duration ? completedLoops % 2 != 0 : completedLoops % 2 == 0), mode);
            if (!active) return false;
            TweenManager.Fire(onUpdate);
            for (int i = 0; i < steps && active; i++) TweenManager.Fire(onStepComplete);
            if (isComplete && !wasComplete && active) TweenManager.Fire(onComplete);
            return active && autoKill && isComplete;
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener() { }
    }

    internal sealed class TweenerCore<T> : Tweener
    {
        private readonly DOGetter<T> _getter;
        private readonly DOSetter<T> _setter;
        private readonly Func<T, T, float, T> _lerp;
        private T _start, _end;
        /// <summary>Adjusts the end value once the start value is read (the shortest way of a rotation).</summary>
        internal Func<T, T, T> fixEnd;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp)
        {
            _getter = getter; _setter = setter; _end = end; _lerp = lerp; this.duration = duration;
        }

        internal override void Startup()
        {
            _start = _getter();
            if (fixEnd != null) _end = fixEnd(_start, _end);
        }

        internal override void Apply(float prevPosition, int prevLoops, bool inverse, UpdateMode mode)
        {
            float e = duration <= 0 ? 1 : Eases.Evaluate(easeType, (inverse ? duration - position : position) / duration);
            if (loopType == LoopType.Incremental) e += isComplete ? completedLoops - 1 : completedLoops;
            _setter(_lerp(_start, _end, e));
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<(float at, Tween tween, TweenCallback callback)> _items = new List<(float, Tween, TweenCallback)>();
        private float _lastInsert;
        private bool _applied;

        internal Sequence() => easeType = Ease.Linear;
        internal IEnumerable<Tween> Nested() { foreach (var i in _items) if (i.tween != null) yield return i.tween; }

        private void Add(float at, Tween tween, TweenCallback callback)
        {
            int i = _items.Count;
            while (i > 0 && _items[i - 1].at > at) i--;
            _items.Insert(i, (at, tween, callback));
        }

        /// <summary>
        /// Adds with no checks, while DOTween refuses, with a warning, a killed or already nested
        /// tween and any addition once the sequence has started.
        /// </summary>
        internal Sequence Insert(float at, Tween t)
        {
            TweenManager.Remove(t);
            at += t.delay;
            t.delay = t.elapsedDelay = 0; t.delayComplete = true;
            t.isSequenced = true; t.autoKill = false;
            if (t.loops == -1) t.loops = 1;
            Add(at, t, null);
            duration = Math.Max(duration, at + t.duration * t.loops);
            return this;
        }

        public Sequence Append(Tween t) { _lastInsert = duration; return Insert(duration, t); }
        public Sequence Join(Tween t) => Insert(_lastInsert, t);
        public Sequence AppendInterval(float interval) { duration += interval; return this; }
        public Sequence AppendCallback(TweenCallback callback) { Add(duration, null, callback); return this; }

        internal override void Apply(float prevPosition, int prevLoops, bool inverse, UpdateMode mode)
        {
            int c = Cycle(prevPosition, prevLoops), last = Cycle(position, completedLoops);
            float t = prevPosition;
            bool inclusive = !_applied;
            _applied = true;
            while (c < last)
            {
                if (Run(Local(c, t), Local(c, duration), mode, inclusive)) return;
                c++; t = 0;
                // Restart (and Incremental) loops send the nested tweens back to their start.
                inclusive = loopType != LoopType.Yoyo;
                if (inclusive && Run(duration, 0, UpdateMode.Goto, false)) return;
            }
            Run(Local(c, t), Local(c, position), mode, inclusive);
        }

        private int Cycle(float pos, int done) => pos >= duration && done > 0 ? done - 1 : done;

        private float Local(int cycle, float pos)
        {
            if (easeType != Ease.Linear && duration > 0) pos = duration * Eases.Evaluate(easeType, pos / duration);
            return loopType == LoopType.Yoyo && cycle % 2 == 1 ? duration - pos : pos;
        }

        /// <summary>Moves the nested tweens and fires the callbacks between two times; returns whether the sequence got killed.</summary>
        private bool Run(float from, float to, UpdateMode mode, bool inclusive)
        {
            bool forward = to >= from;
            float lo = Math.Min(from, to), hi = Math.Max(from, to);
            for (int k = 0; k < _items.Count; k++)
            {
                var (at, tween, callback) = _items[forward ? k : _items.Count - 1 - k];
                if (callback != null)
                {
                    if (mode == UpdateMode.Update && at >= lo && at <= hi && (inclusive || at != from)) TweenManager.Fire(callback);
                }
                else if (at <= hi && at + tween.duration * tween.loops >= lo && (forward || tween.startupDone))
                    tween.Goto(Math.Max(0, to - at), mode);
                if (!active) return true;
            }
            return false;
        }
    }

    internal static class TweenManager
    {
        private const float Epsilon = 1e-4f;
        private static readonly List<Tween> _active = new List<Tween>();
        private static readonly List<Tween> _toKill = new List<Tween>();
        private static bool _hooked, _updating;

        internal static void Add(Tween t)
        {
            if (!_hooked) { _hooked = true; Engine.OnUpdate += Update; }
            _active.Add(t);
        }
        internal static void Remove(Tween t) => _active.Remove(t);

        internal static void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); } catch (Exception e) { Debug.LogException(e); }
        }

        private static void Update()
        {
            _updating = true;
            foreach (var t in _active.ToArray())
            {
                if (!t.active || !t.isPlaying) continue;
                float dt = t.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                if (!t.delayComplete)
                {
                    t.elapsedDelay += dt;
                    if (t.elapsedDelay < t.delay) continue;
                    dt = t.elapsedDelay - t.delay;
                    t.delayComplete = true;
                    if (t.playedOnce) Fire(t.onPlay);
                }
                float to; int done = t.completedLoops;
                if (t.duration <= 0) { to = 0; done = t.loops == -1 ? done + 1 : t.loops; }
                else
                {
                    bool wasEnd = t.position >= t.duration;
                    to = t.position + dt;
                    while (to >= t.duration - Epsilon && (t.loops == -1 || done < t.loops)) { to = Math.Max(0, to - t.duration); done++; }
                    if (wasEnd) done--;
                    if (t.loops != -1 && done >= t.loops) to = t.duration;
                }
                if (Safe(t, () => t.DoGoto(to, done, UpdateMode.Update))) Kill(t);
            }
            _updating = false;
            foreach (var t in _toKill.ToArray()) Despawn(t);
            _toKill.Clear();
        }

        /// <summary>Sends the tween to its end (DOTween's Complete: no start or internal callbacks); false for infinite loops.</summary>
        internal static bool Complete(Tween t)
        {
            if (t.loops == -1 || t.isComplete) return false;
            Safe(t, () => t.Goto(t.duration * t.loops, UpdateMode.Goto));
            t.isPlaying = false;
            if (t.autoKill) Kill(t);
            return true;
        }

        /// <summary>Like DOTween's safe mode: a tween whose getter or setter throws is killed with a warning.</summary>
        private static bool Safe(Tween t, Func<bool> step)
        {
            try { return step(); }
            catch (Exception e) { Debug.LogWarning("DOTween: a tween's target threw, the tween is killed: " + e); return true; }
        }

        internal static void Kill(Tween t)
        {
            if (!t.active) return;
            t.active = false;
            if (_updating) _toKill.Add(t); else Despawn(t);
        }

        private static void Despawn(Tween t)
        {
            t.active = t.isPlaying = false;
            _active.Remove(t);
            Fire(t.onKill);
            if (t is Sequence s) foreach (var n in s.Nested()) Despawn(n);
        }

        internal static int KillTarget(object target, bool complete)
        {
            int n = 0;
            foreach (var t in _active.ToArray())
                if (t.active && Equals(t.target, target)) { t.Kill(complete); n++; }
            return n;
        }
    }

    internal static class Eases
    {
        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutQuad: return -t * (t - 2);
                case Ease.OutCubic: t -= 1; return t * t * t + 1;
                case Ease.InOutQuart: t *= 2; if (t < 1) return 0.5f * t * t * t * t; t -= 2; return -0.5f * (t * t * t * t - 2);
                case Ease.OutCirc: t -= 1; return Mathf.Sqrt(1 - t * t);
                case Ease.InOutCirc: t *= 2; if (t < 1) return -0.5f * (Mathf.Sqrt(1 - t * t) - 1); t -= 2; return 0.5f * (Mathf.Sqrt(1 - t * t) + 1);
                case Ease.OutBounce:
                    if (t < 1 / 2.75f) return 7.5625f * t * t;
                    if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
                // Ease.Unset lands here and stays linear, while DOTween's ease evaluator falls
                // back to OutQuad for a type it has no case for.
                default: return t;
            }
        }
    }
}
