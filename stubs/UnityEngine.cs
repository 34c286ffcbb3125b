// Stand-in for the Unity engine (UnityEngine): only the members the mod and the game's stand-in call.
// Rect, Color, Vector and Mathf do real arithmetic; GUI adds what it draws to GUI.Drawn, which stands in for the screen.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public struct Color : IEquatable<Color>
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color clear => new Color(0f, 0f, 0f, 0f);
        public static Color white => new Color(1f, 1f, 1f);
        public float this[int i]
        {
            // Indices other than 0, 1 and 2 read or write alpha here; Unity throws for any index
            // outside 0 to 3.
            get => i == 0 ? r : i == 1 ? g : i == 2 ? b : a;
            set { if (i == 0) r = value; else if (i == 1) g = value; else if (i == 2) b = value; else a = value; }
        }
        public bool Equals(Color o) => r == o.r && g == o.g && b == o.b && a == o.a;
        public override bool Equals(object o) => o is Color c && Equals(c);
        public override int GetHashCode() => (r, g, b, a).GetHashCode();
        /// <summary>
        /// Compares exactly here; Unity's == on Color treats colours within a tiny distance as
        /// equal.
        /// </summary>
        public static bool operator ==(Color x, Color y) => x.Equals(y);
        public static bool operator !=(Color x, Color y) => !x.Equals(y);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 operator *(Vector2 v, float f) => new Vector2(v.x * f, v.y * f);
        public static Vector2 operator +(Vector2 v, Vector2 w) => new Vector2(v.x + w.x, v.y + w.y);
        public static Vector2 operator -(Vector2 v, Vector2 w) => new Vector2(v.x - w.x, v.y - w.y);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Matrix4x4
    {
    }

    public struct Rect : IEquatable<Rect>
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 position => new Vector2(x, y);
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
        public float xMin { get => x; set { width += x - value; x = value; } }
        public float yMin { get => y; set { height += y - value; y = value; } }
        public float xMax { get => x + width; set => width = value - x; }
        public float yMax { get => y + height; set => height = value - y; }
        public bool Contains(Vector2 p) => p.x >= x && p.x < xMax && p.y >= y && p.y < yMax;
        public bool Equals(Rect o) => x == o.x && y == o.y && width == o.width && height == o.height;
        public override bool Equals(object o) => o is Rect r && Equals(r);
        public override int GetHashCode() => (x, y, width, height).GetHashCode();
        public static bool operator ==(Rect a, Rect b) => a.Equals(b);
        public static bool operator !=(Rect a, Rect b) => !a.Equals(b);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0:F1}, y:{1:F1}, width:{2:F1}, height:{3:F1})", x, y, width, height);
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Abs(float f) => Math.Abs(f);
        public static float Floor(float f) => (float)Math.Floor(f);
        public static float Ceil(float f) => (float)Math.Ceiling(f);
        public static float Sin(float f) => (float)Math.Sin(f);
    }

    public class Object
    {
        public string name;
        /// <summary>
        /// Empty here; Unity destroys the object.
        /// </summary>
        public static void Destroy(Object obj)
        {
        }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public enum TextureFormat { ARGB32 }

    public enum RenderTextureFormat { ARGB32 }

    public enum ScaleMode { StretchToFill, ScaleToFit }

    public enum TextAnchor { UpperLeft, UpperCenter, MiddleLeft }

    public class Texture2D : Texture
    {
        private Color[] pixels;
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height)
        {
        }
        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
            return true;
        }
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        /// <summary>
        /// Reads the array directly, so out-of-range coordinates throw; Unity clamps or wraps them
        /// by the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        /// <summary>
        /// Empty here; Unity uploads the set pixels to the GPU.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }
        public void Release()
        {
        }
    }

    public class Material
    {
        public Texture mainTexture;
    }

    public static class Graphics
    {
        /// <summary>
        /// Empty here; Unity copies the source's pixels into the destination.
        /// </summary>
        public static void CopyTexture(Texture src, Texture dst)
        {
        }
    }

    public class GUIStyle
    {
    }

    public enum EventType { Repaint, MouseDown, Used }

    public class Event
    {
        public static Event current = new Event();
        public EventType type;
        private Vector2 screenPosition;
        // As in Unity, the mouse position is read relative to the current group or scroll view.
        public Vector2 mousePosition { get => screenPosition - GUI.Offset; set => screenPosition = value; }
        public void Use() => type = EventType.Used;
    }

    public static class GUI
    {
        public struct DrawCall
        {
            public string What;
            public Rect Rect;
            public Color Color;
            public Texture Texture;
            public override string ToString() => $"{What} at {Rect} in {Color}";
        }

        // The screen: every draw in order, in screen coordinates; the host reads and clears it.
        public static readonly List<DrawCall> Drawn = new List<DrawCall>();
        public static Color color = Color.white;
        /// <summary>
        /// Stored only, and draws here ignore it, while Unity transforms all GUI drawing by it.
        /// </summary>
        public static Matrix4x4 matrix;
        private static readonly Stack<Vector2> groups = new Stack<Vector2>();
        public static Vector2 Offset => groups.Count == 0 ? Vector2.zero : groups.Peek();

        public static void BeginGroup(Rect position) => groups.Push(Offset + position.position);
        public static void EndGroup() => groups.Pop();

        public static void DrawTexture(Rect position, Texture image) => DrawTexture(position, image, ScaleMode.StretchToFill);
        /// <summary>
        /// Records the rect as given for any scale mode; Unity's ScaleToFit shrinks the image to
        /// keep its aspect ratio.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) =>
            Record(image?.name ?? $"texture {image?.width}x{image?.height}", position, image);
        public static void Label(Rect position, string text, GUIStyle style) => Record(text, position, null);

        public static void Record(string what, Rect position, Texture texture)
        {
            position.x += Offset.x;
            position.y += Offset.y;
            Drawn.Add(new DrawCall { What = what, Rect = position, Color = color, Texture = texture });
        }
    }
}
