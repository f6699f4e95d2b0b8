/*
 * Builds TextureAssets: from a file by decoding its bytes, from Resources through the cache's lazy
 * loading under the application's name, and from the web as an asset still pending for Process.
 * Streaming assets always throw NotSupportedException.
 */
using UnityEngine;
using System;
using System.IO;

namespace LEGO.Base.Assets
{
    public class TextureLoader : ILoader
    {

        public Asset LoadFileAsset(AssetArgs args)
        {
            var fileBytes = AssetProvider.LoadFileBytes(args.baseUrl + Path.DirectorySeparatorChar + args.ID);
            // The 1×1 size is a placeholder, because LoadImage resizes the texture to the decoded
            // image.
            var texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            if (texture.LoadImage(fileBytes))
            {
                return new TextureAsset(args, texture) { EntityStatus = EntityStatus.Complete };
            }

            // Bytes that cannot be decoded as an image throw instead of returning an incomplete
            // asset.
            throw new TypeLoadException("Couldn't load texture into image buffer");
        }

        public Asset LoadResourceAsset(AssetArgs args)
        {
            var texture = AssetCache.GetLazyLoadResourceEntity<Texture2D>(LEGOApplication.Active.AppName + "/" + args.baseUrl + Path.DirectorySeparatorChar + args.ID);
            return new TextureAsset(args, texture) { EntityStatus = EntityStatus.Complete };;
        }

        public Asset LoadWebAsset(AssetArgs args)
        {
            return new TextureAsset(args);
        }
        public Asset LoadStreamingFileAsset(AssetArgs args)
        {
            throw new NotSupportedException("Textures cannot be loaded from streaming assets");
        }
    }
}
