/*
 * Holds the decoration textures of a brick that were loaded from an asset bundle. After a
 * successful read, every Texture2D in the bundle is kept and the bundle itself is unloaded right
 * away. Passing a bundle to the constructor processes it immediately. UnloadResources destroys the
 * textures and returns the entity to Init status, so it can be loaded again.
 */
using System;
using System.Linq;
using LEGO.Base;
using LEGO.Base.Assets;
using UnityEngine;

namespace LEGO.DBIX.Model
{
    /// <summary>
    /// A CompoundDecorationAsset is a bundle asset holding the decoration textures of a brick, looked up by name.
    /// </summary>
    public sealed class CompoundDecorationAsset : BundleAsset
    {
        private Texture2D[] _decorations;

        public CompoundDecorationAsset(AssetArgs args, AssetBundle ab = null) : base(args, ab)
        {
            if (ab != null) OnFinishedSuccessful();
        }

        public Texture2D GetAtomicDeco(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            // Matching uses the exact, case-sensitive texture name, and the first match wins. If
            // nothing matches, the result is null.
            return _decorations.FirstOrDefault(d => d.name.Equals(id));
        }

        public override void UnloadResources()
        {
            UnloadAssetBundle();

            if (_decorations != null)
            {
                foreach (Texture2D t in _decorations)
                {
                    UnityEngine.Object.DestroyImmediate(t, true);
                }

                _decorations = null;
            }

            EntityStatus = EntityStatus.Init;
        }

        public override bool OnFinishedSuccessful()
        {
            if (ReadBundle())
            {
                try
                {
                    _decorations = Bundle.LoadAllAssets<Texture2D>();
                    // A bundle that contains no textures counts as a wrong asset. It is tracked
                    // and logged, and loading fails.
                    if (_decorations == null || _decorations.Length == 0)
                    {
                        UnloadAssetBundle();
                        Tracking?.RecordWrongAssetError(GetType(), Args);
                        LEGOLogger.LogWarning("Can't load required data from CompoundDecorationAsset ID '{0}'", Args.ID);
                        return false;
                    }

                    UnloadAssetBundle();
                    return true;
                }
                catch
                {
                    // Any exception from loading is recorded and then swallowed. Control then
                    // falls through to unload the bundle, log a warning and return false.
                    Tracking?.RecordWrongAssetError(GetType(), Args);
                }

                UnloadAssetBundle();
                LEGOLogger.LogWarning("CompoundDecorationAsset '{0}' failed postprocessing", Args.ID);
            }
            return false;
        }
    }
}
