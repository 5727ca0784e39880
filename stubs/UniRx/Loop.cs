// Stand-in for UniRx's MainThreadDispatcher and MainThreadScheduler: timers, frames and coroutines on the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using UnityEngine;

namespace UniRx
{
    /// <summary>Runs actions on the loop at a game time (Time.time).</summary>
    internal sealed class LoopScheduler : IScheduler
    {
        internal static readonly LoopScheduler Instance = new LoopScheduler();
        public DateTimeOffset Now => DateTimeOffset.UnixEpoch.AddSeconds(Time.time);
        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action) => Schedule(state, TimeSpan.Zero, action);
        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action) => Schedule(state, dueTime - Now, action);
        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var d = new MultipleAssignmentDisposable();
            Engine.Schedule(Time.time + (float)Math.Max(0, dueTime.TotalSeconds), () => { if (!d.IsDisposed) d.Disposable = action(this, state); });
            return d;
        }
    }

    /// <summary>Steps run once a frame on the loop (Engine.OnUpdate) until they return false.</summary>
    internal static class FrameLoop
    {
        private static readonly List<Func<bool>> _steps = new List<Func<bool>>();
        private static bool _hooked;

        internal static void Add(Func<bool> step)
        {
            lock (_steps)
            {
                if (!_hooked) { _hooked = true; Engine.OnUpdate += Run; }
                _steps.Add(step);
            }
        }

        private static void Run()
        {
            Func<bool>[] steps;
            lock (_steps) steps = _steps.ToArray();
            foreach (var step in steps)
            {
                bool keep;
                try { keep = step(); }
                catch (Exception e) { Debug.LogException(e); keep = false; }
                if (!keep) lock (_steps) _steps.Remove(step);
            }
        }
    }

    /// <summary>The hidden DontDestroyOnLoad host of UniRx's coroutines.</summary>
    internal sealed class MainThreadDispatcher : MonoBehaviour
    {
        private static MainThreadDispatcher _instance;

        /// <summary>Starts the coroutine on the host; from another thread, at the next frame.</summary>
        internal static Coroutine Run(IEnumerator routine)
        {
            if (!Engine.IsLoopThread) { Engine.Post(() => Run(routine)); return null; }
            if (_instance == null)
            {
                var go = new GameObject("MainThreadDispatcher") { hideFlags = HideFlags.HideAndDontSave };
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<MainThreadDispatcher>();
            }
            return _instance.StartCoroutine(routine);
        }
    }
}
