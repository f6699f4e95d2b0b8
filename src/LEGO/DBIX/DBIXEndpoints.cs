/*
 * Keeps fixed configuration URLs and resource names, along with a mutable table that maps names to
 * URLs and is filled through AddEndpoint. The specific endpoint properties build their URLs by
 * appending a path to the entry stored under "dbixservice". They read that entry on every access,
 * so a later AddEndpoint call changes what they return.
 */
using System.Collections.Generic;

namespace LEGO.DBIX
{
    public static class DBIXEndpoints
    {
        public static readonly string DbixLiveConfigurationGOURL = "https://live.example/go/77";
        public static readonly string DbixQAConfigurationGOURL = "https://webqa.example/go/77";
        public static readonly string DbixDevConfigurationGOURL = "https://dev.corp.example/go/77";
        public static readonly string PreferencesXML = "DBIXPrefs";
        public static readonly string VersionTXT = "DBIXVersion";
        private static readonly string _dbixService = "dbixservice";

        //
        // INTERNAL ENDPOINT STORAGE
        //

        private static readonly Dictionary<string, string> _endpoints = new Dictionary<string, string>();

        //
        // SPCIFIC ENDPOINTS
        //

        public static string DecorationEndpoint => DbixMicroservice + "/decorations/";

        public static string GeometryEndpoint => DbixMicroservice + "/bricks/";

        public static string StickerEndpoint => DbixMicroservice + "/stickersheets/";

        public static string BIEndpoint => DbixMicroservice + "/buildinginstructions";

        public static string ManifestEndpoint => DbixMicroservice + "/assetbundles/manifest";

        /// <summary>
        /// If "dbixservice" has not been added yet, this returns an empty string, so
        /// GeometryEndpoint yields only "/bricks/" instead of an absolute URL.
        /// </summary>
        public static string DbixMicroservice
        {
            get
            {
                if (!_endpoints.ContainsKey(_dbixService))
                    return "";
                return _endpoints[_dbixService];
            }
        }
        /// <summary>
        /// This uses the plain indexer, so it throws KeyNotFoundException until "biexceptionlist"
        /// has been added. StickerRotations below behaves the same way.
        /// </summary>
        public static string BIExceptionList => _endpoints["biexceptionlist"];

        public static string StickerRotations => _endpoints["stickersrotation"];

        public static void AddEndpoint(string name, string value)
        {
            // Assigning by key overwrites any earlier value for the same name, so the last call
            // wins.
            _endpoints[name] = value;
        }
    }
}
