// A plain stand-in for the Unity engine: immediate-mode GUI calls are recorded in the frame's
// list of what was drawn (UnityEngine.StandIn.FrameLoop.Drawn), which is the stand-in's screen.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal,
        Bold
    }

    public enum TextAnchor
    {
        UpperLeft,
        MiddleCenter
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        internal GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }

        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState { textColor = Color.white };
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
        public GUIStyle box { get; } = new GUIStyle { alignment = TextAnchor.MiddleCenter };
    }

    public sealed class GUIContent
    {
        public static readonly GUIContent none = new GUIContent();
    }

    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();
        public static Color color { get; set; } = Color.white;

        public static void Box(Rect position, GUIContent content)
        {
            Draw(position, null, null);
        }

        public static void Box(Rect position, string text, GUIStyle style)
        {
            Draw(position, text, null);
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Draw(position, text, null);
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            Draw(position, null, image);
        }

        /// <summary>
        /// The style is ignored and only position, text, GUI.color and texture are recorded,
        /// whereas Unity draws with the style's font, size, alignment and colour.
        /// </summary>
        private static void Draw(Rect position, string text, Texture image)
        {
            FrameLoop.drawn.Add(new GuiDraw(position, text, color, image));
        }
    }
}
