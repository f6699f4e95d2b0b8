/*
 * Holds the sticker textures and sticker geometry of one sticker sheet, loaded from an asset
 * bundle. After a successful read, all Texture2D and GameObject assets are kept, and the bundle is
 * unloaded on every path that read it. Passing a bundle to the constructor processes it
 * immediately. Both getters search by exact name. UnloadResources destroys both arrays and resets
 * status to Init.
 */
using System;
using System.Linq;
using LEGO.Base;
using LEGO.Base.Assets;
using UnityEngine;

namespace LEGO.DBIX.Model
{
    /// <summary>
    /// A StickerSheetAsset is a bundle asset containing sticker textures and sticker geometry.
    /// </summary>
    public sealed class StickerSheetAsset : BundleAsset
    {
        private Texture2D[] _stickerDecorations;
        private GameObject[] _stickerGeometry;

        public StickerSheetAsset(AssetArgs args, AssetBundle ab = null) : base(args, ab)
        {
            if (ab != null) OnFinishedSuccessful();
        }

        public Texture2D GetStickerDeco(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            return _stickerDecorations.FirstOrDefault(d => d.name.Equals(id));
        }

        public GameObject GetStickerGeometry(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            // Geometry is matched the same way as textures: by exact, case-sensitive object name,
            // first match wins, and null is returned when nothing matches.
            return _stickerGeometry.FirstOrDefault(d => d.name.Equals(id));
        }

        public override bool OnFinishedSuccessful()
        {
            if (ReadBundle())
            {
                try
                {
                    _stickerDecorations = Bundle.LoadAllAssets<Texture2D>();
                    _stickerGeometry = Bundle.LoadAllAssets<GameObject>();
                    // Both kinds of asset are required. A sheet with textures but no geometry, or
                    // with geometry but no textures, is rejected as a wrong asset.
                    if (_stickerDecorations.Length == 0 || _stickerGeometry.Length == 0)
                    {
                        UnloadAssetBundle();
                        Tracking?.RecordWrongAssetError(GetType(), Args);
                        LEGOLogger.LogWarning("Can't load required data from StickerSheetAsset ID '{0}'", Args.ID);
                        return false;
                    }

                    UnloadAssetBundle();

                    return true;
                }
                catch
                {
                    // Exceptions are recorded but not rethrown. The code after the try block
                    // unloads the bundle, logs a warning and returns false.
                    Tracking?.RecordWrongAssetError(GetType(), Args);
                }

                UnloadAssetBundle();
                LEGOLogger.LogWarning("StickerSheetAsset '{0}' failed postprocessing", Args.ID);
            }
            return false;
        }

        public override void UnloadResources()
        {
            if (_stickerDecorations != null)
            {
                foreach (Texture2D t in _stickerDecorations)
                {
                    // The second argument allows destroying assets that were loaded from a bundle,
                    // not just scene instances.
                    UnityEngine.Object.DestroyImmediate(t, true);
                }

                _stickerDecorations = null;
            }
            if (_stickerGeometry != null)
            {
                foreach (GameObject t in _stickerGeometry)
                {
                    UnityEngine.Object.DestroyImmediate(t, true);
                }

                _stickerGeometry = null;
            }
            
            // Resetting to Init marks the asset as unloaded, so a later request can load it again.
            EntityStatus = EntityStatus.Init;
        }
    }
}
