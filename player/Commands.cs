using System;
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
        /// <summary>The active object at PATH ("Root/Child/..."), or null.</summary>
        public static GameObject Resolve(string path)
        {
            var parts = path.Trim('/').Split(new[] { '/' }, 2);
            foreach (var root in Object.FindObjectsOfType<Transform>().Where(t => t.parent == null && t.name == parts[0]))
            {
                var t = root;
                foreach (var name in parts.Length == 1 ? new string[0] : parts[1].Split('/'))
                    t = t?.Cast<Transform>().FirstOrDefault(c => c.name == name);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        /// <summary>Presses, releases and clicks the object at PATH, as a finger would.</summary>
        public static string Tap(string path)
        {
            var go = Resolve(path);
            if (go == null) return "no active object at " + path;
            var data = new PointerEventData(EventSystem.current) { pointerPress = go, position = Vector2.zero };
            foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
            foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
            var clicks = go.GetComponents<IPointerClickHandler>();
            foreach (var h in clicks) h.OnPointerClick(data);
            return clicks.Length == 0 ? "nothing to tap at " + path : "tapped " + path;
        }

        /// <summary>Types VALUE into the input field at PATH and ends the edit.</summary>
        public static string Text(string path, string value)
        {
            var field = Resolve(path)?.GetComponent<InputField>();
            if (field == null) return "no input field at " + path;
            field.Type(value);
            return "typed into " + path;
        }

        /// <summary>The active objects under PATH (or every root) with the text they show.</summary>
        public static string Dump(string path = null)
        {
            var sb = new StringBuilder();
            var roots = path == null
                ? Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject)
                : new[] { Resolve(path) }.Where(g => g != null);
            foreach (var root in roots) Write(sb, root.transform, 0);
            return sb.ToString();
        }

        private static void Write(StringBuilder sb, Transform t, int depth)
        {
            if (!t.gameObject.activeInHierarchy) return;
            sb.Append(' ', depth * 2).Append(t.name);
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
