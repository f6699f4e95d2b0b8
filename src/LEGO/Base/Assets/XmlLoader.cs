/*
 * Builds XmlAssets: file and streaming sources decode bytes as UTF-8, and web loads return an
 * asset that is still pending for Process.
 */
using UnityEngine;
using System.IO;
using System.Text;

namespace LEGO.Base.Assets
{
    public class XmlLoader : ILoader
    {
        public Asset LoadFileAsset(AssetArgs args)
        {
            var data = AssetProvider.LoadFileBytes(args.baseUrl + Path.DirectorySeparatorChar + args.ID);
            return new XmlAsset(args, Encoding.UTF8.GetString(data)) { EntityStatus = EntityStatus.Complete };
        }
        public Asset LoadResourceAsset(AssetArgs args)
        {
            // Reads a TextAsset that is already cached, keyed by the ID's file name without
            // extension, so "data/sets.xml" looks up "sets"; baseUrl is not used here.
            var text = AssetCache.GetResourceEntity<TextAsset>(Path.GetFileNameWithoutExtension(args.ID));
            return new XmlAsset(args, text.text) { EntityStatus = EntityStatus.Complete };
        }

        public Asset LoadWebAsset(AssetArgs args)
        {
            return new XmlAsset(args);
        }

        public Asset LoadStreamingFileAsset(AssetArgs args)
        {
            var data = AssetProvider.LoadStreamingFile(args.baseUrl + Path.DirectorySeparatorChar + args.ID);
            return new XmlAsset(args, Encoding.UTF8.GetString(data)) { EntityStatus = EntityStatus.Complete };
        }
    }
}
