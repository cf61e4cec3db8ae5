// Stand-in for Unity's immediate-mode GUILayout. Nothing is drawn on screen: it records the
// controls drawn in a frame and answers the one control that the host clicks.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUILayout
    {
        private static string? _clicked;

        /// <summary>The controls drawn since the frame began.</summary>
        public static List<string> Drawn { get; } = new();

        /// <summary>Host side: starts a frame in which the control with this text is clicked.</summary>
        public static void BeginFrame(string? clicked)
        {
            _clicked = clicked;
            Drawn.Clear();
        }

        public static void BeginVertical() { }
        public static void EndVertical() { }

        public static bool Button(string text)
        {
            Drawn.Add($"[{text}]");
            return Click(text);
        }

        public static bool Toggle(bool value, string text)
        {
            Drawn.Add($"[{(value ? "x" : " ")}] {text}");
            return Click(text) ? !value : value;
        }

        private static bool Click(string text)
        {
            if (_clicked != text) return false;
            _clicked = null;
            return true;
        }
    }
}
