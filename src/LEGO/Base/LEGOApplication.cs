using Assets;
using System;
using System.Collections;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using UnityEngine;

namespace LEGO.Base
{

    /// <summary>
    /// An abstract app base class.
    /// </summary>
    public abstract class LEGOApplication : MonoBehaviour
    {

        #region MemberVars

        //Send cache managment constatnts
        public static readonly string CACHE_KEY = "LastClearCacheGUID";

        /// <summary>
        /// Identifies the current platform we're executing on.
        /// </summary>
        public static string PlatformTag { get; private set; }

        /// <summary>
        /// Total RAM memory size determined at runtime.
        /// </summary>
        public static int MemorySize { get; private set; }

        /// <summary>
        /// Overriden memory size forcing app to behave as though there is less RAM memory installed on the device.
        /// </summary>
        public static int OverrideMemSize = 0;

        public static float StatusBarHeight;
        public static float NavigationBarHeight;


        /// <summary>
        /// The current application.
        /// </summary>
        public static LEGOApplication Active { get; protected set; }


        /// <summary>
        /// The cache for this app.
        /// </summary>
        public Cache AppCache { get; protected set; }

        /// <summary>
        /// The name of this application.
        /// </summary>
        public string AppName { get; protected set; }


        /// <summary>
        /// The version of this application.
        /// </summary>
        public Version AppVersion { get; set; }

        /// <summary>
        /// The currently active user facing settings for this app.
        /// </summary>
        public Preferences AppSettings { get; private set; }


        public LocalizationManager LocalizationManger { get; protected set; }

        internal AssetProvider _provider;
        internal bool _storedAudioState;

        /// <summary>
        /// Cache manifest handling offline cache.
        /// </summary>
        public ICacheManifest Manifest { get; protected set; }

        public static bool StandaloneMode { get; set; }

        public static string AuthToken { get; set; }

        protected IMainCommon _main = null;

        public IMainCommon Main
        {
            get
            {
                return _main;
            }
            set
            {
                _main = value;
            }
        }

        #endregion

        /// <summary>
        /// Reads the application's configuration from the given asset.
        /// </summary>
        /// <param name="asset">Configuration asset.</param>
        /// <param name="customValuesNode">The node holding the custom configuration values.</param>
        protected abstract void ReadConfiguration(LEGO.Base.Assets.Asset asset, out XmlNode customValuesNode);

        protected virtual void Awake()
        {
            SetupPlatformTag();

            // An override value above zero is taken as is, without clamping or rounding to a power
            // of two.
            if (OverrideMemSize > 0)
            {
                MemorySize = OverrideMemSize;
            }
            else
            {
                //max out at 2gb and min out at 512
                MemorySize = Mathf.ClosestPowerOfTwo(Mathf.Clamp(SystemInfo.systemMemorySize, 512, 2048));
            }

            // AppName must already be set by a subclass before this base Awake runs, since both
            // the prefs and version resources are looked up by it.
            AppSettings = new Preferences(LEGO.Base.Assets.AssetCache.GetResourceEntity<TextAsset>(AppName + "Prefs").text);
            // A missing version file only logs an error; AppVersion then stays unset and
            // HandleClearCacheGUID will fail when it compares against it.
            if (LEGO.Base.Assets.AssetCache.GetResourceEntity<TextAsset>(AppName + "Version") != null)
            {
                AppVersion = new Version(Assets.AssetCache.GetResourceEntity<TextAsset>(AppName + "Version").text);
            }
            else
            {
                LEGOLogger.LogError<FileNotFoundException>("Couldn't locate application version file!!");
            }
            LocalizationManger = new LocalizationManager(this.AppName);
        }

        public virtual AssetProvider Provider => _provider;

        /// <summary>
        /// Main entry point for App Cache setup both at runtime and when asset bundle is in a downloading state (clean install).
        /// </summary>
        /// <returns></returns>
        protected Coroutine SetupAppCacheRoutine()
        {
            // Callers can yield on the returned Coroutine to wait until the app cache is ready and
            // set for writing.
            return StartCoroutine(SetupCache());
        }

        IEnumerator SetupCache()
        {
            // Caching cannot be queried or changed before it reports ready, so the routine polls
            // once per frame.
            while (!Caching.ready)
            {
                yield return null;
            }

            //Create a directory for the app next to the default cache

            string cachePath = Caching.defaultCache.path + Path.AltDirectorySeparatorChar + ".." + Path.AltDirectorySeparatorChar + this.AppName;

            // retrieve Cache by path
            Cache cache = Caching.GetCacheByPath(cachePath);

            // An invalid cache at this path is rebuilt from scratch: any existing folder is
            // deleted with its contents before the directory and cache are recreated.
            if (!cache.valid)
            {
                // setup security for cachePath folder
                var directorySecurity = new DirectorySecurity();
                // The folder grants full control to the creator owner, so the app that creates it
                // can write bundles into it.
                var writeRuleAllow = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.CreatorOwnerSid, null), FileSystemRights.FullControl, AccessControlType.Allow);
                directorySecurity.AddAccessRule(writeRuleAllow);

                // some unknown error has occurred, let's clean the cache directory, then setup again
                if (Directory.Exists(cachePath))
                    Directory.Delete(cachePath, true);

                // create Cache directory with associated write rules
                Directory.CreateDirectory(cachePath, directorySecurity);

                // create app cache
                AppCache = Caching.AddCache(cachePath);
            }
            else
            {
                // cache is valid
                AppCache = cache;
            }

            // wait for new cache to get ready
            while (!AppCache.ready)
            {
                // keep waiting
                yield return null;
            }

            // if ready, use the new cache to store App's asset bundle
            Caching.currentCacheForWriting = AppCache;
        }

		#region Methods

		/// <summary>
		/// Reads the 'clear cache' GUID matching the application version from the custom configuration values
		/// and clears the local disk cache when it differs from the stored one.
		/// </summary>
		/// <param name="customValuesNode">The node holding the custom configuration values.</param>
        protected void HandleClearCacheGUID(XmlNode customValuesNode)
        {
            // Child nodes are read in document order; the picked GUID depends on that order, so
            // versioned keys are expected in ascending version order.
            XmlNodeList customValuesClearCacheNode = customValuesNode.ChildNodes;

            string result = "";
            string baseValue = "";
            string higherValue = "";
            foreach (XmlNode node in customValuesClearCacheNode)
            {
                string key = node.Name;
                // Keys without a version suffix are treated as version 2.0 for the comparison
                // below.
                Version keyVersion = new Version("2.0");
                if (key.StartsWith("clearcacheguid", StringComparison.InvariantCulture))
                {
                    string val = node.InnerText.ToLowerInvariant();
                    int index = key.IndexOf('_');
                    if (index > 0)
                    {
                        // A key such as "clearcacheguid_3_1" yields version 3.1; the underscore
                        // after the prefix marks the version part.
                        keyVersion = new Version(key.Substring(index + 1, key.Length - (index + 1)).Replace('_', '.'));
                    }
                    else
                    {
                        baseValue = val;
                    }
                    // Keeps the value of the latest entry below the app version; the first entry
                    // always seeds it so a later break never returns empty.
                    if (AppVersion.CompareTo(keyVersion) > 0 || String.IsNullOrEmpty(higherValue))
                    {
                        higherValue = val;
                    }
                    else
                    {
                        if (AppVersion.CompareTo(keyVersion) < 0)
                        {
                            // The first entry above the app version ends the search and the
                            // previous, lower entry wins.
                            result = higherValue;
                            break;
                        }
                        else
                        {
                            // An entry exactly matching the app version wins outright.
                            result = val;
                            break;
                        }
                    }
                }
            }
            // Falls back to the unversioned GUID when no entry stopped the scan.
            if (String.IsNullOrEmpty(result))
            {
                result = baseValue;
            }
            if (!string.IsNullOrEmpty(result))
            {
                // The first run only records the GUID without clearing; the cache is cleared only
                // when a stored GUID differs from the chosen one.
                if (PlayerPrefs.HasKey(AppName + CACHE_KEY))
                {
                    if (PlayerPrefs.GetString(AppName + CACHE_KEY) != result)
                    {
                        // Clears the cache currently set for writing, so SetupCache should have
                        // finished first to target the app cache.
                        Caching.currentCacheForWriting.ClearCache();
                        SetClearCachePrefs(result);
                    }
                }
                else
                {
                    SetClearCachePrefs(result);
                }

            }
            else
            {
                LEGOLogger.LogError<InvalidOperationException>("Coundn't obtain cache ID!! This must never happen!!");
            }

        }

		/// <summary>
		/// Raw insertion of new cache managment data into PlayerPrefs database
		/// </summary>
		/// <param name="configurationClearCacheGuid">Configuration clear cache unique identifier.</param>
        private void SetClearCachePrefs(string configurationClearCacheGuid)
        {
            // The key is prefixed with AppName so several apps on one device keep separate GUIDs.
            PlayerPrefs.SetString(AppName + CACHE_KEY, configurationClearCacheGuid);
        }


		#endregion



		#region Helpers

		public static void SetupPlatformTag()
        {
            PlatformTag = "android";
        }

		/// <summary>
		/// Checks if we can connect to the outside world
		/// </summary>
		/// <returns></returns>
		public static bool HasInternetConnection()
        {
            // Timeout is in milliseconds: 5000 means five seconds.
            float timeout = 5000f;

            // Wait for timeout
            var start = DateTime.Now;
            bool connected = false;
            WWW www = new WWW("https://www.lego.com");

            // This busy-waits on the calling thread, blocking the frame for up to the full
            // timeout.
            do
            {
                if (www.isDone)
                    break;
                
            } while ((DateTime.Now - start).TotalMilliseconds < timeout);


            // A request that finished in time counts as connected only when it reported no error.
            if ((DateTime.Now - start).TotalMilliseconds < timeout)
            {
                // WWW request did not timeout
                connected = www.error == null;
            }
            else
            {
                // WWW request timedout...
                connected = false;
            }

            www.Dispose();
            return connected;
        }
        #endregion
    }
}
