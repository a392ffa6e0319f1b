// Stand-in for Unity's old GUI (state only): GUI.Label, GUIStyle, GUIText, GUITexture, TextAnchor.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public sealed class GUIStyle
    {
        internal string m_Name;
        public static implicit operator GUIStyle(string str) { return new GUIStyle { m_Name = str }; }
    }

    public static class GUI
    {
        // The labels drawn by OnGUI in the current frame.
        internal static readonly List<KeyValuePair<Rect, string>> s_Labels = new List<KeyValuePair<Rect, string>>();
        /// <summary>
        /// The style is ignored and nothing is drawn. The label is only recorded in s_Labels, while
        /// Unity renders it on screen.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) { s_Labels.Add(new KeyValuePair<Rect, string>(position, text)); }
    }

    public sealed class GUIText : Behaviour
    {
        public string text = "";
        public Font font;
        public int fontSize;
        public float lineSpacing = 1f;
        public bool richText = true;
        public TextAnchor anchor;
    }

    public sealed class GUITexture : Behaviour
    {
        public Rect pixelInset;
        public Texture texture;
    }
}
