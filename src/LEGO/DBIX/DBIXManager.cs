using System;
using LEGO.Base;
using LEGO.DBIX.Model;
using LEGO.DBIX.UI;
using UnityEngine;

namespace LEGO.DBIX
{
	/// <summary>
	/// Entry point of DBIX for a host app: starts the player on a SKU and passes the player's
	/// requests and notices to the host through events.
	/// </summary>
	public class DBIXManager : IMainDBIX
	{
		/// <summary>
		/// What the host starts DBIX with.
		/// </summary>
		public class DBIXArgs
		{
			public string SkuId;
			public BackendEnv Environment;
			public string Locale;
			public string Franchise;
			public bool SoundEnabled;
		}

		#region EVENTS

		public delegate string GetBundleManifestXmlHandler();
		public event GetBundleManifestXmlHandler GetBundleManifestXmlEvent;

		public delegate string GetDBIXConfigurationXmlHandler();
		public event GetDBIXConfigurationXmlHandler GetDBIXConfigurationXmlEvent;

		public delegate string GetDBIXSKUExceptionXmlHandler();
		public event GetDBIXSKUExceptionXmlHandler GetDBIXSKUExceptionXmlEvent;

		public delegate void OnCustomTrackedHandler(string state, string[] keys, string[] values);
		public event OnCustomTrackedHandler OnCustomTrackedEvent;

		public delegate void OnDBIXExitHandler();
		public event OnDBIXExitHandler OnDBIXExitEvent;

		public delegate void OnStateTrackedHandler(string state);
		public event OnStateTrackedHandler OnStateTrackedEvent;

		public delegate void SendRESTRequestHandler(string guid, string url, string requestType, string postData);
		public event SendRESTRequestHandler SendRESTRequestEvent;

		#endregion

		private readonly DBIXAppSettings _appSettings;
		private DbixApplication _application;
		private Action<bool> _onSkuLoaded;
		private bool _skuLoaded;

		public DBIXManager(DBIXAppSettings appSettings)
		{
			_appSettings = appSettings;
		}

		/// <summary>
		/// Hands the host's loading screen to the DbixApplication of the scene and hides it until
		/// DBIX shows it.
		/// </summary>
		public void Init(GameObject loadingScreen)
		{
			_application = DbixApplication.Instance;
			_application.loadingScreen = loadingScreen.GetComponent<LoadingScreen>();
			_application.loadingScreenLink.gameObject = loadingScreen;

			// A single load of the DBIX scene replaces the host's scene, so the player and the
			// loading screen it keeps showing must outlive it.
			if (!_appSettings.LoadScenesAdditively)
			{
				GameObject.DontDestroyOnLoad(RootOf(_application.gameObject));
				GameObject.DontDestroyOnLoad(RootOf(loadingScreen));
			}

			loadingScreen.SetActive(false);
		}

		/// <summary>
		/// Starts DBIX on the SKU of the args; onSkuLoaded gets whether the SKU loaded. It is not
		/// called when the configuration fails or the load is cancelled: DBIX exits instead.
		/// </summary>
		public void LoadSku(DBIXArgs args, Action<bool> onSkuLoaded)
		{
			_onSkuLoaded = onSkuLoaded;
			_application.OnSkuDraftLoaded += SkuDraftLoaded;
			_application.Main = this;
			_application.InitializeDBIX(args, _appSettings);
		}

		/// <summary>
		/// Loads the DBIX scenes for the loaded SKU; onLoaded runs once they are set up. After a
		/// failed SKU nothing loads: the loading screen's back button leaves.
		/// </summary>
		public void LoadDbix(Action onLoaded)
		{
			if (_skuLoaded)
				_application.LoadDbixScene(onLoaded);
		}

		private void SkuDraftLoaded(SkuDraft skuDraft)
		{
			_application.OnSkuDraftLoaded -= SkuDraftLoaded;
			_skuLoaded = skuDraft != null;
			_onSkuLoaded?.Invoke(_skuLoaded);
		}

		private static GameObject RootOf(GameObject go)
		{
			Transform root = go.transform;
			while (root.parent != null)
			{
				root = root.parent;
			}
			return root.gameObject;
		}

		#region IMainDBIX

		void IMainCommon.SendRESTRequest(string guid, string url, string requestType, string postData)
		{
			SendRESTRequestEvent?.Invoke(guid, url, requestType, postData);
		}

		string IMainDBIX.GetDBIXConfigurationXml()
		{
			return GetDBIXConfigurationXmlEvent?.Invoke();
		}

		string IMainDBIX.GetBundleManifestXml()
		{
			return GetBundleManifestXmlEvent?.Invoke();
		}

		string IMainDBIX.GetDBIXSKUExceptionXml()
		{
			return GetDBIXSKUExceptionXmlEvent?.Invoke();
		}

		void IMainDBIX.OnStateTracked(string state)
		{
			OnStateTrackedEvent?.Invoke(state);
		}

		void IMainDBIX.OnCustomTracked(string state, string[] keys, string[] values)
		{
			OnCustomTrackedEvent?.Invoke(state, keys, values);
		}

		/// <summary>
		/// A SKU load that never reported (cancelled) is dropped, so it cannot answer a later one.
		/// </summary>
		void IMainDBIX.OnDBIXExit()
		{
			_application.OnSkuDraftLoaded -= SkuDraftLoaded;
			_onSkuLoaded = null;
			OnDBIXExitEvent?.Invoke();
		}

		#endregion
	}
}
