// Stand-in for the Unity engine's immediate-mode GUI (UnityEngine GUI, GUILayout, GUISkin, GUIStyle): draws nothing, records each pass's controls in GUIRecorder.
namespace UnityEngine
{
    public enum TextAnchor
    {
        MiddleRight = 5
    }

    public partial class GUIStyle
    {
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
    }

    public partial class GUISkin : ScriptableObject
    {
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle textField { get; set; } = new GUIStyle();
    }

    public static partial class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();
    }

    public sealed partial class GUILayoutOption
    {
    }

    public static partial class GUILayout
    {
        public static void BeginArea(Rect screenRect)
        {
        }

        public static void EndArea()
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void BeginVertical(params GUILayoutOption[] options)
        {
        }

        public static void EndVertical()
        {
        }

        /// <summary>
        /// The position comes back unchanged because nothing scrolls here. In Unity the call
        /// returns the position as moved by the user.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        public static void Space(float pixels)
        {
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
            GUIRecorder.Label(text);
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return GUIRecorder.Button(text);
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            return GUIRecorder.TextField(text);
        }

        /// <summary>
        /// Layout options here carry no value and are ignored by every call that takes them. In
        /// Unity they size the control.
        /// </summary>
        public static GUILayoutOption ExpandWidth(bool expand)
        {
            return new GUILayoutOption();
        }

        public static GUILayoutOption ExpandHeight(bool expand)
        {
            return new GUILayoutOption();
        }

        public static GUILayoutOption MinWidth(float minWidth)
        {
            return new GUILayoutOption();
        }
    }
}
