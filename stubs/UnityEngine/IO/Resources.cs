// Stand-in for the Unity engine's Resources (UnityEngine): only the members this project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    // Reads Assets/Resources/<path>.<ext>: .xml .txt .bytes .json -> TextAsset, .png .jpg -> Texture2D,
    // .mat .prefab .shader .ttf .wav ... -> a blank object of that art type. Asked for an art type
    // that no file provides, it hands out a blank object of that type named after the last path part.
    public static partial class Resources
    {
        private static readonly Dictionary<string, string> TypeOfExtension = new Dictionary<string, string>
        {
            { ".xml", "TextAsset" }, { ".txt", "TextAsset" }, { ".bytes", "TextAsset" }, { ".json", "TextAsset" },
            { ".png", "Texture2D" }, { ".jpg", "Texture2D" }, { ".jpeg", "Texture2D" },
            { ".mat", "Material" }, { ".prefab", "GameObject" }, { ".fbx", "GameObject" }, { ".shader", "Shader" },
            { ".ttf", "Font" }, { ".otf", "Font" }, { ".wav", "AudioClip" }, { ".mp3", "AudioClip" }, { ".ogg", "AudioClip" },
        };

        private static readonly Dictionary<string, Object> Loaded = new Dictionary<string, Object>();

        private static string Root => Path.Combine(Application.dataPath, "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
            string name = Path.GetFileName(path);
            if (Directory.Exists(dir))
            {
                var ignoreCase = new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive };
                var files = Directory.GetFiles(dir, name + ".*", ignoreCase).Where(f => Path.GetFileNameWithoutExtension(f).Equals(name, StringComparison.OrdinalIgnoreCase));
                foreach (string file in files.Order())
                {
                    var obj = LoadFile(file, systemTypeInstance);
                    if (obj != null)
                    {
                        return obj;
                    }
                }
            }
            // Unity's Resources.Load returns null for any asset it cannot find; this stub does so
            // only for types that fail IsArt, and hands an art type the cached blank object
            // instead.
            return IsArt(systemTypeInstance) ? Cached("?" + systemTypeInstance.Name + ":" + path, () => Placeholder.Create(systemTypeInstance, name)) : null;
        }

        // Every file directly in the folder that loads as the given type.
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir))
            {
                return Array.Empty<Object>();
            }
            return Directory.GetFiles(dir).Order().Select(f => LoadFile(f, systemTypeInstance)).Where(o => o != null).ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            // Finishes at once without freeing anything, unlike Unity, where this operation
            // unloads assets that nothing references any longer.
            op.SetDone();
            return op;
        }

        private static Object LoadFile(string file, Type wanted)
        {
            if (!TypeOfExtension.TryGetValue(Path.GetExtension(file).ToLowerInvariant(), out string typeName))
            {
                return null;
            }
            Type type = Placeholder.EngineType(typeName);
            if (type == null || !wanted.IsAssignableFrom(type))
            {
                return null;
            }
            return Cached(file, () =>
            {
                string name = Path.GetFileNameWithoutExtension(file);
                if (type == typeof(TextAsset))
                {
                    return new TextAsset(name, File.ReadAllBytes(file));
                }
                if (type == typeof(Texture2D))
                {
                    var tex = new Texture2D(1, 1) { name = name };
                    tex.LoadImage(File.ReadAllBytes(file));
                    return tex;
                }
                return Placeholder.Create(type, name);
            });
        }

        private static Object Cached(string key, Func<Object> make)
        {
            if (!Loaded.TryGetValue(key, out var obj) || obj == null)
            {
                Loaded[key] = obj = make();
            }
            return obj;
        }

        // Engine art: an engine type other than TextAsset, components and scriptable objects.
        private static bool IsArt(Type t) => t.Assembly == typeof(Object).Assembly && t != typeof(Object) && t != typeof(TextAsset)
            && !t.IsAbstract && !typeof(Component).IsAssignableFrom(t) && !typeof(ScriptableObject).IsAssignableFrom(t);
    }

    // Blank stand-ins for the engine's art. A GameObject one is an inactive template that Instantiate copies;
    // it outlives scene loads, as assets do.
    internal static class Placeholder
    {
        internal static Type EngineType(string name)
        {
            var t = typeof(Object).Assembly.GetType("UnityEngine." + name);
            return t != null && typeof(Object).IsAssignableFrom(t) ? t : null;
        }

        internal static Object Create(Type type, string name)
        {
            if (type == typeof(GameObject))
            {
                var go = new GameObject(name);
                go.SetActive(false);
                go.isTemplate = true;
                Object.DontDestroyOnLoad(go);
                return go;
            }
            var ctor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .OrderBy(c => c.GetParameters().Length).First();
            var obj = (Object)ctor.Invoke(ctor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
            obj.name = name;
            return obj;
        }
    }
}
