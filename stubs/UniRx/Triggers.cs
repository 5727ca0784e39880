// Stand-in for UniRx.Triggers: components that turn Unity messages and UI events into observables.
using System;
using System.Reactive.Subjects;
using UnityEngine;
using UnityEngine.EventSystems;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx.Triggers
{
    public static class ObservableTriggerExtensions
    {
        /// <summary>
        /// Like the four below, this throws on a null component, where UniRx returns an empty
        /// stream.
        /// </summary>
        public static IObservable<Unit> UpdateAsObservable(this Component component) => GetOrAdd<ObservableUpdateTrigger>(component.gameObject).UpdateAsObservable();
        public static IObservable<PointerEventData> OnPointerDownAsObservable(this UIBehaviour component) => GetOrAdd<ObservablePointerDownTrigger>(component.gameObject).OnPointerDownAsObservable();
        public static IObservable<PointerEventData> OnPointerUpAsObservable(this UIBehaviour component) => GetOrAdd<ObservablePointerUpTrigger>(component.gameObject).OnPointerUpAsObservable();
        public static IObservable<PointerEventData> OnPointerExitAsObservable(this UIBehaviour component) => GetOrAdd<ObservablePointerExitTrigger>(component.gameObject).OnPointerExitAsObservable();
        public static IObservable<PointerEventData> OnPointerClickAsObservable(this UIBehaviour component) => GetOrAdd<ObservablePointerClickTrigger>(component.gameObject).OnPointerClickAsObservable();

        private static T GetOrAdd<T>(GameObject gameObject) where T : Component => gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();

        /// <summary>The object's destroy trigger; one that never wakes (inactive object) is watched each frame instead.</summary>
        internal static ObservableDestroyTrigger DestroyTrigger(GameObject gameObject)
        {
            var trigger = GetOrAdd<ObservableDestroyTrigger>(gameObject);
            if (!trigger.awoken && !trigger.watched)
            {
                trigger.watched = true;
                FrameLoop.Add(() =>
                {
                    if (trigger.destroyed) { trigger.OnDestroy(); return false; }
                    return !trigger.awoken;
                });
            }
            return trigger;
        }
    }

    public class ObservableDestroyTrigger : MonoBehaviour
    {
        private bool _calledDestroy;
        [NonSerialized] internal bool watched;
        private readonly Subject<Unit> _onDestroy = new Subject<Unit>();
        private readonly System.Reactive.Disposables.CompositeDisposable _disposables = new System.Reactive.Disposables.CompositeDisposable();

        internal void OnDestroy()
        {
            if (_calledDestroy) return;
            _calledDestroy = true;
            _disposables.Dispose();
            _onDestroy.OnNext(Unit.Default);
            _onDestroy.OnCompleted();
        }

        internal IObservable<Unit> OnDestroyAsObservable() => _calledDestroy ? Rx.Return(Unit.Default) : _onDestroy;
        internal void AddDisposableOnDestroy(IDisposable disposable) { if (_calledDestroy) disposable.Dispose(); else _disposables.Add(disposable); }
    }

    /// <summary>
    /// UniRx completes each trigger's stream when its object is destroyed; the triggers in this
    /// stub never call OnCompleted, so subscribers stay attached.
    /// </summary>
    public class ObservableUpdateTrigger : MonoBehaviour
    {
        private readonly Subject<Unit> _update = new Subject<Unit>();
        private void Update() => _update.OnNext(Unit.Default);
        public IObservable<Unit> UpdateAsObservable() => _update;
    }

    public class ObservablePointerDownTrigger : MonoBehaviour, IPointerDownHandler
    {
        private readonly Subject<PointerEventData> _subject = new Subject<PointerEventData>();
        void IPointerDownHandler.OnPointerDown(PointerEventData eventData) => _subject.OnNext(eventData);
        public IObservable<PointerEventData> OnPointerDownAsObservable() => _subject;
    }

    public class ObservablePointerUpTrigger : MonoBehaviour, IPointerUpHandler
    {
        private readonly Subject<PointerEventData> _subject = new Subject<PointerEventData>();
        void IPointerUpHandler.OnPointerUp(PointerEventData eventData) => _subject.OnNext(eventData);
        public IObservable<PointerEventData> OnPointerUpAsObservable() => _subject;
    }

    public class ObservablePointerExitTrigger : MonoBehaviour, IPointerExitHandler
    {
        private readonly Subject<PointerEventData> _subject = new Subject<PointerEventData>();
        void IPointerExitHandler.OnPointerExit(PointerEventData eventData) => _subject.OnNext(eventData);
        public IObservable<PointerEventData> OnPointerExitAsObservable() => _subject;
    }

    public class ObservablePointerClickTrigger : MonoBehaviour, IPointerClickHandler
    {
        private readonly Subject<PointerEventData> _subject = new Subject<PointerEventData>();
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData) => _subject.OnNext(eventData);
        public IObservable<PointerEventData> OnPointerClickAsObservable() => _subject;
    }

    public class ObservableDropTrigger : MonoBehaviour, IDropHandler
    {
        private readonly Subject<PointerEventData> _subject = new Subject<PointerEventData>();
        void IDropHandler.OnDrop(PointerEventData eventData) => _subject.OnNext(eventData);
        public IObservable<PointerEventData> OnDropAsObservable() => _subject;
    }

    public class ObservableDragTrigger : MonoBehaviour, IDragHandler
    {
        private readonly Subject<PointerEventData> _subject = new Subject<PointerEventData>();
        void IDragHandler.OnDrag(PointerEventData eventData) => _subject.OnNext(eventData);
        public IObservable<PointerEventData> OnDragAsObservable() => _subject;
    }

    /// <summary>
    /// UniRx's ObservableEventTrigger covers every EventSystems handler interface; this stub
    /// answers only begin-drag, drag, end-drag and scroll.
    /// </summary>
    public class ObservableEventTrigger : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        private readonly Subject<PointerEventData> _beginDrag = new Subject<PointerEventData>(), _drag = new Subject<PointerEventData>(),
            _endDrag = new Subject<PointerEventData>(), _scroll = new Subject<PointerEventData>();
        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData) => _beginDrag.OnNext(eventData);
        void IDragHandler.OnDrag(PointerEventData eventData) => _drag.OnNext(eventData);
        void IEndDragHandler.OnEndDrag(PointerEventData eventData) => _endDrag.OnNext(eventData);
        void IScrollHandler.OnScroll(PointerEventData eventData) => _scroll.OnNext(eventData);
        public IObservable<PointerEventData> OnBeginDragAsObservable() => _beginDrag;
        public IObservable<PointerEventData> OnDragAsObservable() => _drag;
        public IObservable<PointerEventData> OnEndDragAsObservable() => _endDrag;
        public IObservable<PointerEventData> OnScrollAsObservable() => _scroll;
    }
}
