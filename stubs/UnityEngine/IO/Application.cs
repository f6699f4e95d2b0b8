// Stand-in for the Unity engine's Application, SystemInfo and their enums (UnityEngine): only the members this project calls.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum ThreadPriority
    {
        Low = 0
    }

    public static partial class Application
    {
        private static string _dataPath;
        private static string _persistentDataPath;

        // The repo's Assets folder: the first folder holding an Assets directory, walking up from the
        // program's folder, then from the current directory. The host may set it.
        public static string dataPath
        {
            get { return _dataPath ??= FindAssets(AppContext.BaseDirectory) ?? FindAssets(Directory.GetCurrentDirectory()) ?? Path.GetFullPath("Assets"); }
            set { _dataPath = value; }
        }

        public static string streamingAssetsPath => dataPath + "/StreamingAssets";

        // A folder the host sets; by default one under the system temp folder. It always exists.
        public static string persistentDataPath
        {
            get { return Directory.CreateDirectory(_persistentDataPath ??= Path.Combine(Path.GetTempPath(), "engine-standin", "persistent")).FullName; }
            set { _persistentDataPath = value; }
        }

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;

        public static int targetFrameRate { get; set; } = -1;

        public static ThreadPriority backgroundLoadingPriority { get; set; }

        private static string FindAssets(string start)
        {
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                if (Directory.Exists(Path.Combine(dir.FullName, "Assets")))
                {
                    return Path.Combine(dir.FullName, "Assets");
                }
            }
            return null;
        }
    }

    public static partial class SystemInfo
    {
        // Megabytes of memory the machine makes available to this process.
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
    }
}
