// Stand-in for Unity's rendering components (cameras, renderers): they hold their values; nothing is drawn.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main => FindObjectOfType<Camera>();
        public float orthographicSize = 5f;
        public bool orthographic;
        public float fieldOfView = 60f;
        public Color backgroundColor;
        public int cullingMask = -1;
        public float depth;
        public RenderTexture targetTexture;
        /// <summary>
        /// These return the point unchanged; Unity projects it through the camera's view and
        /// projection.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 p) => p;
        public Vector3 ScreenToWorldPoint(Vector3 p) => p;
        public Vector3 WorldToViewportPoint(Vector3 p) => p;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material { get; set; } = new Material();
        public Material sharedMaterial { get => material; set => material = value; }
        public Material[] materials { get; set; } = new Material[0];
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public bool isVisible => enabled;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
        public Vector2 size;
    }
}
