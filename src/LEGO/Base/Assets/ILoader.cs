/*
 * Loader contract with one method per asset source, each turning AssetArgs into an Asset.
 */
using UnityEngine;

namespace LEGO.Base.Assets
{
	public interface ILoader
	{
		Asset LoadFileAsset(AssetArgs args);
		Asset LoadResourceAsset(AssetArgs args);
		Asset LoadWebAsset(AssetArgs args);
		Asset LoadStreamingFileAsset(AssetArgs args);
	}
}
