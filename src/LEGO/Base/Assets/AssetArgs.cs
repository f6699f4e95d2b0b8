/*
 * Plain settings object that describes one asset load; it is read by loaders, Asset and the cache,
 * which keys assets by ID.
 */
using System.Collections.Generic;

namespace LEGO.Base.Assets
{
    public class AssetArgs
    {
        public string ID = "";
        public string baseUrl = "";

        public bool AddIDToURL = true;
        /// <summary>
        /// A value of 0 is replaced by Asset.DefaultTimeoutInterval when the asset is constructed.
        /// </summary>
        public float timeout;
        public string Revision;
        public WebOperationType operationType;
        public ResponseRequestType preferredResponseType;
        public bool addAuthInfo;
        public bool suppressResponseCode;

        public Dictionary<string, string> customHeaders;
        public Dictionary<string, string> queries;
    }
}
