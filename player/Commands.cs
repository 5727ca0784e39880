using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    /// <summary>The touch screen and display: taps, typing and a dump of what the screen shows.</summary>
    public static class Commands
    {
        /// <summary>The active object at PATH ("Root/Child/..."); a step "name#n" is the n-th (from #0) of the siblings of that name.</summary>
        public static GameObject Resolve(string path)
        {
            var parts = path.Trim('/').Split(new[] { '/' }, 2);
            foreach (var root in Named(Roots(), parts[0]))
            {
                var t = root;
                foreach (var name in parts.Length == 1 ? new string[0] : parts[1].Split('/'))
                    t = t == null ? null : Named(t.Cast<Transform>(), name).FirstOrDefault();
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        private static Transform[] Roots() => Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).ToArray();

        private static IEnumerable<Transform> Named(IEnumerable<Transform> siblings, string step)
        {
            var hash = step.LastIndexOf('#');
            if (hash > 0 && int.TryParse(step.Substring(hash + 1), out var n) && !siblings.Any(t => t.name == step))
                return siblings.Where(t => t.name == step.Substring(0, hash)).Skip(n).Take(1);
            return siblings.Where(t => t.name == step);
        }

        /// <summary>The step that names T among its siblings: its name, with "#n" where the name repeats.</summary>
        private static string Step(Transform t)
        {
            var same = (t.parent == null ? Roots() : t.parent.Cast<Transform>()).Where(s => s.name == t.name).ToList();
            return same.Count > 1 ? t.name + "#" + same.IndexOf(t) : t.name;
        }

        /// <summary>The PATH that names the object, as dump shows it.</summary>
        public static string PathOf(Component c) => c.transform.parent == null ? Step(c.transform) : PathOf(c.transform.parent) + "/" + Step(c.transform);

        /// <summary>
        /// Presses, releases and clicks the object at PATH, as a finger would. An object with no pointer handler
        /// (the battle board, which reads the finger from Input) is pressed and released where it is shown.
        /// </summary>
        public static string Tap(string path)
        {
            var go = Resolve(path);
            if (go == null) return "no active object at " + path;
            Down(go);
            return Up(go) ? "tapped " + path : "nothing to tap at " + path;
        }

        /// <summary>The object that the finger holds down (hold), until release.</summary>
        private static GameObject _held;

        /// <summary>The finger goes down on the object at PATH and stays there, through wait and dump, until release.</summary>
        public static string Hold(string path)
        {
            var go = Resolve(path);
            if (go == null) return "no active object at " + path;
            Down(_held = go);
            return "holding " + path;
        }

        /// <summary>The held finger leaves the screen.</summary>
        public static string Release()
        {
            if (_held == null) return "nothing held";
            Up(_held);
            _held = null;
            return "released";
        }

        /// <summary>The finger goes down on the object: through its pointer handlers, or where it is shown when it has none.</summary>
        private static void Down(GameObject go)
        {
            if (go.GetComponents<IEventSystemHandler>().Length == 0) Press(go.transform.position);
            var data = new PointerEventData(EventSystem.current) { pointerPress = go, position = Vector2.zero };
            foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
        }

        /// <summary>The finger leaves the object, clicking it; false when nothing takes the click.</summary>
        private static bool Up(GameObject go)
        {
            if (go.GetComponents<IEventSystemHandler>().Length == 0)
            {
                Input.Release();
                Engine.RunFrames(2);
                return true;
            }
            var data = new PointerEventData(EventSystem.current) { pointerPress = go, position = Vector2.zero };
            foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
            var clicks = go.GetComponents<IPointerClickHandler>();
            foreach (var h in clicks) h.OnPointerClick(data);
            return clicks.Length > 0;
        }

        /// <summary>The finger touches the screen at the point (or moves there) and stays for two frames.</summary>
        private static void Press(Vector3 point)
        {
            Input.Press(point);
            Engine.RunFrames(2);
        }

        /// <summary>
        /// Presses the object at FROM, moves to TO and releases there. A draggable control (a list's card or emote)
        /// is picked up and dropped on the drop handler at TO; the battle board reads the finger from Input. The
        /// stand-in lays out no UI, so where both are shown at one point the finger leaves FROM upward, or downward
        /// when DOWN says so, as a pull out of the deck is.
        /// </summary>
        public static string Drag(string from, string to, bool down = false)
        {
            var go = Resolve(from);
            if (go == null) return "no active object at " + from;
            var drags = go.GetComponents<IBeginDragHandler>();
            if (drags.Length == 0)
            {
                var target = Resolve(to);
                if (target == null) return "no active object at " + to;
                Press(go.transform.position);
                Press(target.transform.position);
                Input.Release();
                Engine.RunFrames(2);
                return "dragged " + from + " to " + to;
            }
            var data = new PointerEventData(EventSystem.current) { pointerDrag = go, pressPosition = go.transform.position, dragging = true };
            var move = (Vector2)(Resolve(to)?.transform.position ?? go.transform.position) - data.pressPosition;
            data.position = data.pressPosition + (move == Vector2.zero ? new Vector2(0, down ? -100 : 100) : move);
            foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
            foreach (var h in drags) h.OnBeginDrag(data);
            foreach (var h in go.GetComponents<IDragHandler>()) h.OnDrag(data);
            // The drop areas show once the item is picked up.
            Engine.RunFrames(3);
            var drop = Resolve(to)?.GetComponentInParent<IDropHandler>();
            drop?.OnDrop(data);
            foreach (var h in go.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
            Engine.RunFrames(2);
            return drop == null ? "nothing to drop on at " + to : "dragged " + from + " to " + to;
        }

        /// <summary>Types VALUE into the input field at PATH and ends the edit, or chooses the option shown as VALUE in the dropdown there.</summary>
        public static string Text(string path, string value)
        {
            var go = Resolve(path);
            var dropdown = go?.GetComponents<Dropdown>().FirstOrDefault();
            if (dropdown != null)
            {
                var index = dropdown.options.FindIndex(o => o.text == value);
                if (index < 0) return "no option " + value + " at " + path;
                dropdown.value = index;
                return "chose " + value + " at " + path;
            }
            var field = go?.GetComponents<InputField>().FirstOrDefault();
            if (field == null) return "no input field at " + path;
            field.Type(value);
            return "typed into " + path;
        }

        /// <summary>The device's back key: a web view on screen takes it, as the native view over the game does; else the game reads it.</summary>
        public static string Back()
        {
            var view = Object.FindObjectsOfType<UniWebView>().LastOrDefault(v => v.IsShowing);
            if (view != null)
            {
                view.Close();
                return "closed the web view";
            }
            Input.Press(KeyCode.Escape);
            return "pressed back";
        }

        /// <summary>The active objects under PATH (or every root) with the text they show.</summary>
        public static string Dump(string path = null)
        {
            var sb = new StringBuilder();
            var roots = path == null
                ? Roots().Select(t => t.gameObject)
                : new[] { Resolve(path) }.Where(g => g != null);
            foreach (var root in roots) Write(sb, root.transform, 0);
            return sb.ToString();
        }

        private static void Write(StringBuilder sb, Transform t, int depth)
        {
            if (!t.gameObject.activeInHierarchy) return;
            sb.Append(' ', depth * 2).Append(Step(t));
            var text = t.GetComponents<Component>().Select(ShownText).FirstOrDefault(s => s != null);
            if (!string.IsNullOrEmpty(text)) sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
            if (t.GetComponents<IPointerClickHandler>().Length > 0) sb.Append(" [tap]");
            sb.AppendLine();
            for (int i = 0; i < t.childCount; i++) Write(sb, t.GetChild(i), depth + 1);
        }

        private static string ShownText(Component c) => c switch
        {
            Text text => text.text,
            InputField field => field.text,
            _ => c.GetType().GetProperty("text")?.GetValue(c) as string,
        };
    }
}
