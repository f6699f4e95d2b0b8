/*
 * Static two-level caches keyed first by type and then by name: one holds Asset objects and the
 * other holds Unity objects loaded from Resources. The static constructor registers the accepted
 * types and preloads everything under "LoadOnStartup", flagging those objects so that ClearCache
 * keeps them. Lookups return null on a miss instead of throwing, and adds keep the first entry
 * when a key repeats.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace LEGO.Base.Assets
{
    public static class AssetCache
    {
        public const string LAZY_LOADING_PATH = "LazyLoading/";
        public const string PATH_SEPARATOR = "/";
        public const string SHADERS_PATH = "Shaders/";
        public const string FRANCHISE_BACKGROUNDS_PATH = "FranchiseBackgrounds/";
        public const string COMMON_PARTS_PATH = "CommonParts/";
        public const string CUSTOM_GEOM_PATH = "CustomGeometryPrefabs/";
        public const string NORMAL_MAPS_PATH = "NormalMaps/";
        public const string MATERIALS_PATH = "Materials/";

        #region Members
        /// <summary>
        /// Only types registered through AddTypeToAssetCache are accepted by AddAsset and GetAsset.
        /// </summary>
        private static Dictionary<Type, Dictionary<string, Asset>> _assetCache = null;
        /// <summary>
        /// Item2 marks startup objects; ClearCache removes only the entries where it is false.
        /// </summary>
        private static Dictionary<Type, Dictionary<string, Tuple<Object, bool>>> _resourceCache = null;
        #endregion

        #region Resource functions

        static AssetCache()
        {
            _assetCache = new Dictionary<Type, Dictionary<string, Asset>>();
            AddTypeToAssetCache<DecorationAsset>();
            AddTypeToAssetCache<BrickGeometryAsset>();

            _resourceCache = new Dictionary<Type, Dictionary<string, Tuple<Object, bool>>>();
            AddTypeToResourceCache<Material>();
            AddTypeToResourceCache<TextAsset>();
            AddTypeToResourceCache<GameObject>();
            AddTypeToResourceCache<Texture2D>();
            AddTypeToResourceCache<Font>();
            AddTypeToResourceCache<Shader>();

            // Matching uses the exact runtime type, so an object whose type is only derived from a
            // registered one, such as a Cubemap, is skipped.
            var startupObjs = Resources.LoadAll("LoadOnStartup", typeof(Object));

            foreach (var obj in startupObjs)
            {
                if (_resourceCache.Keys.Contains(obj.GetType()))
                    AddResourceEntity(obj, true);
            }

        }

        /// <summary>
        /// Returns true only when the type was newly registered; an existing bucket and its
        /// contents are left alone.
        /// </summary>
        public static bool AddTypeToAssetCache<T>() where T : Asset
        {
            if (!_assetCache.ContainsKey(typeof(T)))
            {
                _assetCache[typeof(T)] = new Dictionary<string, Asset>();
                return true;
            }
            return false;
        }

        public static bool AddTypeToResourceCache<T>() where T : Object
        {
            if (!_resourceCache.ContainsKey(typeof(T)))
            {
                _resourceCache[typeof(T)] = new Dictionary<string, Tuple<Object, bool>>();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Entries are keyed by the object's name; the first object with a given name wins and
        /// later ones are ignored without a warning.
        /// </summary>
        public static void AddResourceEntity(Object newObj, bool startupObj = false)
        {
            Type objType = newObj.GetType();

            if (!_resourceCache.ContainsKey(objType))
            {
                LEGOLogger.LogWarning("Cannot recognize type '{0}' for insertion into resources cache", objType.ToString());
                return;
            }

            if (!_resourceCache[objType].ContainsKey(newObj.name))
            {
                _resourceCache[objType].Add(newObj.name, new Tuple<Object, bool>(newObj, startupObj));
            }
        }

        public static T GetResourceEntity<T>(string reqName) where T : Object
        {
            Type reqType = typeof(T);
            if (_resourceCache.ContainsKey(reqType) && _resourceCache[reqType].ContainsKey(reqName))
            {
                return _resourceCache[reqType][reqName].Item1 as T;
            }
            return null;
        }

        /// <summary>
        /// Returns null, not an empty sequence, for an unregistered type; otherwise it returns a
        /// new list that is a snapshot of the bucket.
        /// </summary>
        public static IEnumerable<T> GetResourceEntities<T>() where T : Object
        {
            Type reqType = typeof(T);
            if (_resourceCache.ContainsKey(reqType))
            {
                return new List<Object>(_resourceCache[reqType].Values.Select(d => d.Item1)).ConvertAll<T>(d => d as T);
            }
            return null;
        }

        /// <summary>
        /// On a miss, registers T if needed and loads "LazyLoading/" + reqName from Resources, so
        /// "Foo/bar" becomes "LazyLoading/Foo/bar". The result is stored as a non-startup entry
        /// even when it is null, so a failed load is tried again on the next call.
        /// </summary>
        public static T GetLazyLoadResourceEntity<T>(string reqName) where T : Object
        {
            var reqType = typeof(T);
            var entity = GetResourceEntity<T>(reqName);

            if (entity == null)
            {
                AddTypeToResourceCache<T>();
                entity = Resources.Load(LAZY_LOADING_PATH + reqName, reqType) as T;
                _resourceCache[reqType][reqName] = new Tuple<Object, bool>(entity, false);
            }
            return entity;
        }

        #endregion

        #region Asset functions
        /// <summary>
        /// T picks the bucket, and the key is optionalName or, failing that, Args.ID; a duplicate
        /// key logs a warning and keeps the existing asset.
        /// </summary>
        public static void AddAsset<T>(Asset asset, string optionalName = null) where T : Asset
        {
            if (_assetCache.ContainsKey(typeof(T)))
            {
                if (!_assetCache[typeof(T)].ContainsKey(optionalName ?? asset.Args.ID))
                {
                    _assetCache[typeof(T)].Add(optionalName ?? asset.Args.ID, asset);
                }
                else
                {
                    LEGOLogger.LogWarning("Trying to add duplicate assets to cache");
                }
            }
            else
            {
                LEGOLogger.LogError<Exception>("Asset type '{0}' not defined in cache", typeof(T).ToString());
            }
        }

        /// <summary>
        /// An unregistered type logs an error, and a missing ID returns null without logging.
        /// </summary>
        public static T GetAsset<T>(string id) where T : Asset
        {
            if (_assetCache.ContainsKey(typeof(T)))
            {
                if (_assetCache[typeof(T)].ContainsKey(id))
                {
                    return _assetCache[typeof(T)][id] as T;
                }
            }
            else
            {
                LEGOLogger.LogError<Exception>("Asset type '{0}' not defined", typeof(T).ToString());
            }

            return null;
        }

        /// <summary>
        /// Removes the ID from every type bucket, not only from one.
        /// </summary>
        public static void RemoveAsset(string ID)
        {
            foreach (var keyValue in _assetCache)
            {
                if (keyValue.Value.ContainsKey(ID))
                {
                    keyValue.Value.Remove(ID);
                }
            }
        }
        #endregion
        #region  Functions that deal with multiple types fo assets

        /// <summary>
        /// Returns one asset per description, in the same order; misses are created by the provider
        /// and cached under their Args.ID.
        /// </summary>
        public static List<Asset> GetAddBundleAssets<T>(params Tuple<string, string>[] descriptions) where T : BundleAsset
        {
            List<Asset> assets = new List<Asset>();
            foreach (var desc in descriptions)
            {
                //Does it already exist in cache?
                Asset asset = GetAsset<T>(desc.Item1);

                //Not cached, let the provider create it
                if (asset == null)
                {
                    asset = LEGOApplication.Active.Provider.BundleAsset<T>(desc);
                    AddAsset<T>(asset);
                }
                //Add it to list
                assets.Add(asset);
            }
            return assets;
        }

        /// <summary>
        /// A missing ID falls back to material "1", and the result is always a new copy, so edits
        /// never reach the cached material.
        /// </summary>
        public static Material GetClonedMaterial(int id)
        {
            Material mat = GetResourceEntity<Material>(id.ToString());
            if (mat == null)
            {
                LEGOLogger.LogWarning("Couldn't find material {0}", id.ToString());
                mat = GetResourceEntity<Material>("1");
            }
            //This is done intentionally, there is no mixing of these objects 
            mat = new Material(mat);
            return mat;
        }
        #endregion
        #region Clearing caches

        /// <summary>
        /// Keys are collected first because removing from a Dictionary while enumerating it throws
        /// InvalidOperationException.
        /// </summary>
        public static void ClearCache()
        {
            foreach (var keyValue in _assetCache)
            {
                keyValue.Value.Clear();
            }

            foreach (var keyValue in _resourceCache)
            {
                HashSet<string> keysToRemove = new HashSet<string>();
                foreach (var resourceKeyValue in keyValue.Value)
                {
                    if (!resourceKeyValue.Value.Item2)
                    {
                        keysToRemove.Add(resourceKeyValue.Key);
                    }
                }
                foreach (var key in keysToRemove)
                {
                    keyValue.Value.Remove(key);
                }
            }
        }

        /// <summary>
        /// Logs only the asset cache, not the resource cache.
        /// </summary>
        public static void PrintCache()
        {
            foreach (var keyValue in _assetCache)
            {
                foreach (var assetKeyValue in keyValue.Value)
                {
                    LEGOLogger.LogInfo("ASSET ENTRY TYPE -> " + keyValue.Key + "   NAME -> " + assetKeyValue.Key);
                }
            }
        }

        #endregion
    }
}
