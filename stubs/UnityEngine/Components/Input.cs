// Stand-in for the Unity engine's Input, Touch, TouchPhase and KeyCode (UnityEngine): only the members this project calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public partial struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    // The host sets the pointer and touches between frames (SetMouse, SetTouches). A press counts for one
    // frame: after the frame's updates and coroutines, Down clears, ended touches go and the rest turn
    // stationary.
    public static partial class Input
    {
        private static Touch[] _touches = new Touch[0];
        private static readonly bool[] _held = new bool[3];
        private static readonly bool[] _down = new bool[3];
        private static readonly HashSet<KeyCode> _keysHeld = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();

        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition { get; private set; }
        public static int touchCount => _touches.Length;

        public static bool GetMouseButtonDown(int button) => _down[button];

        public static bool GetKeyDown(KeyCode key) => _keysDown.Contains(key);

        // Host: moves the pointer to POSITION with BUTTON held or released.
        public static void SetMouse(Vector3 position, int button, bool pressed)
        {
            mousePosition = position;
            _down[button] |= pressed && !_held[button];
            _held[button] = pressed;
            Watch();
        }

        // Host: presses or releases KEY (Escape is the device back button).
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && _keysHeld.Add(key))
            {
                _keysDown.Add(key);
            }
            if (!pressed)
            {
                _keysHeld.Remove(key);
            }
            Watch();
        }

        // Host: the touches on the screen this frame.
        public static void SetTouches(params Touch[] touches)
        {
            _touches = (Touch[])touches.Clone();
            Watch();
        }

        private static void Watch()
        {
            EngineHost.BeforeOnGUI -= EndFrame;
            EngineHost.BeforeOnGUI += EndFrame;
        }

        private static void EndFrame()
        {
            System.Array.Clear(_down);
            _keysDown.Clear();
            _touches = System.Array.FindAll(_touches, t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled);
            for (int i = 0; i < _touches.Length; i++)
            {
                _touches[i].phase = TouchPhase.Stationary;
            }
        }
    }
}
