// Stand-in for the engine's immediate-mode GUI used from OnGUI (GUI.Label with a GUIStyle): a label
// drawn is kept with its place and text, so whoever calls OnGUI can read what was drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        /// The labels drawn, oldest first; the host clears it before it sends OnGUI.
        public static readonly List<(Rect rect, string text)> Labels = new List<(Rect, string)>();

        public static void Label(Rect position, string text, GUIStyle style) => Labels.Add((position, text));
    }
}
