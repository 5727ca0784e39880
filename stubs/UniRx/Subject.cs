// Stand-in for UniRx's Subject: System.Reactive's Subject under UniRx's name.
using System;

namespace UniRx
{
    /// <summary>
    /// Unlike UniRx's Subject, this has no HasObservers or Dispose.
    /// </summary>
    public class Subject<T> : IObservable<T>, IObserver<T>
    {
        private readonly System.Reactive.Subjects.Subject<T> _subject = new System.Reactive.Subjects.Subject<T>();
        public void OnNext(T value) => _subject.OnNext(value);
        public void OnError(Exception error) => _subject.OnError(error);
        public void OnCompleted() => _subject.OnCompleted();
        public IDisposable Subscribe(IObserver<T> observer) => _subject.Subscribe(observer);
    }
}
