/*
 * Creates bundle assets of type T through reflection, passing (AssetArgs, bundle) to T's
 * constructor. The resource, file and streaming paths build the bundle from baseUrl, the path
 * separator and ID, and mark the asset Complete at once. The web path passes a null bundle and
 * leaves the status unset, so the asset still has to be run through Process.
 */
using System;
using System.IO;

namespace LEGO.Base.Assets
{   
    public class BundleLoader<T> : ILoader where T: BundleAsset
    { 
        public Asset LoadResourceAsset(AssetArgs args)
        {
            if (UnityEngine.Application.isMobilePlatform)
            {
                LEGOLogger.LogError<PlatformNotSupportedException>("Cannot load asset bundles using the resource folder on mobile");
            }
            var bundle = AssetProvider.CreateResourceBundle(args.baseUrl + Path.DirectorySeparatorChar + args.ID);

            // Activator throws MissingMethodException when T has no public constructor that
            // matches these two arguments.
            object asset = (Activator.CreateInstance(typeof(T), new object[] { args, bundle }));
            (asset as Entity).EntityStatus = EntityStatus.Complete;

            return asset as Asset;
        }

        public Asset LoadFileAsset(AssetArgs args)
        {
            var bundle = AssetProvider.CreateFileSystemBundle(args.baseUrl + Path.DirectorySeparatorChar + args.ID);
            object asset = (Activator.CreateInstance(typeof(T), new object[] { args, bundle }));
            (asset as Entity).EntityStatus = EntityStatus.Complete;

            return asset as Asset;
        }

        public Asset LoadWebAsset(AssetArgs args)
        {
            return Activator.CreateInstance(typeof(T), new object[] { args, null }) as Asset;
        }
        public Asset LoadStreamingFileAsset(AssetArgs args)
        {
            var bundle =  AssetProvider.CreateStreamingFileSystemBundle(args.baseUrl + Path.DirectorySeparatorChar + args.ID);
            object asset = (Activator.CreateInstance(typeof(T), new object[] { args, bundle }));
            (asset as Entity).EntityStatus = EntityStatus.Complete;

            return asset as Asset;
        }
    }
}
