using System;
using UnityEngine;

namespace LEGO.Base
{
    /// <summary>
    /// Writes the app's log lines through the engine's Debug log, filtered by the chosen level.
    /// </summary>
    public static class LEGOLogger
    {
        /// <summary>
        /// How much is printed: each level prints its own messages and those of the levels after it.
        /// </summary>
        public enum LogCategory
        {
            Verbose,
            Warning,
            Error,
            None
        }

        private static LogCategory _level = LogCategory.Verbose;

        /// <summary>
        /// Takes a level by name, ignoring case; an unknown name leaves the level as it is.
        /// </summary>
        public static void SetLogLevel(string level)
        {
            LogCategory category;
            if (Enum.TryParse(level, true, out category))
            {
                _level = category;
            }
        }

        public static void LogInfo(string format, params object[] args)
        {
            if (_level <= LogCategory.Verbose)
                Debug.Log(Format(format, args));
        }

        public static void LogWarning(string format, params object[] args)
        {
            if (_level <= LogCategory.Warning)
                Debug.LogWarning(Format(format, args));
        }

        /// <summary>
        /// Logs the error under the name of the exception it stands for; nothing is thrown.
        /// </summary>
        public static void LogError<TException>(string format, params object[] args) where TException : Exception
        {
            if (_level <= LogCategory.Error)
                Debug.LogError(typeof(TException).Name + ": " + Format(format, args));
        }

        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }
    }
}
