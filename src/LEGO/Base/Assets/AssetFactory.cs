/*
 * Generic static front end that sends asset creation to a loader: each closed type L gets one
 * loader instance, created in the static constructor and shared by every Create call. Create
 * chooses the loader method by LoadMethod, with WEB as the default, and returns null for any value
 * not listed.
 */
using UnityEngine;

namespace LEGO.Base.Assets
{
    public static class AssetFactory<L> where L : ILoader, new()
    {
        private static L _loader;

        static AssetFactory()
        {
            _loader = new L();
        }

        public static Asset Create(AssetArgs args, LoadMethod loadMethod = LoadMethod.WEB)
        {
            switch (loadMethod)
            {
                case LoadMethod.RESOURCES:
                    {
                        return _loader.LoadResourceAsset(args);
                    }
                case LoadMethod.FILESYSTEM:
                    {
                        return _loader.LoadFileAsset(args);
                    }
                case LoadMethod.WEB:
                    {
                        return _loader.LoadWebAsset(args);
                    }
                case LoadMethod.STREAMING_ASSETS:
                    {
                        return _loader.LoadStreamingFileAsset(args);
                    }
            }
            return null;
        }
    }
}
