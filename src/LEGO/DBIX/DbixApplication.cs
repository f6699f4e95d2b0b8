/*
 * Runs the DBIX flow on top of LEGOApplication. InitializeDBIX sets up localization, tracking and
 * the asset provider, then either loads the configuration chain (configuration, then the bundle
 * manifest, SKU exception list and sticker rotations) or goes straight to loading the SKU draft,
 * which creates the progress tracker and raises OnSkuDraftLoaded. LoadDbixScene then loads the
 * scenes, builds the BiPlayer and UI and applies the SKU. LoadSubModel parses a submodel's LXFML
 * and LoadPath hands a path and its saved progress to the player. ExitToParentApp reverses this:
 * it clears the exception and franchise maps, optionally releases caches, unhooks tracking and
 * unloads the scenes before calling Main.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using LEGO.Base;
using LEGO.Base.Assets;
using LEGO.DBIX.Model;
using LEGO.DBIX.UI;
using LEGO.Base.Storage;
using UnityEngine;
using UnityEngine.SceneManagement;
using static LEGO.DBIX.BiPlayer;
using static LEGO.Base.LEGOApplication;
using LEGO.DBILib;
using static LEGO.DBIX.Constants;
using LEGO.DBIX.Storage;
using System.IO;
using static LEGO.DBIX.DBIXManager;
using static LEGO.Base.Assets.BrickGeometryAsset;

namespace LEGO.DBIX
{
	/// <summary>
	/// Standalone implementation of application logic for DBIX.
	/// </summary>
	public class DbixApplication : LEGOApplication
	{
		public static bool InterruptProgressOnFail = true;
		public static bool CleanupOnExit = true;
		public static bool HasChooseYourPath = true;
		public static bool SpecialFirstStep = false;

		public static DbixAudio Audio;

		//exceptions that should not enable update button
		Dictionary<string, Version> _exceptionMap = new Dictionary<string, Version>();
		/// <summary>
		/// Maps a catalog item (or a name given to AddFranchise) to a franchise id.
		/// ReadConfiguration fills it and SetSku reads it, falling back to "default" for unknown
		/// keys.
		/// </summary>
		Dictionary<string, string> _franchiseMapping = new Dictionary<string, string>();
		/// <summary>
		/// Sheet name to sticker number to rotation, filled by ReadStickerRotations. A pair that is
		/// not present reads as 0 through GetStickerDiecutOrientationDelta.
		/// </summary>
		Dictionary<string, Dictionary<string, int>> _stickerRotations = new Dictionary<string, Dictionary<string, int>>();

		#region EVENTS

		public delegate void SubmodelLoaded(Submodel submodel);
		public event SubmodelLoaded OnSubmodelLoaded;

		public delegate void DBIXReadyEvent();
		public event DBIXReadyEvent OnDBIXReady;

		public delegate void BiPlayerInitialized();
		public event BiPlayerInitialized OnBiPlayerInitialized;

		public delegate void ExitToParentAppHandler();
		public event ExitToParentAppHandler OnExitToParentApp;

		public delegate void ExitingBiPlayer();
		public event ExitingBiPlayer OnExitBiPlayer;

		public delegate void SkuDraftLoaded(SkuDraft skuDraft);
		public event SkuDraftLoaded OnSkuDraftLoaded;
		#endregion

		#region PROPERTIES
		public BiProgressTracker BiProgressTracker { get; private set; }
		public DBIXAppSettings DbixAppConfig { get; private set; }
		public static DbixApplication Instance { get; private set; }
		public BiPlayer BiPlayer { get; private set; }
		public SkuDraft SkuDraft { get; private set; }
		public PathDraft PathDraft { get; private set; }
		public Submodel Submodel { get; private set; }
		/// <summary>
		/// The cast yields null when _main does not implement IMainDBIX. Some callers use Main?.,
		/// but InitializeDBIX and ExitToParentApp dereference it directly, so it must be set before
		/// those run.
		/// </summary>
		public IMainDBIX Main { get { return _main as IMainDBIX; } set { _main = value; } }
		public BuildingInstruction BuildingInstruction { get; private set; }

		[Header("DBIX APPLICATION"), Space(10)]
		public StepCamera StepCamera;

		public LoadingScreen loadingScreen;
		public GameObjectLink loadingScreenLink;
		public DbixUI DbixUI;
		public GameObject debugUiPrefab;
		[SerializeField] private DBIXPopupGUI popupGUI = default;
		public DBIXPopupGUI PopupGUI => popupGUI;
		[SerializeField] private StepCameraSO stepCameraSO;
		private DBIXArgs _dbixArgs;
		public DBIXAudioManager AudioManager;
		public DbixAssetProvider Provider => _provider as DbixAssetProvider;

		#endregion

		protected override void Awake()
		{

			// Only the first instance continues. A later one returns before base.Awake and does
			// none of the setup below.
			if (Instance == null)
			{
				Instance = this;
			}
			else
			{
				return;
			}
			Instance = this;
			AppName = "DBIX";

			base.Awake();
			// If the link was left without an object, it falls back to the loading screen's own
			// object.
			if (this.loadingScreenLink.gameObject == null)
				this.loadingScreenLink.gameObject = this.loadingScreen.gameObject;

			Manifest = new DbixBundleManifest();

			AssetCache.AddTypeToAssetCache<CompoundDecorationAsset>();
			AssetCache.AddTypeToAssetCache<StickerSheetAsset>();
		}

		public void InitializeDBIX(DBIXArgs args, DBIXAppSettings appConfig)
		{
			Active = this;
			_dbixArgs = args;
			DbixAppConfig = appConfig;

			// Provider casts _provider, so this must be assigned before LoadConfiguration or
			// LoadSku use Provider.
			_provider = DbixAssetProvider.MakeInstance(args.Environment);

			//First load locator with locale to get locale for config asset. This ensures we have everything ready before rendering our first step.
			LocalizationManger.LoadLocalization(args.Locale);
			popupGUI.LocalizePanels("GUI/");

			Asset.Tracking = Tracking.Instance;
			// These handlers are removed again in ExitToParentApp. Each call to this method adds
			// another pair.
			Tracking.Instance.OnStateTracked += Main.OnStateTracked;
			Tracking.Instance.OnCustomTracked += Main.OnCustomTracked;
			Tracking.Instance.BlockOneTimeFlags();
			OffsetDecorationSurfaces = true;
			ScaleDownBricks = false;
			// On this branch the SKU loads only when every configuration asset succeeded. On
			// failure CheckAndFail has already shown a popup that leads to ExitToParentApp.
			if (appConfig.UseConfigurationAsset)
			{
				LoadConfiguration(_dbixArgs.SkuId, (initSuccess) =>
					{
						if (initSuccess)
						{
							LoadSku(args.SkuId, args.Environment);
						}
					});
			}
			else
			{
				LoadSku(args.SkuId, args.Environment);
			}
		}

		public void AddFranchise(string name, string id)
		{
			// Uses Add, so a name that is already present throws, whereas ReadConfiguration
			// overwrites through the indexer.
			_franchiseMapping.Add(name, id);
		}

		/// <summary>
		/// Load sku from asset provider. Sends cancelled state to parent app when SKU cannot be loaded.
		/// </summary>
		private void LoadSku(string skuNr, BackendEnv environment)
		{
			SkuDraft = new SkuDraft(skuNr);
			if (DbixAppConfig.ShowLoadingScreen)
			{
				this.loadingScreen.ShowLoadingScreen(this.SkuDraft, true, true);
			}
			// Complete builds progress from stored data. The Cancelled bit is tested with a mask,
			// so any status carrying it exits to the parent app. Every other status raises
			// OnSkuDraftLoaded with null, so listeners must handle a null draft.
			RequestOperator.Instance.ScheduleSingle(SkuDraft, (status, caller) =>
			{
				if (status == EntityStatus.Complete)
				{
					BiProgressTracker = new BiProgressTracker();
					BiProgressTracker.LoadSkuProgress(SkuDraft);
					Tracking.Instance.TrackStateModelSelectionScreen(skuNr);
					OnSkuDraftLoaded?.Invoke(SkuDraft);
				}
				else if((status & EntityStatus.Cancelled) == EntityStatus.Cancelled)
				{
					ExitToParentApp();
				}
				else
				{
					OnSkuDraftLoaded?.Invoke(null);
				}
			});
		}

		public bool LoadSubModel(Submodel submodel)
		{

			// The LXFML text is wrapped in a stream for the factory. A null result means the XML
			// could not be parsed.
			using (Stream stream = submodel.LxfmlAsset.XmlText.GenerateStreamFromString())
			{
				BuildingInstruction = BuildingInstructionFactory.Create(stream);
			}
			if (BuildingInstruction != null)
			{
				// Submodel and the event change only on success. On failure the previous Submodel
				// stays in place and the popup's callback exits DBIX.
				Submodel = submodel;
				OnSubmodelLoaded?.Invoke(Submodel);
				return true;
			}
			else
			{
				LEGOLogger.LogWarning("Error parsing the LXFML");
				popupGUI.ShowPopUpPanel(LXFML_DATA_DAMAGED, false, null, ExitToParentApp, null, null);
				return false;
			}
		}
		public void LoadPath(Submodel.Path path)
		{
			PathDraft pathDraft = null;
			// This needs Submodel from LoadSubModel, BiPlayer from SetupDependencies and a
			// progress tracker. LoadBI assigns pathDraft through the out parameter before
			// ShowLoading at the end receives it.
			this.BiPlayer.LoadBI(path.PathName, Submodel.VXID, this.BiProgressTracker.GetPathProgress(this.Submodel, path), 0, out pathDraft,


				() =>
				{
					// The callback may fire before the draft is fully loaded, so the step UI is
					// revealed only once IsComplete holds.
					if (pathDraft.IsComplete())
					{
						OnBiPlayerInitialized?.Invoke();
						DbixUI.SetStepUIVisible(true);
						DbixUI.HideLoading();
					}
				},


				(error, timed) =>
				{
					DbixUI.PopupUI.ShowPopUpPanel(error, timed, ExitToParentApp);
					DbixUI.HideLoading();
				});

			DbixUI.ShowLoading(pathDraft);
		}
		public void LoadConfiguration(string skuId, System.Action<bool> success)
		{
			Asset configurationAsset = Provider.ConfigurationAsset(StandaloneMode, Main?.GetDBIXConfigurationXml());

			RequestOperator.Instance.ScheduleSingle(configurationAsset, (configStatus, entity) =>
				{
					if (configStatus == EntityStatus.Complete)
					{
						// This reads endpoints and the franchise mapping and returns the
						// customvalues node, which the second stage uses after the secondary
						// assets arrive.
						ReadConfiguration(configurationAsset, out XmlNode customValuesNode);

						Asset manifestAsset = Provider.BundleManifestAsset(Main?.GetBundleManifestXml());
						Asset exceptionListAsset = Provider.BIExceptionListAsset(StandaloneMode, Main?.GetDBIXSKUExceptionXml());
						Asset stickerRotationsAsset = Provider.StickerRotationsAsset(StandaloneMode);

						Entity[] secondaryAssets = new Entity[] { manifestAsset, exceptionListAsset, stickerRotationsAsset };
						RequestOperator.Instance.ScheduleMany(secondaryAssets, null, 1, secondaryAssetsStatus =>
						{
							if (secondaryAssetsStatus == EntityStatus.Complete)
							{
								// The second stage runs only when all three secondary assets
								// completed. Otherwise the whole load fails through CheckAndFail,
								// exactly as a failed configuration asset does.
								HandleClearCacheGUID(customValuesNode);
								Manifest.LoadFromAsset(manifestAsset as XmlAsset);
								CreateBIExceptionMap(exceptionListAsset);

								ReadStickerRotations(stickerRotationsAsset);
								success(true);
							}
							else
							{
								CheckAndFail(skuId);
								success(false);
							}
						}, true);
					}
					else
					{
						CheckAndFail(skuId);
						success(false);
					}
				});
		}

		private void CreateBIExceptionMap(Asset exceptionListAsset)
		{
			// Comment nodes are skipped. Each other child of configuration/customvalues names a
			// SKU after its first underscore and holds a version string.
			foreach (XmlNode node in (exceptionListAsset as XmlAsset).XmlText.GetXmlDocument().SelectSingleNode("configuration").SelectSingleNode("customvalues").ChildNodes)
			{
				if (node.NodeType != XmlNodeType.Comment)
				{
					// For example, a node named A_123 with text 2.1.0 maps "123" to version 2.1.0.
					// A later node with the same SKU overwrites the earlier one, and a name
					// without an underscore throws.
					string sku = node.Name.Split('_')[1];
					//get version after xDBIX_
					var version = new Version(node.InnerText);
					_exceptionMap[sku] = version;
				}
			}
		}

		/// <summary>
		/// Read sticker rotations from sticker_rotations.xml
		/// </summary>
		public void ReadStickerRotations(Asset stickerRotationsAsset)
		{
			var xml = (stickerRotationsAsset as XmlAsset).XmlText.GetXmlDocument();
			// Matching on local-name() finds the rotations root whatever XML namespace it uses.
			var xNode = xml.SelectSingleNode("*[local-name()='rotations']");

			//Iterate all the sheet nodes
			foreach(XmlNode sheet in xNode)
			{
				//Check that xml node has correct attributes
				if(sheet.Attributes != null && sheet.Attributes.Count > 0)
				{
					//Get the sheet name and sticker number
					var sheetName = sheet.Attributes["sheet"].Value;
					var stickerNumber = sheet.Attributes["sticker"].Value;

					//Check that it contains the sheet name from the dictionary
					//If it doesn't create a new one with the sheet name
					if (!_stickerRotations.ContainsKey(sheetName))
					{
						_stickerRotations[sheetName] = new Dictionary<string, int>();
					}
					// A repeated sheet and sticker pair keeps the last value. A body that is not
					// an integer makes int.Parse throw.
					_stickerRotations[sheetName][stickerNumber] = int.Parse(sheet.InnerText);
				}
			}
		}

		/// <summary>
		/// Used to get the rotation of a specific sticker die-cut orientation
		/// </summary>
		public float GetStickerDiecutOrientationDelta(string sheetName, string sheetNr)
		{
			if (_stickerRotations.ContainsKey(sheetName) && _stickerRotations[sheetName].ContainsKey(sheetNr))
			{
				return _stickerRotations[sheetName][sheetNr];
			}

			return 0f;
		}

		private void CheckAndFail(string skuId)
		{
			// The connection check picks which popup to show. Both popups end in ExitToParentApp,
			// and the failure is reported to tracking either way.
			if (HasInternetConnection())
			{
				popupGUI.ShowPopUpPanel(LXFML_DATA_DAMAGED, false, ExitToParentApp);
				LEGOLogger.LogWarning("Couldn't download DBIX configuration");
				Tracking.Instance.StoreMissingError(Tracking.DATA_ISSUES_TYPE.CUSTOM, "Could not load DBIX Configuration");
				Tracking.Instance.TrackCustomMissingAsset(skuId, "_", "_");
			}
			else
			{
				popupGUI.ShowPopUpPanel(INTERNET_LOST_POPUP_NAME, true, ExitToParentApp);
				LEGOLogger.LogWarning("Lost internet connection");
				Tracking.Instance.TrackStateMissingInternetConnection(skuId, "_");
			}
		}

		/// <summary>
		/// This runs once the main scene has finished loading, because GameObject.Find can only see
		/// DbixUI after that.
		/// </summary>
		private void SetupDependencies()
		{
			//Cannot serialize prefab components, so we reassign any null reference
			if (this.StepCamera == null)
				this.StepCamera = this.stepCameraSO.stepCamera.GetComponent<StepCamera>();

			// The player is added as a component on this object, and ExitToParentApp destroys that
			// component.
			this.BiPlayer = gameObject.AddComponent<BiPlayer>();
			this.BiPlayer.Init(this.StepCamera);

			if (DbixUI == null)
				DbixUI = GameObject.Find("DbixUI").GetComponent<DbixUI>();

			_storedAudioState = _dbixArgs.SoundEnabled;
			AudioManager.ToggleAudio(_storedAudioState);

			// LoadSku normally creates the tracker already. This only covers the case where it has
			// not run.
			if (BiProgressTracker == null)
				BiProgressTracker = new BiProgressTracker();

			DbixUI.Setup();
			InputManager.Instance.Init();

		}

		private void SetSku(SkuDraft skuDraft, string franchise)
		{
			Active = this;
			SkuDraft = skuDraft;

			// An unmapped franchise still continues with "default", and the result is lowercased
			// before it reaches the UI.
			if (_franchiseMapping.ContainsKey(franchise))
				franchise = _franchiseMapping[franchise];
			else
			{
				LEGOLogger.LogWarning("Franchise '{0}' not found in franchise mapping. Defaulting.", franchise);
				franchise = "default";
			}

			Tracking.Instance.BlockOneTimeFlags();
			DbixUI.SetFranchise(franchise.ToLowerInvariant());
			DbixUI.SetNewSkuDraft(SkuDraft);
			OnDBIXReady?.Invoke();

			// SKUs missing from the exception map always continue. For a listed SKU, an AppVersion
			// below the listed version shows the upgrade popup, for example 2.0.0 against 2.1.0.
			// OnDBIXReady has already fired by this point either way.
			if (!_exceptionMap.ContainsKey(skuDraft.SkuId) || AppVersion >= _exceptionMap[skuDraft.SkuId])
			{
				DbixUI.OnFinishLoadingSKU();
				Tracking.Instance.TrackStateModelSelectionScreen(skuDraft.SkuId);
			}
			else
			{
				DbixUI.PopupUI.ShowPopUpPanel(UPGRADE_LEGO_LIFE, true, ExitToParentApp);
			}
		}

		protected override void ReadConfiguration(Asset asset, out XmlNode customValuesNode)
		{
			XmlNode configurationNode = (asset as XmlAsset).XmlText.GetXmlDocument().SelectSingleNode("configuration");

			customValuesNode = configurationNode.SelectSingleNode("customvalues");

			XmlNode endpointsNode = configurationNode.SelectSingleNode("endpoints");
			// Each child of endpoints registers its element name as the key and its text as the
			// URL.
			foreach (XmlNode node in endpointsNode.ChildNodes)
			{
				DBIXEndpoints.AddEndpoint(node.LocalName, node.InnerText);
			}
			XmlNode assetsNode = configurationNode.SelectSingleNode("assets");
			DBIXEndpoints.AddEndpoint("stickersrotation", assetsNode.SelectSingleNode("stickersrotation").InnerText);

			XmlNode catalogItemsNode = configurationNode.SelectSingleNode("catalogitems");
			// Each child element is a franchise, and the text of each of its items maps to that
			// franchise. For example, <city><i>60000</i></city> gives "60000" -> "city". Existing
			// keys are overwritten.
			foreach (XmlNode node in catalogItemsNode.ChildNodes)
			{
				string franchise = node.LocalName;
				foreach (XmlNode item in node.ChildNodes)
				{
					_franchiseMapping[item.InnerText] = franchise;
				}
			}
		}

		public void ExitToParentApp()
		{
			// Only the BiPlayer component is destroyed, not its GameObject.
			if (BiPlayer != null)
				Destroy(BiPlayer);

			_exceptionMap.Clear();
			_franchiseMapping.Clear();

			// With cleanup on, the SKU resources (standalone only), the brick store and the asset
			// cache are cleared. With it off, only unused assets are released and a garbage
			// collection runs.
			if (DbixAppConfig.CleanupOnExit)
			{
				if (StandaloneMode && SkuDraft != null)
				{
					//Unloads all standalone resources, but not L2I cache
					SkuDraft.UnloadResources();
				}

				//clear the default brick store when we leave DBIX
				BrickStore.ClearStore();
				AssetCache.ClearCache();

			}
			else
			{
				Resources.UnloadUnusedAssets();
				System.GC.Collect();
			}

			// Listeners run after the caches are cleared but before the scenes unload.
			OnExitToParentApp?.Invoke();

			if (DbixAppConfig.CleanupOnExit)
			{
				//Give the app some time to unload resources before unloading DBIX
				StartCoroutine(UnloadResourcesDelayed());
			}
			Tracking.Instance.OnStateTracked -= Main.OnStateTracked;
			Tracking.Instance.OnCustomTracked -= Main.OnCustomTracked;
			// Main?.OnDBIXExit runs only after the scenes are unloaded or replaced.
			UnloadDbixScene(() =>
				{
					Main?.OnDBIXExit();
				});
		}

		private IEnumerator UnloadResourcesDelayed()
		{
			// The short wait lets the parent app release its references first, so that more assets
			// are unused when the unload runs.
			yield return new WaitForSeconds(.3f);

			Resources.UnloadUnusedAssets();
			System.GC.Collect();
		}

		public void ExitBiPlayer()
		{
			OnExitBiPlayer?.Invoke();
			// When choose-your-path is disabled, leaving the player leaves DBIX entirely.
			if (!DbixAppConfig.HasChooseYourPath)
			{
				ExitToParentApp();
			}
		}

		public void LoadDbixScene(System.Action doneCallback)
		{

			// In Single mode the DBIX main scene replaces the current scenes. The choose-your-path
			// scene is always added on top of it.
			var loadOp = SceneManager.LoadSceneAsync(Scenes.SCENE_DBIX_MAIN, DbixAppConfig.LoadScenesAdditively ? LoadSceneMode.Additive : LoadSceneMode.Single);
			loadOp.completed += op1 =>
			{
				SetupDependencies();
				if (DbixAppConfig.HasChooseYourPath)
				{
					AsyncOperation cypOp = SceneManager.LoadSceneAsync(Scenes.SCENE_DBIX_CYP, LoadSceneMode.Additive);
					cypOp.completed += op2 =>
					{
						// SetSku runs only after every scene has loaded, because it relies on the
						// DbixUI that SetupDependencies found.
						SetSku(SkuDraft, _dbixArgs.Franchise);
						doneCallback?.Invoke();
					};
				}
				else
				{
					SetSku(SkuDraft, _dbixArgs.Franchise);
					doneCallback?.Invoke();
				}
			};
		}

		private void UnloadDbixScene(System.Action unloadFinished)
		{
			// If the main scene was never loaded or is already gone, the callback runs at once.
			if (!SceneManager.GetSceneByName(Scenes.SCENE_DBIX_MAIN).IsValid())
			{
				unloadFinished?.Invoke();
				return;
			}

			if (DbixAppConfig.LoadScenesAdditively)
			{
				// Additive loads are unloaded main scene first, then the choose-your-path scene,
				// and the callback fires after the last unload.
				var unloadOp = SceneManager.UnloadSceneAsync(Scenes.SCENE_DBIX_MAIN);
				unloadOp.completed += op =>
				{
					if (DbixAppConfig.HasChooseYourPath)
					{
						AsyncOperation cypOp = SceneManager.UnloadSceneAsync(Scenes.SCENE_DBIX_CYP);
						cypOp.completed += o =>
						{
							unloadFinished?.Invoke();
						};
					}
					else
					{
						unloadFinished?.Invoke();
					}
				};
			}
			else
			{
				// Single-mode loads cannot simply be unloaded, so the entry scene for the current
				// mode is loaded in Single mode, which replaces DBIX.
				string loadScene = StandaloneMode ? Scenes.SCENE_ENTRY_DBIX : Scenes.SCENE_ENTRY_LL;
				var unloadOp = SceneManager.LoadSceneAsync(loadScene, LoadSceneMode.Single);
				unloadOp.completed += op =>
				{
					unloadFinished?.Invoke();
				};
			}
		}
	}
}
