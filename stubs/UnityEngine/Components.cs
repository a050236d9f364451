// Stand-in for Unity's engine: built-in components and assets (camera, renderers, colliders, audio, textures); nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>An orthographic camera mapping screen pixels to world points and back.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;

        public static Camera main
        {
            get
            {
                var cams = allCameras;
                // In Unity, Camera.main gives null when no enabled camera is tagged MainCamera;
                // this stub instead falls back to the lowest-depth enabled camera.
                return cams.FirstOrDefault(c => c.tag == "MainCamera") ?? cams.FirstOrDefault();
            }
        }
        public static Camera[] allCameras
        {
            get { return Object.FindObjectsOfType<Camera>().Where(c => c.enabled).OrderBy(c => c.depth).ToArray(); }
        }

        float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }
        /// <summary>
        /// This always maps as an orthographic camera, where Unity uses a perspective projection
        /// for a perspective camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 local = new Vector3((p.x - Screen.width / 2f) * UnitsPerPixel, (p.y - Screen.height / 2f) * UnitsPerPixel, p.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            return new Vector3(local.x / UnitsPerPixel + Screen.width / 2f, local.y / UnitsPerPixel + Screen.height / 2f, local.z);
        }
        public Ray ScreenPointToRay(Vector3 p) { return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), transform.forward); }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; }
        public void SetFloat(string property, float value) { floats[property] = value; }
        public float GetFloat(string property) { float v; return floats.TryGetValue(property, out v) ? v : 0f; }
    }

    public class Shader : Object
    {
    }

    public class Renderer : Component
    {
        public Material material = new Material((Shader)null);
    }
    public class MeshRenderer : Renderer { }

    public class Mesh : Object
    {
    }
    public class MeshFilter : Component
    {
        public Mesh mesh = new Mesh();
        public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
    }

    public class Collider : Component
    {
    }
    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
    }
    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        public virtual bool OverlapPoint(Vector2 point) { return false; }
    }
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public override bool OverlapPoint(Vector2 point)
        {
            Vector3 local = transform.InverseTransformPoint(point);
            return Math.Abs(local.x - offset.x) <= size.x / 2f && Math.Abs(local.y - offset.y) <= size.y / 2f;
        }
    }
    public class Rigidbody : Component
    {
    }

    public struct RaycastHit
    {
        public Collider collider;
    }
    public static class Physics
    {
        /// <summary>
        /// This always returns no hits, unlike Unity, which reports every collider the ray crosses.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask) { return new RaycastHit[0]; }
    }
    public static class Physics2D
    {
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = -1)
        {
            // The layerMask is ignored here, while Unity's Physics2D.OverlapPointAll returns only
            // colliders on the masked layers.
            return Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && c.OverlapPoint(point)).ToArray();
        }
    }

    public class AudioClip : Object
    {
    }
    public class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }
        public void Stop() { isPlaying = false; }
        /// <summary>
        /// PlayOneShot plays nothing and leaves isPlaying false, whereas in Unity the source plays
        /// the clip.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }

    public class Animation : Behaviour
    {
    }
    public class Animator : Behaviour
    {
        public void SetTrigger(string name) { }
        public void StopPlayback() { }
    }
    public class ParticleSystem : Component
    {
        public void Emit(int count) { }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }
    public class Texture2D : Texture
    {
        byte[] data = new byte[0];
        public TextureFormat format;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.width = width; this.height = height; this.format = format; }
        /// <summary>Keeps the bytes; reads the size from a PNG header, else keeps the old size.</summary>
        public bool LoadImage(byte[] bytes)
        {
            data = bytes ?? new byte[0];
            if (data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            // This returns true for any bytes, including non-image data, and decodes no pixels;
            // Unity decodes the image and returns false when the bytes are not a PNG or JPG it can
            // read.
            return true;
        }
        public void Apply() { }
        public void SetPixels(Color[] colors) { }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) { return new Color[blockWidth * blockHeight]; }
        /// <summary>Places the textures in rows (no pixels are copied), sizes this texture to fit, and returns each one's rect in 0..1 units.</summary>
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize)
        {
            var placed = new Rect[textures.Length];
            int x = 0, y = 0, rowHeight = 0, w = 1;
            for (int i = 0; i < textures.Length; i++)
            {
                if (x > 0 && x + textures[i].width > maximumAtlasSize) { x = 0; y += rowHeight + padding; rowHeight = 0; }
                placed[i] = new Rect(x, y, textures[i].width, textures[i].height);
                x += textures[i].width + padding;
                w = Math.Max(w, x - padding);
                rowHeight = Math.Max(rowHeight, textures[i].height);
            }
            width = w;
            height = Math.Max(1, y + rowHeight);
            for (int i = 0; i < placed.Length; i++)
                placed[i] = new Rect(placed[i].x / width, placed[i].y / height, placed[i].width / width, placed[i].height / height);
            return placed;
        }
    }

    public class TextAsset : Object
    {
        readonly string content;
        public TextAsset(string text) { content = text; }
        public string text { get { return content; } }
        public override string ToString() { return content; }
    }

    public struct CharacterInfo
    {
        public int index;
        public float width;
        public int size;
        public FontStyle style;
        public Rect uv;
        public Rect vert;
        public int advance { get { return (int)width; } set { width = value; } }
    }

    /// <summary>A font with fixed glyph metrics: each character is about half the font size wide.</summary>
    public class Font : Object
    {
        public int fontSize = 16;
        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal)
        {
            int s = size > 0 ? size : fontSize;
            float w = ch == ' ' ? s * 0.3f : s * 0.55f;
            info = new CharacterInfo { index = ch, width = w, size = s, style = style, vert = new Rect(0, 0, w, -s), uv = new Rect(0, 0, 0, 0) };
            // This is always true, where Unity returns false for a character not yet in the font
            // texture.
            return true;
        }
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    /// <summary>The device's Java side: answers the android.os.Build facts that the code reads.</summary>
    public class AndroidJavaObject : IDisposable
    {
        static readonly Dictionary<string, object> statics = new Dictionary<string, object>
        {
            { "android.os.Build.MODEL", "Stand-in Phone" }, { "android.os.Build.BRAND", "stand-in" }, { "android.os.Build$VERSION.SDK_INT", 24 },
        };
        readonly string className;
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }
        /// <summary>
        /// Values come from the fixed table above rather than from the device, as they would in
        /// Unity; a field not listed gives default(T).
        /// </summary>
        public T GetStatic<T>(string field) { object v; return statics.TryGetValue(className + "." + field, out v) ? (T)v : default(T); }
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum FontStyle { Normal }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum HideFlags { HideInHierarchy = 1, HideAndDontSave = 61 }
    public enum LogType { Log }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MultilineAttribute : Attribute { public MultilineAttribute() { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
