// Stand-in for the Unity engine's Caching, Cache, CachedAssetBundle and Hash128 (UnityEngine): only the members this project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    // Caches are folders. Bundles fetched with UnityWebRequest.GetAssetBundle(url, hash or CachedAssetBundle)
    // are kept in currentCacheForWriting as <cache>/<name>/<hash> and read from there next time.
    public static partial class Caching
    {
        private static readonly List<Cache> Caches = new List<Cache>();
        private static Cache _current;

        public static bool ready => true;

        public static Cache defaultCache
        {
            get
            {
                if (Caches.Count == 0)
                {
                    // The default cache is a folder under persistentDataPath in this stub, not the
                    // engine's own default cache location.
                    string path = Path.Combine(Application.persistentDataPath, "UnityCache", "Shared");
                    Directory.CreateDirectory(path);
                    Caches.Add(new Cache(path));
                }
                return Caches[0];
            }
        }

        public static Cache currentCacheForWriting
        {
            get { return _current.valid ? _current : defaultCache; }
            set { _current = value; }
        }

        public static Cache GetCacheByPath(string cachePath)
        {
            string full = Path.GetFullPath(cachePath);
            _ = defaultCache;
            return Caches.FirstOrDefault(c => c.path == full);
        }

        public static Cache AddCache(string cachePath)
        {
            var cache = new Cache(Path.GetFullPath(cachePath));
            Caches.Add(cache);
            return cache;
        }

        public static bool ClearCache()
        {
            _ = defaultCache;
            return Caches.All(c => c.ClearCache());
        }
    }

    public partial struct Cache
    {
        internal Cache(string path)
        {
            this.path = path;
        }

        public string path { get; }

        public bool valid => path != null && Directory.Exists(path);

        public bool ready => valid;

        public bool ClearCache()
        {
            if (!valid)
            {
                return false;
            }
            foreach (var dir in Directory.GetDirectories(path))
            {
                Directory.Delete(dir, true);
            }
            foreach (var file in Directory.GetFiles(path))
            {
                File.Delete(file);
            }
            return true;
        }
    }

    public partial struct CachedAssetBundle
    {
        public string name { get; set; }
        public Hash128 hash { get; set; }
    }

    // 128 bits written as 32 hex digits; Parse takes the hex digits of the text (GUID dashes are skipped).
    public partial struct Hash128
    {
        private string _hex;

        public static Hash128 Parse(string hashString)
        {
            string hex = new string((hashString ?? "").Where(Uri.IsHexDigit).Take(32).ToArray()).ToLowerInvariant();
            return new Hash128 { _hex = hex.PadRight(32, '0') };
        }

        public override string ToString() => _hex ?? new string('0', 32);
    }
}
