// Stand-in for Unity's Input, immediate-mode GUI and RectTransformUtility: a key that a run presses, one finger that it
// presses and releases (Press/Release), and nothing is drawn.
namespace UnityEngine
{
    public enum KeyCode { None = 0, Escape = 27 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition { get; set; }
        private static bool held;
        private static int downFrame = -1;
        /// <summary>The finger touches the screen at the point from the next frame on (or moves there while held).</summary>
        public static void Press(Vector3 point) { mousePosition = point; if (!held) downFrame = Time.frameCount + 1; held = true; }
        public static void Release() => held = false;
        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];
        public static Touch GetTouch(int index) => touches[index];
        private static KeyCode _key;
        private static int _keyFrame = -1;
        /// <summary>Presses a key (the device's back key is Escape): GetKeyDown reports it during the next frame.</summary>
        public static void Press(KeyCode key) { _key = key; _keyFrame = Time.frameCount + 1; }
        public static bool GetKeyDown(KeyCode key) => key == _key && Time.frameCount == _keyFrame;
        public static bool GetMouseButton(int button) => held;
        public static bool GetMouseButtonDown(int button) => held && Time.frameCount == downFrame;
        public static bool GetMouseButtonUp(int button) => false;
    }

    public struct Matrix4x4
    {
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => new Matrix4x4();
    }

    public class GUIContent
    {
        public static GUIContent none => new GUIContent();
    }

    public static class GUI
    {
        public static Matrix4x4 matrix { get; set; }
        public static Color color { get; set; } = Color.white;
        public static bool Button(Rect position, string text) => false;
        public static void Box(Rect position, GUIContent content) { }
        public static void Label(Rect position, string text) { }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(screenPoint);
            return true;
        }
    }
}
