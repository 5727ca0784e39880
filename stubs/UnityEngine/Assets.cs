// Stand-in for Unity's assets (textures, sprites, materials, shaders, fonts, audio): blank values.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; } = 2;
        public virtual int height { get; set; } = 2;
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
    }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        /// <summary>The encoded image bytes this texture was loaded from (nothing is decoded).</summary>
        public byte[] rawData { get; private set; }
        /// <summary>
        /// Unity decodes PNG or JPG data and resizes the texture; this only keeps the bytes and
        /// returns true for any non-empty array.
        /// </summary>
        public bool LoadImage(byte[] data) { rawData = data; return data != null && data.Length > 0; }
        public void Apply() { }
        /// <summary>
        /// GetPixel always gives white and SetPixel ignores its color, unlike Unity, which stores
        /// pixels.
        /// </summary>
        public Color GetPixel(int x, int y) => Color.white;
        public void SetPixel(int x, int y, Color color) { }
        public byte[] EncodeToPNG() => rawData ?? new byte[0];
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public void Release() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture?.name };
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot);
    }

    public class Shader : Object
    {
        /// <summary>
        /// Never null here, unlike Unity, which gives null for an unknown shader name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name) => name.GetHashCode();
    }

    public class Material : Object
    {
        private readonly System.Collections.Generic.Dictionary<int, object> _values = new System.Collections.Generic.Dictionary<int, object>();
        public Material() { }
        public Material(Shader shader) { this.shader = shader; }
        /// <summary>
        /// Copies only the shader, whereas Unity's copy constructor also copies the property
        /// values.
        /// </summary>
        public Material(Material source) { shader = source?.shader; }
        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        private static int Id(string name) => Shader.PropertyToID(name);
        public void SetFloat(string name, float value) => _values[Id(name)] = value;
        public float GetFloat(string name) => _values.TryGetValue(Id(name), out var v) && v is float f ? f : 0f;
        public void SetInt(string name, int value) => _values[Id(name)] = value;
        public void SetColor(string name, Color value) => SetColor(Id(name), value);
        public void SetColor(int nameID, Color value) => _values[nameID] = value;
        public Color GetColor(string name) => GetColor(Id(name));
        public Color GetColor(int nameID) => _values.TryGetValue(nameID, out var v) && v is Color c ? c : Color.white;
        public void SetTexture(string name, Texture value) => _values[Id(name)] = value;
        public Texture GetTexture(string name) => _values.TryGetValue(Id(name), out var v) ? v as Texture : null;
        public void SetVector(string name, Vector4 value) => _values[Id(name)] = value;
        public bool HasProperty(string name) => true;
    }

    public class Font : Object { }
    public class Mesh : Object { }
    public class TextAsset : Object
    {
        public TextAsset() { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; internal set; } = "";
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text);
    }
    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }
    public class RuntimeAnimatorController : Object { }
    public class AnimationClip : Object { public float length = 1f; }
}
