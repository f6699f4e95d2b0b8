using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace LEGO.Base
{
    public static class Utils
    {
        /// <summary>
        /// Dots per inch assumed when the screen does not report its own.
        /// </summary>
        private const float DefaultDpi = 160f;

        /// <summary>
        /// Reads "x,y,z"; missing or unreadable components are zero.
        /// </summary>
        public static Vector3 ReadVector3(string value)
        {
            var components = new float[3];
            var parts = (value ?? "").Split(',');
            for (int i = 0; i < parts.Length && i < 3; i++)
            {
                float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out components[i]);
            }
            return new Vector3(components[0], components[1], components[2]);
        }

        /// <summary>
        /// Parses an enum value by name or number, ignoring case; anything else gives the default value.
        /// </summary>
        public static T TryParseEnum<T>(string value) where T : struct
        {
            T result;
            return Enum.TryParse(value, true, out result) ? result : default(T);
        }

        /// <summary>
        /// "true", "yes" and "1" are true, ignoring case; anything else is false.
        /// </summary>
        public static bool ConvertStringToBool(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;
            value = value.Trim().ToLowerInvariant();
            return value == "true" || value == "yes" || value == "1";
        }

        public static float GetScreenDpi()
        {
            return Screen.dpi > 0 ? Screen.dpi : DefaultDpi;
        }

        /// <summary>
        /// Maps value from the range [from1, to1] onto [from2, to2], without clamping.
        /// </summary>
        public static float Remap(float value, float from1, float to1, float from2, float to2)
        {
            return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
        }

        public static IEnumerator WaitCO(float seconds)
        {
            yield return new WaitForSeconds(seconds);
        }

        public static IEnumerator WaitAndActionCo(float seconds, Action action)
        {
            yield return new WaitForSeconds(seconds);
            action?.Invoke();
        }

        /// <summary>
        /// Pairs each key with the value at the same index; extra keys or values are left out.
        /// </summary>
        public static Dictionary<string, string> PackToDictionary(string[] keys, string[] values)
        {
            var result = new Dictionary<string, string>();
            for (int i = 0; i < keys.Length && i < values.Length; i++)
            {
                result[keys[i]] = values[i];
            }
            return result;
        }
    }
}
