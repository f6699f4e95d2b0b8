using UnityEngine;
using UnityEngine.Networking;

namespace LEGO.Base.Assets
{
    /// <summary>
    /// An asset bundle; a web bundle is downloaded through the app's cache manifest when it has one.
    /// </summary>
    public class BundleAsset : Asset
    {
        public AssetBundle Bundle { get; set; }

        public BundleAsset(AssetArgs args, AssetBundle ab = null) : base(args)
        {
            Bundle = ab;
        }

        public override void CreateRequest(string url)
        {
            var manifest = LEGOApplication.Active != null ? LEGOApplication.Active.Manifest : null;
            WebRequest = manifest != null
                ? UnityWebRequest.GetAssetBundle(url, manifest.GetBundleEntry(this), 0)
                : UnityWebRequest.GetAssetBundle(url);
        }

        /// <summary>
        /// Takes the bundle from the finished download unless one is already held; false when there is none.
        /// </summary>
        public bool ReadBundle()
        {
            if (Bundle == null && WebRequest != null)
                Bundle = DownloadHandlerAssetBundle.GetContent(WebRequest);
            return Bundle != null;
        }

        public void UnloadAssetBundle()
        {
            if (Bundle != null)
                Bundle.Unload(false);
            Bundle = null;
        }

        public override bool OnFinishedSuccessful()
        {
            return ReadBundle();
        }

        public override byte[] GetPostData()
        {
            return null;
        }

        public override void UnloadResources()
        {
            DisposeRequest();
            UnloadAssetBundle();
            EntityStatus = EntityStatus.Init;
        }
    }
}
