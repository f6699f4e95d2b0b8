using UnityEngine;

namespace LEGO.Base.Assets
{
    /// <summary>
    /// A decoration image that is already loaded, such as a sticker's.
    /// </summary>
    public class DecorationAsset : BundleAsset
    {
        public Texture2D Decoration { get; set; }

        /// <summary>
        /// Complete at once; it is found by the image's name.
        /// </summary>
        public DecorationAsset(Texture2D deco) : base(new AssetArgs { ID = deco?.name ?? "" })
        {
            Decoration = deco;
            EntityStatus = EntityStatus.Complete;
        }

        public override void UnloadResources()
        {
            base.UnloadResources();
            Decoration = null;
        }
    }
}
