/*
 * Parses an XML bundle manifest into three lookup tables, for bricks, decorations and sticker
 * sheets. Each table maps id, then revision, to checksum, and keeps only the checksum for the
 * current platform tag. GetBundleEntry builds the cache name and hash for a bundle asset. The name
 * is made from the app name, the asset type and the id, plus the revision when revisions are in
 * use. The hash comes from the matching table, or is a fresh random GUID when no usable checksum
 * exists. LoadFromAsset must run before lookups can succeed.
 */
using LEGO.Base;
using LEGO.Base.Assets;
using System;
using System.Collections.Generic;
using System.Xml;
using LEGO.DBIX.Model;
using UnityEngine;

namespace LEGO.DBIX.Storage
{
    public class DbixBundleManifest : ICacheManifest
    {
        private readonly Dictionary<string, Dictionary<string, string>> _brickBundleHashes;
        private readonly Dictionary<string, Dictionary<string, string>> _compoundDecoBundleHashes;
        private readonly Dictionary<string, Dictionary<string, string>> _stickerSheetBundleHashes;

        public DbixBundleManifest()
        {
            _brickBundleHashes = new Dictionary<string, Dictionary<string, string>>();
            _compoundDecoBundleHashes = new Dictionary<string, Dictionary<string, string>>();
            _stickerSheetBundleHashes = new Dictionary<string, Dictionary<string, string>>();
        }

        public void LoadFromAsset(XmlAsset asset)
        {
            XmlDocument doc = OtherExtensions.GetXmlDocument(asset.XmlText);

            // Bricks
            XmlNode bricks = doc.SelectSingleNode("LEGOAssetBundleManifest/Bricks");
            // A missing section node yields null, which ReadManifestEntries skips, leaving that
            // table empty.
            ReadManifestEntries(bricks, _brickBundleHashes);

            // Decorations
            XmlNode decorations = doc.SelectSingleNode("LEGOAssetBundleManifest/Decorations");
            ReadManifestEntries(decorations, _compoundDecoBundleHashes);

            // StickerSheets
            XmlNode stickers = doc.SelectSingleNode("LEGOAssetBundleManifest/StickerSheets");
            ReadManifestEntries(stickers, _stickerSheetBundleHashes);
        }

        private void ReadManifestEntries(XmlNode rootNode, Dictionary<string, Dictionary<string, string>> targetMap)
        {
            if (rootNode != null)
            {
                foreach (XmlNode brick in rootNode.ChildNodes)
                {
                    // Each child needs "id" and "revision" attributes. An absent attribute makes
                    // .Value throw. An empty revision is stored under "latest".
                    var id = brick.Attributes["id"].Value;
                    string rev = "latest";
                    var revision = brick.Attributes["revision"].Value;
                    if (!string.IsNullOrEmpty(revision))
                        rev = revision;

                    // "nonce" stays in place when no platform child matches PlatformTag. When
                    // several children match, the break keeps the first one.
                    string checksum = "nonce";
                    foreach (XmlNode platform in brick.ChildNodes)
                    {
                        var platformName = platform.Attributes["name"].Value;
                        if (platformName == LEGOApplication.PlatformTag)
                        {
                            checksum = platform.Attributes["checksum"].Value;
                            break;
                        }
                    }

                    if (checksum == "nonce")
                        LEGOLogger.LogWarning("Couldn't find checksum for brick '{0}' in manifest", id);

                    if (!targetMap.ContainsKey(id))
                        targetMap[id] = new Dictionary<string, string>();

                    // If an id and revision appear twice, the later entry overwrites the earlier
                    // checksum.
                    targetMap[id][rev] = checksum;
                }
            }
        }

        public CachedAssetBundle GetBundleEntry(BundleAsset asset)
        {
            string id = asset.Args.ID;
            // For example, app "App", a StickerSheetAsset and id "42" give
            // "App_StickerSheetAsset_42". With revisions enabled and an empty revision, this
            // becomes "App_StickerSheetAsset_42_latest".
            string bundleName = $"{LEGOApplication.Active.AppName}_{asset.GetType().Name}_{id}";
            string revision = "latest";
            // This random hash is the fallback. Because it differs on every call, an unmatched
            // asset never shares a hash with an earlier call.
            string hashStr = Guid.NewGuid().ToString();

            // With revisions disabled, the manifest is not consulted at all, and the name and
            // random hash are used as they are.
            if (AssetProvider.UseBrickRevisions)
            {
                if (!string.IsNullOrEmpty(asset.Args.Revision))
                    revision = asset.Args.Revision;

                bundleName = $"{bundleName}_{revision}";

                            Dictionary<string, Dictionary<string, string>> map = null; // remains null if asset couldn't be matched by types below

                            // The is-checks also match subclasses of these types. Any other
                            // BundleAsset leaves map null and logs a warning.
                            if (asset is BrickGeometryAsset)
                                map = _brickBundleHashes;
                            else if (asset is CompoundDecorationAsset)
                                map = _compoundDecoBundleHashes;
                            else if (asset is StickerSheetAsset)
                                map = _stickerSheetBundleHashes;
                
                            if (map != null)
                            {
                                if (map.ContainsKey(id))
                                {
                                    if (map[id].ContainsKey(revision))
                                    {
                                        // "nonce" marks an entry without a checksum for this
                                        // platform, which keeps the random hash.
                                        if (map[id][revision] != "nonce")
                                            hashStr = map[id][revision];
                                    }
                                    else
                                    {
                                        LEGOLogger.LogWarning("Brick ID '{0}' not found in manifest for revision '{1}'", id, revision);
                                    }
                                }
                                else
                                {
                                    LEGOLogger.LogWarning("Brick ID '{0}' does not exist in the manifest at all", id);
                                }
                            }
                            else
                            {
                                LEGOLogger.LogWarning("No checksum map exists for BundleAsset type '{0}'", asset.GetType().FullName);
                            }
            }
                
            return new CachedAssetBundle() { hash = Hash128.Parse(hashStr), name = bundleName };
        }
    }
}
