using System.Linq;
using UnityEngine;

namespace LEGO.Base.Assets
{
    /// <summary>
    /// A decoration image, read from its bundle or handed in already loaded.
    /// </summary>
    public class DecorationAsset : BundleAsset
    {
        public Texture2D Decoration { get; set; }

        /// <summary>
        /// Wraps an image that is already loaded; it is found by the image's name.
        /// </summary>
        public DecorationAsset(Texture2D deco) : base(new AssetArgs { ID = deco?.name ?? "" })
        {
            Decoration = deco;
            EntityStatus = EntityStatus.Complete;
        }

        public DecorationAsset(AssetArgs args, AssetBundle ab = null) : base(args, ab)
        {
            if (ab != null) OnFinishedSuccessful();
        }

        public override bool OnFinishedSuccessful()
        {
            if (!ReadBundle())
                return false;

            Decoration = Bundle.LoadAllAssets<Texture2D>().FirstOrDefault();
            UnloadAssetBundle();
            return Decoration != null;
        }

        public override void UnloadResources()
        {
            base.UnloadResources();
            Decoration = null;
        }
    }
}
