// Stand-in for the Unity engine's Input and KeyCode (UnityEngine): only the members this project calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27
    }

    // The host sets the pointer (SetMouse) and presses keys (PressKey) between frames; there are no
    // touches. A press counts for one frame: after the frame's updates and coroutines, Down clears.
    public static partial class Input
    {
        private static readonly bool[] _held = new bool[3];
        private static readonly bool[] _down = new bool[3];

        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition { get; private set; }
        public static int touchCount => 0;

        public static bool GetMouseButtonDown(int button) => _down[button];

        private static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => _keysDown.Contains(key);

        // Host: KEY goes down for the next frame.
        public static void PressKey(KeyCode key)
        {
            _keysDown.Add(key);
            EngineHost.BeforeOnGUI -= EndFrame;
            EngineHost.BeforeOnGUI += EndFrame;
        }

        // Host: moves the pointer to POSITION with BUTTON held or released.
        public static void SetMouse(Vector3 position, int button, bool pressed)
        {
            mousePosition = position;
            _down[button] |= pressed && !_held[button];
            _held[button] = pressed;
            EngineHost.BeforeOnGUI -= EndFrame;
            EngineHost.BeforeOnGUI += EndFrame;
        }

        private static void EndFrame()
        {
            System.Array.Clear(_down);
            _keysDown.Clear();
        }
    }
}
