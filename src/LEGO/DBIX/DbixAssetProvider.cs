/*
 * Builds the Asset request for each kind of content the app loads and chooses its source from the
 * backend environment given at construction. OFFLINE, and for several methods a force flag, reads
 * from Resources or the local file system. OFFLINE_STREAMING reads from the StreamingAssets
 * folder. Any other environment fetches over the web, and most of those requests carry an auth
 * header. Several methods also accept XML text that is already loaded, which is wrapped directly
 * instead of fetched. The static ForceOfflineSKUAssets flag switches the manifest, recipe,
 * submodel and texture requests to local files at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RSG;
using LEGO.Base;
using LEGO.Base.Assets;
using LEGO.DBIX.Model;
using LEGO.DBIX.Storage;
using UnityEngine;

namespace LEGO.DBIX
{
	public class DbixAssetProvider : AssetProvider
	{
		/// <summary>
		/// Static, so it applies across every instance; the manifest, recipe, submodel and texture
		/// methods check it, but bundle loading does not.
		/// </summary>
		public static bool ForceOfflineSKUAssets { get; set; } = false;

		/// <summary>
		/// Private, so instances come only from MakeInstance.
		/// </summary>
		private DbixAssetProvider(BackendEnv env) : base(env)
		{

		}
		
		public static DbixAssetProvider MakeInstance(BackendEnv environment)
		{
			return new DbixAssetProvider(environment);
		}
		
		public override Asset ConfigurationAsset(bool forceOfflineConfig, string configXml = null)
		{
			// forceOfflineConfig lets an online environment still use a bundled config from
			// Resources, and the switch then picks that environment's own file. For example, QA
			// with the flag set loads Text/DBIXConfigurationQA, while OFFLINE keeps
			// DBIXConfigurationOFFLINE.
			if(forceOfflineConfig || _environment == BackendEnv.OFFLINE)
			{
				var offlineConfigID = "DBIXConfigurationOFFLINE";
				switch(_environment)
				{
					case BackendEnv.DEV: offlineConfigID = "DBIXConfigurationDEV"; break;
					case BackendEnv.QA: offlineConfigID = "DBIXConfigurationQA"; break;
					case BackendEnv.LIVE: offlineConfigID = "DBIXConfigurationLIVE"; break;
				}
				return AssetFactory<XmlLoader>.Create(new AssetArgs
				{
					baseUrl = "Text",
					ID = offlineConfigID
				}, LoadMethod.RESOURCES);
			}
			
			if(_environment == BackendEnv.OFFLINE_STREAMING)
			{
				var offlineConfigID = "DBIXConfigurationOFFLINE";
				// _environment is OFFLINE_STREAMING inside this branch, so no case matches and the
				// ID is always DBIXConfigurationOFFLINE.
				switch(_environment)
				{
					case BackendEnv.DEV: offlineConfigID = "DBIXConfigurationDEV"; break;
					case BackendEnv.QA: offlineConfigID = "DBIXConfigurationQA"; break;
					case BackendEnv.LIVE: offlineConfigID = "DBIXConfigurationLIVE"; break;
				}
				
				return AssetFactory<XmlLoader>.Create(new AssetArgs
				{
					baseUrl = "Text",
					ID = offlineConfigID
				}, LoadMethod.STREAMING_ASSETS);
			}

			//Online mode
			Asset configAsset = null;
			//Did we pass a specific configuration file/string
			if(!string.IsNullOrEmpty(configXml))
			{
				// Supplied XML text is wrapped as an already-loaded asset and takes priority over
				// the remote fetch; null or empty text falls through to the web request.
				configAsset = new XmlAsset(null, configXml);
			}
			if(configAsset == null)
			{
				var remoteEndpoint = "";
				// An environment other than DEV, QA or LIVE leaves the endpoint empty.
				switch(_environment)
				{
					case BackendEnv.DEV: remoteEndpoint = DBIXEndpoints.DbixDevConfigurationGOURL; break;
					case BackendEnv.QA: remoteEndpoint = DBIXEndpoints.DbixQAConfigurationGOURL; break;
					case BackendEnv.LIVE: remoteEndpoint = DBIXEndpoints.DbixLiveConfigurationGOURL; break;
				}

				configAsset = AssetFactory<XmlLoader>.Create(new AssetArgs
				{
					baseUrl = remoteEndpoint,
					ID = LEGOApplication.PlatformTag + "/1",
					customHeaders = GetAuthHeader()
				}, LoadMethod.WEB);
			}
			return configAsset;
		}
		
		public Asset BundleManifestAsset(string manifestXml = null)
		{
			//Offline editor file
			if(ForceOfflineSKUAssets || _environment == BackendEnv.OFFLINE)
			{
				// Unlike the configuration, the offline manifest goes through the file system
				// loader rather than Resources.
				return AssetFactory<XmlLoader>.Create(new AssetArgs
				{
					baseUrl = "Text",
					ID = "DBIXBundleManifest.xml"
				}, LoadMethod.FILESYSTEM);
			}
			
			if(_environment == BackendEnv.OFFLINE_STREAMING)
			{
				return AssetFactory<XmlLoader>.Create(new AssetArgs
				{
					baseUrl = "Text",
					ID = "DBIXBundleManifest.xml"
				}, LoadMethod.STREAMING_ASSETS);
			}

			Asset manifestAsset = null;
			//Is there a local/offline manifest provided
			if(!string.IsNullOrEmpty(manifestXml))
			{
				// Same priority rule as the configuration: inline XML wins, and null or empty text
				// falls back to the web.
				manifestAsset = new XmlAsset(null, manifestXml);
			}
			//Remote manifest
			if(manifestAsset == null)
			{
				// The remote manifest request sets no ID, so the endpoint alone identifies it.
				manifestAsset = AssetFactory<XmlLoader>.Create(new AssetArgs
				{
					baseUrl = DBIXEndpoints.ManifestEndpoint,
					preferredResponseType = ResponseRequestType.XML,
					customHeaders = GetAuthHeader()
				}, LoadMethod.WEB);
			}

			return manifestAsset;
		}

		/// <summary>
		/// Here the force flag is a parameter rather than the static ForceOfflineSKUAssets, and the
		/// web request carries no auth header.
		/// </summary>
		public Asset BIExceptionListAsset(bool forceResourceExceptionList, string excList = null)
		{
			//Editor
			if(forceResourceExceptionList || _environment == BackendEnv.OFFLINE)
			{
				return AssetFactory<XmlLoader>.Create(new AssetArgs
				{
					baseUrl = "Text",
					ID = "DBIX_BI_ExceptionList.xml"
				}, LoadMethod.RESOURCES);
			}
			
			if(_environment == BackendEnv.OFFLINE_STREAMING)
			{
				return AssetFactory<XmlLoader>.Create(new AssetArgs
				{
					baseUrl = "Text",
					ID = "DBIX_BI_ExceptionList.xml"
				}, LoadMethod.STREAMING_ASSETS);
			}
			
			Asset exceptionAsset = null;
			//Local/Offline exception list provided
			if(!string.IsNullOrEmpty(excList))
			{
				exceptionAsset = new XmlAsset(null, excList);
			}
			//Remote exception list
			if(exceptionAsset == null)
			{
				exceptionAsset = AssetFactory<XmlLoader>.Create(new AssetArgs
				{
					baseUrl = DBIXEndpoints.BIExceptionList,
					preferredResponseType = ResponseRequestType.XML
				}, LoadMethod.WEB);
			}
			
			return exceptionAsset;
		}
		
		/// <summary>
		/// Same three-way choice without an inline-text option: Resources, StreamingAssets, or the
		/// web endpoint without an auth header.
		/// </summary>
		public Asset StickerRotationsAsset(bool forceResourceStickerRotationAsset)
		{
			//Editor
			if(forceResourceStickerRotationAsset || _environment == BackendEnv.OFFLINE)
			{
				return AssetFactory<XmlLoader>.Create(new AssetArgs
				{
					baseUrl = "Text",
					ID = "sticker_rotations.xml"
				}, LoadMethod.RESOURCES);
			}
			
			if(_environment == BackendEnv.OFFLINE_STREAMING)
			{
				return AssetFactory<XmlLoader>.Create(new AssetArgs
				{
					baseUrl = "Text",
					ID = "sticker_rotations.xml"
				}, LoadMethod.STREAMING_ASSETS);
			}

			return AssetFactory<XmlLoader>.Create(new AssetArgs
			{
				baseUrl = DBIXEndpoints.StickerRotations,
				preferredResponseType = ResponseRequestType.XML
			}, LoadMethod.WEB);
		}

		/// <summary>
		/// A recipe is one XML file per SKU. Offline with SKU 6000 it is read as SKUs/6000 plus ID
		/// 6000.xml, while online the SKU is sent as the ProductNumber query and the ID goes
		/// unused.
		/// </summary>
		public Asset SkuRecipeAsset(string skuName)
		{
			string ID = skuName + ".xml";
			
			//Offline editor file
			if(ForceOfflineSKUAssets || _environment == BackendEnv.OFFLINE)
			{
				return AssetFactory<XmlLoader>.Create(new AssetArgs
				{
					baseUrl = "SKUs" + Path.DirectorySeparatorChar + skuName,
					ID = ID
				}, LoadMethod.FILESYSTEM);
			}
			
			if(_environment == BackendEnv.OFFLINE_STREAMING)
			{
				// StreamingAssets content is fetched with the WEB loader; on Android that folder
				// sits inside the package and can only be read through a web request.
				return AssetFactory<XmlLoader>.Create(new AssetArgs
				{
					baseUrl = Path.Combine(Application.streamingAssetsPath, "Skus", skuName),
					ID = ID
				}, LoadMethod.WEB);
			}

			return AssetFactory<XmlLoader>.Create(new AssetArgs
			{
				baseUrl = DBIXEndpoints.BIEndpoint,
				queries = new Dictionary<string, string> {{"ProductNumber", skuName}},
				preferredResponseType = ResponseRequestType.XML,
				customHeaders = GetAuthHeader()
			}, LoadMethod.WEB);
		}
		
		
		/// <summary>
		/// absPath is the ID under the SKU folder when offline or streaming, and it becomes the
		/// whole request URL online.
		/// </summary>
		public Asset SubmodelAsset(string absPath, string skuID)
		{
			//Offline editor file
			if(ForceOfflineSKUAssets || _environment == BackendEnv.OFFLINE)
			{
				return AssetFactory<XmlLoader>.Create(new AssetArgs
				{
					baseUrl = "SKUs" + Path.DirectorySeparatorChar + skuID,
					ID = absPath
				}, LoadMethod.FILESYSTEM);
			}
			
			if(_environment == BackendEnv.OFFLINE_STREAMING)
			{
				// Streamed submodels are stored as .xml, so a name such as arm.lxfml is requested
				// as arm.xml; every occurrence of .lxfml in the path is replaced.
				absPath = absPath.Replace(".lxfml", ".xml");

				return AssetFactory<XmlLoader>.Create(new AssetArgs
				{
					baseUrl = Path.Combine(Application.streamingAssetsPath, "Skus", skuID),
					ID = absPath
				}, LoadMethod.WEB);
			}

			return AssetFactory<XmlLoader>.Create(new AssetArgs
			{
				baseUrl = absPath,
				customHeaders = GetAuthHeader()
			}, LoadMethod.WEB);
		}

		/// <summary>
		/// Uses TextureLoader instead of XmlLoader and follows the same three branches as
		/// SubmodelAsset, without the extension change.
		/// </summary>
		public Asset SkuTextureAsset(string absPath, string skuID) {
			//Offline editor file
			if(ForceOfflineSKUAssets || _environment == BackendEnv.OFFLINE)
			{
				return AssetFactory<TextureLoader>.Create(new AssetArgs
				{
					baseUrl = "SKUs" + Path.DirectorySeparatorChar + skuID,
					ID = absPath
				}, LoadMethod.FILESYSTEM);
			}
			
			if(_environment == BackendEnv.OFFLINE_STREAMING)
			{
				return AssetFactory<TextureLoader>.Create(new AssetArgs
				{
					baseUrl = Path.Combine(Application.streamingAssetsPath, "Skus", skuID),
					ID = absPath
				}, LoadMethod.WEB);
			}
			
			return AssetFactory<TextureLoader>.Create(new AssetArgs
			{
				//A bit ugly since a sticker and it's full path is needed, in an ideal world, we should have better stickerrequests
				baseUrl = absPath,
				customHeaders = GetAuthHeader()
			}, LoadMethod.WEB);
		}
		
		/// <summary>
		/// Identical in branches and arguments to SkuTextureAsset.
		/// </summary>
		public Asset PathTextureAsset(string absPath, string skuID) {
			//Offline editor file
			if(ForceOfflineSKUAssets || _environment == BackendEnv.OFFLINE)
			{
				return AssetFactory<TextureLoader>.Create(new AssetArgs
				{
					baseUrl = "SKUs" + Path.DirectorySeparatorChar + skuID,
					ID = absPath
				}, LoadMethod.FILESYSTEM);
			}
			
			if(_environment == BackendEnv.OFFLINE_STREAMING)
			{
				return AssetFactory<TextureLoader>.Create(new AssetArgs
				{
					baseUrl = Path.Combine(Application.streamingAssetsPath, "Skus", skuID),
					ID = absPath
				}, LoadMethod.WEB);
			}
			
			return AssetFactory<TextureLoader>.Create(new AssetArgs
			{
				//A bit ugly since a texture and it's full path is needed, in an ideal world, we should have better path requests
				baseUrl = absPath,
				customHeaders = GetAuthHeader()
			}, LoadMethod.WEB);
		}

		/// <summary>
		/// Maps the requested bundle type to a folder or endpoint, then DbixBundleAsset builds the
		/// request for the current environment. description carries the bundle ID and its revision.
		/// </summary>
		public override Asset BundleAsset<T>(Tuple<string,string> description)
		{
	
			string platform = null;
			// Platform folder for streamed bundles: Android and the Windows editor use android,
			// iOS and the macOS editor use ios, and any other platform leaves it null.
			if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
			{
				platform = "android";
			} else if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXEditor)
			{
				platform = "ios";
			}

			string bundleURL = null;
			if(typeof(T) == typeof(BrickGeometryAsset)) {
				switch(_environment) {
					// OFFLINE values are folder names for the file system loader; the default case
					// covers DEV, QA, LIVE and any other online environment.
					case BackendEnv.OFFLINE: bundleURL = "DBIXBrickBundles"; break;
					case BackendEnv.OFFLINE_STREAMING: bundleURL = Path.Combine(Application.streamingAssetsPath, "AssetBundles", "BrickGeometryAsset", platform); break;
					default: bundleURL = DBIXEndpoints.GeometryEndpoint; break;
				}
			} else if(typeof(T) == typeof(CompoundDecorationAsset)) {
				switch(_environment) {
					case BackendEnv.OFFLINE: bundleURL = "DbixDecoBundles"; break;
					case BackendEnv.OFFLINE_STREAMING: bundleURL = Path.Combine(Application.streamingAssetsPath, "AssetBundles", "DecorationAsset", platform); break;
					default: bundleURL = DBIXEndpoints.DecorationEndpoint; break;
				}
			} else if(typeof(T) == typeof(StickerSheetAsset)) {
				switch(_environment) {
					case BackendEnv.OFFLINE: bundleURL = "DbixStickerBundles"; break;
					case BackendEnv.OFFLINE_STREAMING: bundleURL = Path.Combine(Application.streamingAssetsPath, "AssetBundles", "StickerSheetAsset", platform); break;
					default: bundleURL = DBIXEndpoints.StickerEndpoint; break;
				}
			} else {
				// Any other T is rejected: an error is logged and null is returned, so callers
				// must handle a null asset.
				LEGOLogger.LogError<NotSupportedException>("DBIX Asset Provider does not support assets of type '{0}'", typeof(T).FullName);
				return null;
			}
			return DbixBundleAsset<T>(bundleURL, description);
		}
		
		/// <summary>
		/// Sets the Revision argument to Item2 offline and online but omits it when streaming. Only
		/// the online request adds Revision and Platform queries.
		/// </summary>
		private Asset DbixBundleAsset<T>(string url, Tuple<string,string> description) where T : BundleAsset
		{
			//Offline editor file
			if(_environment == BackendEnv.OFFLINE)
			{
				return AssetFactory<BundleLoader<T>>.Create(new AssetArgs
				{
					baseUrl = url,
					ID = description.Item1,
					Revision = description.Item2
				}, LoadMethod.FILESYSTEM);
		
			}
			
			if(_environment == BackendEnv.OFFLINE_STREAMING)
			{
				return AssetFactory<BundleLoader<T>>.Create(new AssetArgs
				{
					baseUrl = url,
					ID = description.Item1
				}, LoadMethod.WEB);
			}
			
			// The Revision query stays null unless UseBrickRevisions is set. For example,
			// description ("a", "5") sends Revision=5 only when it is on.
			string targetRevision = null;
			
			if(UseBrickRevisions) {
				targetRevision = description.Item2;
			}
			
			return AssetFactory<BundleLoader<T>>.Create(new AssetArgs
			{
				baseUrl = url,
				ID = description.Item1,
				Revision = description.Item2,
				queries = new Dictionary<string, string>{ {"Revision", targetRevision }, {"Platform",LEGOApplication.PlatformTag }},
				customHeaders = GetAuthHeader()
			}, LoadMethod.WEB);
		}
	}
}
