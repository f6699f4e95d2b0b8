/*
 * Cache manifest contract: loaded from an XML asset, then queried for the cache entry of a bundle
 * asset.
 */
using LEGO.Base.Assets;
using UnityEngine;

namespace LEGO.Base
{
	public interface ICacheManifest
	{
		CachedAssetBundle GetBundleEntry(BundleAsset asset);
		void LoadFromAsset(XmlAsset asset);
	}
}
