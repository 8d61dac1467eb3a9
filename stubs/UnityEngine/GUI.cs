// Plain stand-in for the Unity engine, which can't be had here: GUI, GUILayout and Graphics render
// nothing. They keep what OnGUI and the scripts draw in the frame, for the host to show.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public enum TextAnchor { UpperCenter, MiddleLeft, MiddleCenter, MiddleRight }

    public enum ScaleMode { ScaleToFit }

    public class RectOffset
    {
        public RectOffset(int left, int right, int top, int bottom) { }
    }

    public class GUIStyleState
    {
        public Texture2D background;
    }

    public class GUIStyle
    {
        public int fontSize;
        public TextAnchor alignment;
        public bool stretchWidth, stretchHeight;
        public GUIStyleState normal = new GUIStyleState();
        public RectOffset padding, margin, overflow;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; alignment = other.alignment; }
    }

    public class GUISkin
    {
        public GUIStyle box = new GUIStyle(), label = new GUIStyle();
    }

    public class GUILayoutOption
    {
        internal float width = -1;
    }

    public static class GUI
    {
        // The text of each label and box drawn in the frame, and the fill of the meter's bar (-1 for none).
        public static readonly List<string> texts = new List<string>();
        public static float meter = -1;
        public static GUISkin skin = new GUISkin();

        public static void Label(Rect position, string text, GUIStyle style) { texts.Add(text); }
        public static void Box(Rect position, string text, GUIStyle style) { texts.Add(text); }
        public static void DrawTexture(Rect position, Texture2D image, ScaleMode scaleMode) { }
    }

    public static class GUILayout
    {
        static Rect area;

        public static void BeginArea(Rect screenRect) { area = screenRect; }
        public static void EndArea() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void Label(string text, params GUILayoutOption[] options) { GUI.texts.Add(text); }

        // A box of a set width fills that part of the area: the meter's bar.
        public static void Box(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.texts.Add(text);
            foreach (var option in options)
                if (option.width >= 0)
                    GUI.meter = option.width / area.width;
        }

        public static GUILayoutOption Width(float width) { return new GUILayoutOption { width = width }; }
        public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(); }
        public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(); }
        public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption(); }
    }

    public static class Graphics
    {
        // The meshes drawn in the frame.
        public static readonly List<Mesh> drawn = new List<Mesh>();

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { drawn.Add(mesh); }
    }

    public static class RenderSettings
    {
        public static Color fogColor;
    }
}
