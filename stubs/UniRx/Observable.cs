// Stand-in for UniRx: the factories and operators the game calls, handed to System.Reactive on the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UniRx.Triggers;
using Rx = System.Reactive.Linq.Observable;
using RxDisposable = System.Reactive.Disposables.Disposable;

namespace UniRx
{
    public struct Unit { public static readonly Unit Default; }

    public readonly record struct Tuple<T1, T2>(T1 Item1, T2 Item2);

    public static class Disposable
    {
        public static readonly IDisposable Empty = RxDisposable.Empty;
        public static IDisposable Create(Action disposeAction) => RxDisposable.Create(disposeAction);
    }

    /// <summary>
    /// Only Add and Dispose are offered here, while UniRx's CompositeDisposable is also a
    /// collection, with Remove, Clear and Count.
    /// </summary>
    public sealed class CompositeDisposable : IDisposable
    {
        private readonly System.Reactive.Disposables.CompositeDisposable _inner = new System.Reactive.Disposables.CompositeDisposable();
        public void Add(IDisposable item) => _inner.Add(item);
        public void Dispose() => _inner.Dispose();
    }

    public static class Observable
    {
        // ---- factories; time runs on the frame loop's clock ----
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => Rx.Create(subscribe);
        public static IObservable<T> Throw<T>(Exception error) => Rx.Throw<T>(error);
        public static IObservable<T> Defer<T>(Func<IObservable<T>> observableFactory) => Rx.Defer(observableFactory);
        public static IObservable<T> Amb<T>(params IObservable<T>[] sources) => Rx.Amb(sources);
        public static IObservable<long> Timer(TimeSpan dueTime) => Rx.Timer(dueTime, LoopScheduler.Instance);

        // ---- operators ----
        // The unused optional argument lets System.ObservableExtensions.Subscribe win where `using System;` also brings it in.
        public static IDisposable Subscribe<T>(this IObservable<T> source, bool _ = false) => System.ObservableExtensions.Subscribe(source);
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, bool _ = false) => System.ObservableExtensions.Subscribe(source, onNext);
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);
        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) => Rx.Select(source, selector);
        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector) => Rx.SelectMany(source, selector);
        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) => Rx.Do(source, onNext);
        public static IObservable<T> Catch<T, TException>(this IObservable<T> source, Func<TException, IObservable<T>> errorHandler) where TException : Exception => Rx.Catch(source, errorHandler);
        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime) => Rx.Timeout(source, dueTime, LoopScheduler.Instance);
        /// <summary>
        /// Returns the connectable observable type of System.Reactive rather than UniRx's own
        /// IConnectableObservable interface.
        /// </summary>
        public static System.Reactive.Subjects.IConnectableObservable<T> PublishLast<T>(this IObservable<T> source) => Rx.PublishLast(source);
        public static IObservable<T> RefCount<T>(this System.Reactive.Subjects.IConnectableObservable<T> source) => Rx.RefCount(source);
        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source) => Rx.DistinctUntilChanged(source);
        public static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other) => Rx.TakeUntil(source, other);
        public static IObservable<T> Concat<T>(this IObservable<T> first, IObservable<T> second) => Rx.Concat(first, second);
        public static IObservable<T> Last<T>(this IObservable<T> source) => Rx.LastAsync(source);
        public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source) => Rx.Select(source, _ => Unit.Default);
        public static IObservable<T> ThrottleFrame<T>(this IObservable<T> source, int frameCount) => Rx.Throttle(source, _ => TimerFrame(frameCount));
        public static IObservable<T> RepeatUntilDestroy<T>(this IObservable<T> source, GameObject target) =>
            Rx.TakeUntil(Rx.Repeat(source), ObservableTriggerExtensions.DestroyTrigger(target).OnDestroyAsObservable());

        // ---- frames ----
        /// <summary>Publishes the property at the next frame and then whenever it changes; completes when the source object is destroyed.</summary>
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> propertySelector) where TSource : class =>
            Rx.Create<TProperty>(o =>
            {
                var alive = true;
                var first = true;
                var last = default(TProperty);
                FrameLoop.Add(() =>
                {
                    if (!alive) return false;
                    if (source is UnityEngine.Object u && u == null) { o.OnCompleted(); return false; }
                    TProperty v;
                    try { v = propertySelector(source); }
                    catch (Exception e) { o.OnError(e); return false; }
                    if (first || !EqualityComparer<TProperty>.Default.Equals(v, last)) { first = false; last = v; o.OnNext(v); }
                    return alive;
                });
                return RxDisposable.Create(() => alive = false);
            });

        // UniRx's TimerFrame: counts frameCount frames after the first frame it runs.
        private static IObservable<Unit> TimerFrame(int frameCount) =>
            Rx.Create<Unit>(o =>
            {
                var alive = true;
                var frame = 0;
                FrameLoop.Add(() =>
                {
                    if (!alive) return false;
                    if (frame++ < frameCount) return true;
                    o.OnNext(Unit.Default);
                    o.OnCompleted();
                    return false;
                });
                return RxDisposable.Create(() => alive = false);
            });

        // ---- coroutines ----
        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, IEnumerator> coroutine) =>
            FromCoroutine<T>((observer, cancellationToken) => Cancellable(coroutine(observer), observer, cancellationToken));

        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, CancellationToken, IEnumerator> coroutine) =>
            Rx.Create<T>(o =>
            {
                var cancel = new CancellationTokenSource();
                MainThreadDispatcher.Run(coroutine(o, cancel.Token));
                return RxDisposable.Create(cancel.Cancel);
            });

        public static IObservable<Unit> ToObservable(this IEnumerator coroutine) =>
            FromCoroutine<Unit>((observer, cancellationToken) => Wrap(coroutine, observer, cancellationToken));

        public static ObservableYieldInstruction<T> ToYieldInstruction<T>(this IObservable<T> source, bool throwOnError = true) =>
            new ObservableYieldInstruction<T>(source, throwOnError, CancellationToken.None);

        public static Coroutine StartAsCoroutine<T>(this IObservable<T> source) => StartAsCoroutine(source, _ => { }, e => ExceptionDispatchInfo.Throw(e));
        public static Coroutine StartAsCoroutine<T>(this IObservable<T> source, Action<Exception> onError) => StartAsCoroutine(source, _ => { }, onError);
        public static Coroutine StartAsCoroutine<T>(this IObservable<T> source, Action<T> onResult, Action<Exception> onError) =>
            MainThreadDispatcher.Run(Await(source, onResult, onError));

        private static IEnumerator Await<T>(IObservable<T> source, Action<T> onResult, Action<Exception> onError)
        {
            var instruction = new ObservableYieldInstruction<T>(source, false, CancellationToken.None);
            while (((IEnumerator)instruction).MoveNext()) yield return null;
            if (instruction.HasResult) onResult(instruction.Result);
            else if (instruction.HasError) onError(instruction.Error);
        }

        // As UniRx: an exception from the coroutine goes to the observer; the last Current is yielded once more.
        private static IEnumerator Cancellable<T>(IEnumerator enumerator, IObserver<T> observer, CancellationToken cancellationToken)
        {
            bool hasNext;
            do
            {
                try { hasNext = enumerator.MoveNext(); }
                catch (Exception e) { observer.OnError(e); yield break; }
                yield return enumerator.Current;
            } while (hasNext && !cancellationToken.IsCancellationRequested);
        }

        // As UniRx: an ObservableYieldInstruction that would throw reports its error to the observer instead.
        private static IEnumerator Wrap(IEnumerator enumerator, IObserver<Unit> observer, CancellationToken cancellationToken)
        {
            do
            {
                bool hasNext;
                try { hasNext = enumerator.MoveNext(); }
                catch (Exception e) { observer.OnError(e); yield break; }
                if (!hasNext) break;
                if (enumerator.Current is IYieldError y && y.ReThrow)
                {
                    y.ReThrow = false;
                    yield return y;
                    y.ReThrow = true;
                    if (y.Error != null) { observer.OnError(y.Error); yield break; }
                }
                else yield return enumerator.Current;
            } while (!cancellationToken.IsCancellationRequested);
            if (cancellationToken.IsCancellationRequested) yield break;
            observer.OnNext(Unit.Default);
            observer.OnCompleted();
        }

        // ---- Unity objects ----
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null) disposable.Dispose();
            else ObservableTriggerExtensions.DestroyTrigger(gameObject).AddDisposableOnDestroy(disposable);
            return disposable;
        }
        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable => AddTo(disposable, component == null ? null : component.gameObject);

        public static IObservable<Unit> OnClickAsObservable(this Button button)
        {
            var onClick = button.onClick;
            return new EventObservable<Unit>(o =>
            {
                UnityAction call = () => o.OnNext(Unit.Default);
                onClick.AddListener(call);
                return RxDisposable.Create(() => onClick.RemoveListener(call));
            });
        }

        public static IDisposable SubscribeToText(this IObservable<string> source, Text text) => System.ObservableExtensions.Subscribe(source, x => text.text = x);
    }

    /// <summary>A plain observable: as with UniRx's FromEvent, a handler that throws keeps its subscription.</summary>
    internal sealed class EventObservable<T> : IObservable<T>
    {
        private readonly Func<IObserver<T>, IDisposable> _subscribe;
        public EventObservable(Func<IObserver<T>, IDisposable> subscribe) { _subscribe = subscribe; }
        public IDisposable Subscribe(IObserver<T> observer) => _subscribe(observer);
    }

    internal interface IYieldError
    {
        bool ReThrow { get; set; }
        Exception Error { get; }
    }

    /// <summary>Waits in a coroutine for an observable to finish; keeps its last value or its error.</summary>
    public class ObservableYieldInstruction<T> : IEnumerator<T>, IYieldError
    {
        private readonly IDisposable _subscription;
        private readonly CancellationToken _cancel;
        private bool _reThrowOnError, _moveNext = true;
        private T _current;

        internal ObservableYieldInstruction(IObservable<T> source, bool reThrowOnError, CancellationToken cancel)
        {
            _reThrowOnError = reThrowOnError;
            _cancel = cancel;
            _subscription = System.ObservableExtensions.Subscribe(source, x => _current = x,
                e => { _moveNext = false; Error = e; },
                () => { _moveNext = false; HasResult = true; Result = _current; });
        }

        public bool HasError => Error != null;
        /// <summary>
        /// Internal here, while UniRx makes HasResult public and also exposes IsDone and
        /// IsCanceled, which this stub lacks.
        /// </summary>
        internal bool HasResult { get; private set; }
        public T Result { get; private set; }
        public Exception Error { get; private set; }
        bool IYieldError.ReThrow { get => _reThrowOnError; set => _reThrowOnError = value; }

        T IEnumerator<T>.Current => _current;
        object IEnumerator.Current => _current;
        bool IEnumerator.MoveNext()
        {
            if (!_moveNext)
            {
                if (_reThrowOnError && HasError) ExceptionDispatchInfo.Throw(Error);
                return false;
            }
            if (_cancel.IsCancellationRequested) { _moveNext = false; return false; }
            return true;
        }
        void IEnumerator.Reset() => throw new NotSupportedException();
        public void Dispose() => _subscription.Dispose();
    }
}
