// Stand-in for the Unity engine's Time and Debug (UnityEngine): only the members this project calls.
using System;

namespace UnityEngine
{
    // The frame clock: the host advances it by a fixed step each frame.
    public static partial class Time
    {
        internal static double now;

        public static float time => (float)now;
        public static float deltaTime { get; private set; }
        public static float unscaledTime => (float)now;
        public static int frameCount { get; private set; }

        internal static void Advance(float step)
        {
            frameCount++;
            deltaTime = step;
            now += deltaTime;
        }

        internal static void Reset()
        {
            now = 0;
            deltaTime = 0f;
            frameCount = 0;
        }
    }

    // Each message is one line on standard output.
    public static partial class Debug
    {
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("WARNING: ", message);
        public static void LogError(object message) => Write("ERROR: ", message);

        public static void LogException(Exception exception)
        {
            string at = exception.StackTrace?.Split('\n')[0].Trim();
            Write("EXCEPTION: ", exception.GetType().Name + ": " + exception.Message + (at is null ? "" : " (" + at + ")"));
        }

        static void Write(string prefix, object message)
            => Console.Out.WriteLine(prefix + (message?.ToString() ?? "Null").Replace("\r", "").Replace("\n", " | "));
    }
}
