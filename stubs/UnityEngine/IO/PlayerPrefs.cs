// Stand-in for the Unity engine's PlayerPrefs (UnityEngine): only the members this project calls.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    // Keys live in Application.persistentDataPath/PlayerPrefs.json (a JSON object of strings),
    // written on every change and read again whenever persistentDataPath changes.
    public static partial class PlayerPrefs
    {
        private static string _file;
        private static Dictionary<string, string> _keys;

        private static Dictionary<string, string> Keys
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (file != _file)
                {
                    _file = file;
                    _keys = File.Exists(file)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
                        : new Dictionary<string, string>();
                }
                return _keys;
            }
        }

        public static bool HasKey(string key) => Keys.ContainsKey(key);

        public static string GetString(string key, string defaultValue = "") => Keys.TryGetValue(key, out var value) ? value : defaultValue;

        public static void SetString(string key, string value)
        {
            Keys[key] = value;
            Save();
        }

        public static void DeleteAll()
        {
            Keys.Clear();
            Save();
        }

        public static void Save()
        {
            var keys = Keys;
            File.WriteAllText(_file, JsonSerializer.Serialize(keys));
        }
    }
}
