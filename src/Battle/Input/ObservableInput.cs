/*
 * Turns the primary mouse button into gesture streams, using a small state machine kept in down,
 * downTime, dragging and longPressed. On the press it picks what lies under the pointer once.
 * While the button is held, moving more than DragDistance starts a drag, and staying still for
 * LongPressSeconds fires a long press. Release ends in a drop or a click. Subscribers get
 * InputInfo values built by Pick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

namespace Battle.Input
{
    /// <summary>
    /// Reads the pointer each frame and reports taps, long presses and drags, each with the
    /// button, card and field nearest to the pointer on screen.
    /// </summary>
    public class ObservableInput : MonoBehaviour
    {
        const float LongPressSeconds = 0.5f;
        const float DragDistance = 10f;
        const float HitRadius = 50f;

        readonly Subject<InputInfo> onClick = new Subject<InputInfo>();
        readonly Subject<InputInfo> onLongPress = new Subject<InputInfo>();
        readonly Subject<InputInfo> onDragStart = new Subject<InputInfo>();
        readonly Subject<InputInfo> onDrag = new Subject<InputInfo>();
        readonly Subject<InputInfo> onDrop = new Subject<InputInfo>();
        public IObservable<InputInfo> OnClick { get { return onClick; } }
        public IObservable<InputInfo> OnLongPress { get { return onLongPress; } }
        public IObservable<InputInfo> OnDragStart { get { return onDragStart; } }
        public IObservable<InputInfo> OnDrag { get { return onDrag; } }
        public IObservable<InputInfo> OnDrop { get { return onDrop; } }

        InputInfo down;
        float downTime;
        bool dragging;
        bool longPressed;

        void Update()
        {
            var point = UnityEngine.Input.mousePosition;
            if (UnityEngine.Input.GetMouseButtonDown(0))
            {
                down = Pick(point);
                downTime = Time.time;
                dragging = longPressed = false;
            }
            else if (down != null && UnityEngine.Input.GetMouseButton(0))
            {
                // Distance is measured in screen pixels from the press point: moving 12 px starts
                // a drag, 8 px does not.
                if (!dragging && Vector2.Distance(point, down.point) > DragDistance)
                {
                    dragging = true;
                    onDragStart.OnNext(down);
                }
                // During a drag each frame picks afresh, so onDrag and onDrop report what is under
                // the pointer now, while onDragStart reports what was under it at the press.
                if (dragging)
                {
                    onDrag.OnNext(Pick(point));
                }
                else if (!longPressed && Time.time - downTime >= LongPressSeconds)
                {
                    // Fires once per press. A drag can still follow a long press, since the drag
                    // check comes first.
                    longPressed = true;
                    onLongPress.OnNext(down);
                }
            }
            else if (down != null)
            {
                if (dragging)
                {
                    onDrop.OnNext(Pick(point));
                }
                else if (!longPressed)
                {
                    // A press released without dragging and before LongPressSeconds is a click,
                    // and it reports what was picked at the press.
                    onClick.OnNext(down);
                }
                // Clearing down leaves the held and release branches idle until the next press.
                down = null;
            }
        }

        InputInfo Pick(Vector3 point)
        {
            var manager = SingletonMonoBehaviour<BattleManager>.Instance;
            // Buttons and cards are projected with UICamera and fields with FieldCamera; only
            // cards on UICamera's layer are candidates.
            return new InputInfo
            {
                point = point,
                selected = new SelectedObject
                {
                    Button = Nearest(FindObjectsOfType<BattleButton>(), manager.UICamera, point),
                    // Cards on the field (triggers) are on the field's layer and are reached through their slot.
                    Card = Nearest(SingletonMonoBehaviour<CardManager>.Instance.GetCards().Where(x => x.gameObject.layer == manager.UICamera.gameObject.layer), manager.UICamera, point),
                    Field = Nearest(FindObjectsOfType<FieldController>(), manager.FieldCamera, point),
                },
            };
        }

        static T Nearest<T>(IEnumerable<T> items, Camera camera, Vector3 point) where T : Component
        {
            // Counts only active objects whose transform, projected to the screen, lies within
            // HitRadius (50 px) of the pointer. The nearest wins, ties keep the earlier item, and
            // no candidate gives null.
            return items.Where(x => x.gameObject.activeInHierarchy)
                        .Select(x => new { item = x, distance = Vector2.Distance(camera.WorldToScreenPoint(x.transform.position), point) })
                        .Where(x => x.distance <= HitRadius)
                        .OrderBy(x => x.distance)
                        .Select(x => x.item)
                        .FirstOrDefault();
        }
    }
}
