// Stand-in for the Unity engine's Screen, ScreenOrientation and SleepTimeout (UnityEngine): only the members this project calls.
namespace UnityEngine
{
    public enum ScreenOrientation
    {
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public static partial class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    // A fixed landscape screen.
    public static partial class Screen
    {
        private static ScreenOrientation _orientation = ScreenOrientation.LandscapeLeft;

        public static int width => 1920;
        public static int height => 1080;
        public static float dpi => 160f;
        public static Rect safeArea => new Rect(0f, 0f, width, height);
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;

        // Reads the current orientation; AutoRotation lets the device keep the one it has.
        public static ScreenOrientation orientation
        {
            get { return _orientation; }
            set
            {
                if (value != ScreenOrientation.AutoRotation)
                {
                    _orientation = value;
                }
            }
        }
    }
}
