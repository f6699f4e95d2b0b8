// Stand-in for the screen of the Unity engine's immediate-mode GUI (UnityEngine): the host reads the controls of the last OnGUI pass and presses or types into them.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUIRecorder
    {
        static List<string> current = new List<string>();
        static List<string> last = new List<string>();
        static int pass;
        static string pressLabel, typeLabel, typeText;
        static int pressPass = -1, typePass = -1;
        static string lastLabel;

        static GUIRecorder()
        {
            EngineHost.BeforeOnGUI += () =>
            {
                last = current;
                current = new List<string>();
                lastLabel = null;
                pass++;
            };
        }

        // The controls of the last complete OnGUI pass, in order, e.g. `Button "LIVE"`.
        public static IReadOnlyList<string> Controls => last;

        // The next pass's Button labelled label returns true once; false if the last pass had no such button.
        public static bool Press(string label)
        {
            pressLabel = label;
            pressPass = pass + 1;
            return last.Contains(Quote("Button", label));
        }

        // The next pass's TextField right after a Label with that text returns text; false if the last pass had no such label.
        public static bool Type(string label, string text)
        {
            typeLabel = label;
            typeText = text;
            typePass = pass + 1;
            return last.Contains(Quote("Label", label));
        }

        internal static void Label(string text)
        {
            current.Add(Quote("Label", text));
            lastLabel = text;
        }

        internal static bool Button(string text)
        {
            current.Add(Quote("Button", text));
            lastLabel = null;
            if (pressPass == pass && pressLabel == text)
            {
                pressPass = -1;
                return true;
            }
            return false;
        }

        internal static string TextField(string text)
        {
            if (typePass == pass && typeLabel == lastLabel)
            {
                typePass = -1;
                text = typeText;
            }
            current.Add(Quote("TextField", text));
            lastLabel = null;
            return text;
        }

        static string Quote(string kind, string text)
        {
            return kind + " \"" + text + "\"";
        }
    }
}
