/*
 * Holds one persistent component that builds a DBIXManager, wires its callbacks to local handlers,
 * and starts a SKU load on request. Awake keeps a single instance across scene loads, and Start
 * creates the manager once and runs the setup. StartDBiX, only on the channel tab, turns the
 * component off and loads the SKU, then loads DBIX. On exit, the loading screen is hidden, the
 * channel tab is shown, and the component is turned back on.
 */
using LEGO.Base;
using LEGO.DBIX;
using LEGO.DBIX.UI;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SpaceApp
{
	public class DBiXCommunicator : MonoBehaviour
	{
		private const string DbixFranchiseId = "9cb200d1-10e5-4257-89a9-28acb855e7b1";

		public GameObject loadingScreenGo;

		public BackendEnv Environment;

		public bool IsSoundEnabled = true;

		[Header("Shared Settings")]
		public LEGOLogger.LogCategory LogTarget = LEGOLogger.LogCategory.Verbose;

		public int OverrideMemorySize = 0;

		public int TargetFramerate = 0;

		public string ChosenLocale;

		private DBIXManager _DbixManager;

		public DBIXAppSettings DbixAppConfig;

		public static DBiXCommunicator Instance;

		[SerializeField]
		private DBIXPopupGUI dbixPopup;
		
		public int FontSize = 50;

		protected void Awake()
		{
			// Unity's bool conversion treats a destroyed instance as missing, so a later copy can
			// take over; any other copy destroys its own object.
			if (!Instance)
			{
				Instance = this;
				GameObject.DontDestroyOnLoad(this.gameObject);
				Application.backgroundLoadingPriority = ThreadPriority.Low;
				//Fix for double periods
				var customCulture = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.CurrentCulture.Clone();
				// CurrentCulture can be read-only, so a clone is changed and then assigned; after
				// that, number formatting on this thread uses "." as the decimal separator.
				customCulture.NumberFormat.NumberDecimalSeparator = ".";
				System.Globalization.CultureInfo.CurrentCulture = customCulture;
			}
			else
			{
				GameObject.Destroy(this.gameObject);
			}
		}

		void Start()
		{
			LEGOApplication.StandaloneMode = true;
			// The component stays off during setup, and ConfigurationReceived inside SetupDBIX
			// turns it back on, so the manager is created only once.
			this.enabled = false;
			if (_DbixManager == null)
			{
				_DbixManager = new DBIXManager(DbixAppConfig);
				SetupDBIX();
			}
		}

		private void SetupDBIX()
		{
			_DbixManager.Init(loadingScreenGo);
			ConfigurationReceived();
			InitDbixEvents();
			LEGOApplication.OverrideMemSize = OverrideMemorySize;

			// A value of 0 or less leaves Unity's frame rate setting untouched.
			if (TargetFramerate > 0)
				Application.targetFrameRate = TargetFramerate;

			// The log level is passed as the enum member's name.
			LEGOLogger.SetLogLevel(LogTarget.ToString());
		}

		private void ConfigurationReceived()
		{
			this.enabled = true;
		}

		private void InitDbixEvents()
		{
			if(_DbixManager != null)
			{
				_DbixManager.SendRESTRequestEvent += new DBIXManager.SendRESTRequestHandler(SendRESTRequest);
				_DbixManager.GetDBIXConfigurationXmlEvent += new DBIXManager.GetDBIXConfigurationXmlHandler(GetDBIXConfigurationXml);
				_DbixManager.GetBundleManifestXmlEvent += new DBIXManager.GetBundleManifestXmlHandler(GetBundleManifestXml);
				_DbixManager.GetDBIXSKUExceptionXmlEvent += new DBIXManager.GetDBIXSKUExceptionXmlHandler(GetDBIXSKUExceptionXml);
				_DbixManager.OnStateTrackedEvent += new DBIXManager.OnStateTrackedHandler(TrackState);
				_DbixManager.OnCustomTrackedEvent += new DBIXManager.OnCustomTrackedHandler(TrackCustom);
				_DbixManager.OnDBIXExitEvent += new DBIXManager.OnDBIXExitHandler(OnDBIXExit);
			}
			else
			{
				Debug.LogError("DBIX Manager not initialized");
			}
		}

		public void InitDBIXArgs(string sku, string franchise)
		{
			this.enabled = false;
			DBIXManager.DBIXArgs dbArgs = new DBIXManager.DBIXArgs
			{
				Environment = Environment,
				Locale = ChosenLocale,
				SkuId = sku,
				Franchise = franchise,
				SoundEnabled = IsSoundEnabled
			};
			// Loading runs asynchronously, and DbixInitializationDone then calls LoadDbix whatever
			// the success flag is.
			_DbixManager.LoadSku(dbArgs, DbixInitializationDone);
		}

		private void DbixInitializationDone(bool success)
		{
			_DbixManager.LoadDbix(null);
		}

		public void SendRESTRequest(string guid, string url, string requestType, string postData)
		{ }

		public string GetDBIXConfigurationXml()
		{
			return "";
		}

		public string GetBundleManifestXml()
		{
			return "";
		}

		public string GetDBIXSKUExceptionXml()
		{
			return "";
		}

		public void TrackState(string statename)
		{
			LegoRoot.Instance.trackingService.TrackNavigation(statename, new Dictionary<string, string>());
		}

		public void TrackCustom(string statename, string[] keys, string[] values)
		{
			LegoRoot.Instance.trackingService.TrackCustom(statename, LEGO.Base.Utils.PackToDictionary(keys, values));
		}

		public void OnDBIXExit()
		{
			loadingScreenGo.SetActive(false);
			TabSwitcher.Instance.SwitchToTab(TabType.LEGOChannel);
			this.enabled = true;
		}

		public void StartDBiX(string sku) 
		{
			// Requests made from any other tab are ignored.
			if (TabSwitcher.Instance.currentTab == TabType.LEGOChannel)
			{
				InitDBIXArgs(sku, DbixFranchiseId);
			}
		}

		public void ShowInternetWarning()
        {
			TabSwitcher.Instance.ShowNetworkError();
        }
	}
}
