// Stand-in for the Unity engine's AssetBundle (UnityEngine): only the members this project calls.
//
// A bundle is a UTF-8 text file, one asset a line: `[Type ]name`, e.g. `GameObject 3001`, `Texture2D 12345`.
// Type is an engine type name (UnityEngine.<Type>); without one the asset is a GameObject. Blank lines and
// lines starting with '#' are skipped. A GameObject name may be a path: `GameObject 3001/Shell` adds a child
// Shell to the 3001 asset; a component type adds that component to the object at the path, e.g.
// `MeshRenderer 3001/Shell`. A MeshFilter line may end with its mesh's bounds in the object's space, centre and
// size: `MeshFilter 3001/Shell 0,0.48,0 1.6,0.96,3.2`. Assets are blank placeholders made on first use; a GameObject
// one is an inactive template that Instantiate copies. A file that is empty, missing or not text gives no bundle (null).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        private readonly List<(Type type, string path)> _lines = new List<(Type, string)>();
        private readonly Dictionary<string, Bounds> _meshBounds = new Dictionary<string, Bounds>();
        private readonly Dictionary<(Type, string), Object> _made = new Dictionary<(Type, string), Object>();

        public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? LoadFromMemory(File.ReadAllBytes(path)) : null;

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            string text;
            try
            {
                text = new UTF8Encoding(false, true).GetString(binary ?? Array.Empty<byte>());
            }
            catch (ArgumentException)
            {
                return null;
            }
            if (text.Length == 0 || text.Contains('\0'))
            {
                return null;
            }
            var bundle = new AssetBundle();
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim().TrimStart('\uFEFF');
                if (line.Length == 0 || line.StartsWith('#'))
                {
                    continue;
                }
                int space = line.IndexOf(' ');
                Type type = space > 0 ? Placeholder.EngineType(line.Substring(0, space)) : null;
                string path = type == null ? line : line.Substring(space + 1).Trim();
                string[] fields = path.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (type == typeof(MeshFilter) && fields.Length == 3)
                {
                    path = fields[0];
                    bundle._meshBounds[path] = new Bounds(Vector(fields[1]), Vector(fields[2]));
                }
                bundle._lines.Add((type ?? typeof(GameObject), path));
            }
            return bundle;
        }

        // The assets: one per (type, name); components and child paths belong to their root GameObject.
        private IEnumerable<(Type type, string name)> Assets => _lines
            .Select(l => IsPart(l.type) ? (typeof(GameObject), l.path.Split('/')[0]) : l)
            .Distinct();

        private static bool IsPart(Type t) => t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t);

        public T[] LoadAllAssets<T>() where T : Object => LoadAllAssets(typeof(T)).Cast<T>().ToArray();

        public Object[] LoadAllAssets(Type type) => Assets.Where(a => type.IsAssignableFrom(a.type)).Select(Make).ToArray();

        // Drops the bundle; with true also destroys the assets it handed out.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (var obj in _made.Values)
                {
                    DestroyImmediate(obj);
                }
            }
            _made.Clear();
        }

        private static Vector3 Vector(string text)
        {
            float[] v = text.Split(',').Select(f => float.Parse(f, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(v[0], v[1], v[2]);
        }

        private Object Make((Type type, string name) asset)
        {
            if (_made.TryGetValue(asset, out var made) && made != null)
            {
                return made;
            }
            made = Placeholder.Create(asset.type, asset.name);
            if (made is GameObject root)
            {
                foreach (var line in _lines.Where(l => IsPart(l.type) && l.path.Split('/')[0] == asset.name))
                {
                    Transform t = root.transform;
                    foreach (string part in line.path.Split('/').Skip(1))
                    {
                        Transform child = t.Find(part);
                        if (child == null)
                        {
                            child = new GameObject(part).transform;
                            child.SetParent(t, false);
                        }
                        t = child;
                    }
                    if (line.type != typeof(GameObject) && t.GetComponent(line.type) == null)
                    {
                        t.gameObject.AddComponent(line.type);
                    }
                    if (line.type == typeof(MeshFilter) && _meshBounds.TryGetValue(line.path, out Bounds bounds))
                    {
                        t.GetComponent<MeshFilter>().sharedMesh = new Mesh { name = t.name, bounds = bounds };
                    }
                }
            }
            _made[asset] = made;
            return made;
        }
    }
}
