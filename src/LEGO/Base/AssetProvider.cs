/*
 * Abstract base for asset providers. It keeps the backend environment chosen at construction and
 * offers static helpers shared by all providers. These build an auth header from
 * LEGOApplication.AuthToken and load AssetBundles or raw bytes from Resources, from the
 * OfflineFiles folder under Application.dataPath, or from StreamingAssets. Subclasses supply the
 * configuration asset and the typed bundle assets.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

namespace LEGO.Base
{
    public abstract class AssetProvider
    {
        /// <summary>
        /// Static, so one setting applies to every provider at once; TesterDBIX flips it from its
        /// debug GUI.
        /// </summary>
        public static bool UseBrickRevisions = true;

        public BackendEnv _environment { get; private set; }

        protected AssetProvider(BackendEnv environment)
        {
            _environment = environment;
        }

        /// <summary>
        /// Returns an empty dictionary when the token is null or empty, so requests then carry no
        /// x-api-key header at all.
        /// </summary>
        public static Dictionary<string, string> GetAuthHeader()
        {
            var header = new Dictionary<string, string>();
            string authToken = LEGOApplication.AuthToken;
            if (!String.IsNullOrEmpty(authToken))
            {
                header.Add("x-api-key", authToken);
            }

            return header;
        }

        /// <summary>
        /// Expects a TextAsset in Resources whose raw bytes are a serialized AssetBundle, and loads
        /// the bundle from those bytes in memory.
        /// </summary>
        public static AssetBundle CreateResourceBundle(string path)
        {
            TextAsset ta = (TextAsset)Resources.Load(path);
            return AssetBundle.LoadFromMemory(ta.bytes);
        }

        /// <summary>
        /// The path is relative to OfflineFiles. A missing file is reported through LEGOLogger, and
        /// then LoadFileBytes is called, which builds the same full path from the same relative
        /// path.
        /// </summary>
        public static AssetBundle CreateFileSystemBundle(string path)
        {
            var loadPath = Application.dataPath + "/OfflineFiles/" + path;
            if (!File.Exists(loadPath))
            {
                LEGOLogger.LogError<System.IO.FileNotFoundException>("Missing asset bundle at path '{0}'. We can't have that happen in offline mode", loadPath);
            }
            return AssetBundle.LoadFromMemory(LoadFileBytes(path));
        }

        /// <summary>
        /// Sizes the array to the stream length and reads into it starting at offset 0; the length
        /// is converted to int for Read.
        /// </summary>
        public static byte[] LoadFileBytes(string path)
        {
            FileStream fileStream = new FileStream(Application.dataPath + "/OfflineFiles/" + path, FileMode.Open, FileAccess.Read);
            byte[] bytes = new byte[fileStream.Length];
            fileStream.Read(bytes, 0, Convert.ToInt32(fileStream.Length));
            fileStream.Close();

            return bytes;
        }

        /// <summary>
        /// Uses AssetBundle.LoadFromFile on the StreamingAssets path, so the bundle is read from
        /// disk rather than copied into a byte array first.
        /// </summary>
        public static AssetBundle CreateStreamingFileSystemBundle(string path)
        {
            var loadPath = Application.streamingAssetsPath + Path.DirectorySeparatorChar + path;

            return AssetBundle.LoadFromFile(loadPath);
        }

        public static byte[] LoadStreamingFile(string path)
        {
            var loadPath = Application.streamingAssetsPath + Path.DirectorySeparatorChar + path;
            return File.ReadAllBytes(loadPath);
        }

        public abstract LEGO.Base.Assets.Asset ConfigurationAsset(bool forceOfflineConfig = false, string configXml = null);

        public abstract LEGO.Base.Assets.Asset BundleAsset<T>(Tuple<string, string> description) where T : LEGO.Base.Assets.BundleAsset;
    }
}
