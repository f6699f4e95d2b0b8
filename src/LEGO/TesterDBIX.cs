/*
 * Debug launcher for DBIX building instructions. It builds a DBIXManager from the serialized
 * settings, optionally waits for the integration hub, and wires the manager's events to the
 * Tester's delegates. It then draws an IMGUI panel for picking the backend, auth token, franchise
 * and SKU. A custom SKU is first checked with a product-number lookup, and instructions load only
 * if that lookup completes. The component stays disabled, which hides the GUI, from Start until
 * configuration arrives, and again while a SKU loads, until DBIX exits.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using UnityEngine.SceneManagement;

using LEGO.Base;
using LEGO.Base.Assets;
using LEGO.DBIX;

namespace LEGO
{
    public class TesterDBIX : Tester
    {
        public static string AuthToken { get; private set; }

        private LEGO.DBIX.DBIXManager _DbixManager;

        public GameObject DebugUiPrefab;
        public LEGO.DBIX.DbixApplication DbixApplication;
        public DBIXAppSettings DbixAppConfig;

        public List<SkuListing> skuList;
        private Vector2 _scrollPos;
        /// <summary>
        /// Text typed into the custom SKU field; the launch button needs it to be non-empty.
        /// </summary>
        private string _customSKUID = string.Empty;
        /// <summary>
        /// Holds the map value of the last franchise pressed, not the enum name; it starts at the
        /// Default entry's value.
        /// </summary>
        private string _activeFranchise = "default";
        /// <summary>
        /// Shown under the buttons and cleared by ClearError two seconds after it becomes
        /// non-empty.
        /// </summary>
        private string _errorMessage = "";
        /// <summary>
        /// Set while a ClearError coroutine is waiting, so that Update does not start another one
        /// on each frame.
        /// </summary>
        private bool _clearingError = false;

        /// <summary>
        /// Holds one entry for each of the ten Franchise members, so a lookup by any enum value,
        /// including the random pick, finds a value.
        /// </summary>
        private readonly Dictionary<SkuListing.Franchise, string> _franchiseMap = new Dictionary<SkuListing.Franchise, string>
        {
            { SkuListing.Franchise.Default, "default" },
            { SkuListing.Franchise.City, "9cb200d1-10e5-4257-89a9-28acb855e7b1" },
            { SkuListing.Franchise.Creator, "fc09d1d6-e733-40cb-9964-19f6be29e37d" },
            { SkuListing.Franchise.Friends, "97233495-c959-4835-baec-6af8610cbbd1" },
            { SkuListing.Franchise.Ninjago, "415888a4-9662-4adc-b0cb-be8e0b367c5d" },
            { SkuListing.Franchise.StarWars, "ae537d16-848c-47d1-9c28-5a57aea1d87b" },
            { SkuListing.Franchise.Technic, "ca67f2b9-ce74-45bd-a96c-ad11da536115" },
            { SkuListing.Franchise.ToyStory, "ToyStory" },
            { SkuListing.Franchise.LEGOMovie2, "ff3516d5-b885-4eff-af77-45833bce6223" },
            { SkuListing.Franchise.Non_Existing_Franchise, "gggggggggggggggggggggggggggggg" }
        };

        /// <summary>
        /// Serializable so that skuList can be edited in the Inspector; each listing becomes a
        /// button at the bottom of the panel.
        /// </summary>
        [Serializable]
        public struct SkuListing
        {
            public enum Franchise { Default, Creator, City, Friends, Ninjago, StarWars, Technic, LEGOMovie2, ToyStory, Non_Existing_Franchise };

            public string name;
            public string id;
            public Franchise franchise;
        }

        protected override void Awake()
        {
            base.Awake();

            if (Application.platform != RuntimePlatform.IPhonePlayer)
            {
                SetAllOrientations(false);
                Screen.orientation = Screen.orientation;
            }

            // Cloning is needed because the current culture object may be read-only. Setting "."
            // as the decimal separator makes number formatting and parsing on this thread use a
            // dot whatever the device locale is.
            Application.backgroundLoadingPriority = ThreadPriority.Low;
            var culture = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.CurrentCulture.Clone();
            culture.NumberFormat.NumberDecimalSeparator = ".";
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }

        /// <summary>
        /// Allows rotation only between the two landscape sides. A portrait device is first forced
        /// to LandscapeLeft and then handed back to AutoRotation, which is now limited to
        /// landscape.
        /// </summary>
        private void SetupOrientation()
        {
            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;
            Screen.autorotateToLandscapeRight = true;
            Screen.autorotateToLandscapeLeft = true;

            if (Screen.orientation != ScreenOrientation.LandscapeLeft && Screen.orientation != ScreenOrientation.LandscapeRight)
            {
                Screen.orientation = ScreenOrientation.LandscapeLeft;
                Screen.orientation = ScreenOrientation.AutoRotation;
            }
        }

        private void Start()
        {
            LEGOApplication.StandaloneMode = true;
            // Disabling the component stops Update and OnGUI, so the panel stays hidden until
            // ConfigurationReceived enables it.
            enabled = false;

            SetupOrientation();
            // Only the first Start builds and sets up the manager.
            if (_DbixManager == null)
            {
                _DbixManager = new DBIXManager(DbixAppConfig);

                if (UseIntegrationHub)
                {
                    // With the hub, SetupDBIX runs later as the callback; the return stops it from
                    // also running right away.
                    SetupIntegrationHub(SetupDBIX);
                    return;
                }

                SetupDBIX();
            }
        }

        private void SetupDBIX()
        {
            _DbixManager.Init(loadingScreenGo);
            if (UseIntegrationHub)
            {
                // Enabling is left to the Rig callback in hub mode; without the hub, the panel is
                // enabled at once.
                Rig?.Invoke(ConfigurationReceived);
            }
            else
            {
                ConfigurationReceived();
            }

            InitDbixEvents();
            LEGOApplication.OverrideMemSize = OverrideMemorySize;
            // A non-positive TargetFramerate leaves Unity's frame rate setting as it is.
            if (TargetFramerate > 0) { Application.targetFrameRate = TargetFramerate; }
            LEGOLogger.SetLogLevel(LogTarget.ToString());
        }

        private void ConfigurationReceived()
        {
            enabled = true;
        }

        /// <summary>
        /// Subscribes the manager's events to this tester; it is called once from SetupDBIX, after
        /// _DbixManager has been created in Start.
        /// </summary>
        private void InitDbixEvents()
        {
            if (_DbixManager != null)
            {
                _DbixManager.SendRESTRequestEvent += SendRESTRequest;
                _DbixManager.GetDBIXConfigurationXmlEvent += GetDBIXConfigurationXml;
                _DbixManager.GetBundleManifestXmlEvent += GetBundleManifestXml;
                _DbixManager.GetDBIXSKUExceptionXmlEvent += GetDBIXSKUExceptionXml;
                _DbixManager.OnStateTrackedEvent += TrackState;
                _DbixManager.OnCustomTrackedEvent += TrackCustom;
                _DbixManager.OnDBIXExitEvent += OnDBIXExit;
            }
            else
            {
                Debug.LogError("DBIX Manager not initialized");
            }
        }

        /// <summary>
        /// Hides the panel while the SKU loads; OnDBIXExit shows it again. The environment, locale
        /// and sound flag are taken from the Tester's current state at the time of the call.
        /// </summary>
        public void InitDBIXArgs(string sku, string franchise)
        {
            enabled = false;

            DBIXManager.DBIXArgs args = new DBIXManager.DBIXArgs
            {
                Environment = Environment,
                Locale = ChosenLocale,
                SkuId = sku,
                Franchise = franchise,
                SoundEnabled = IsSoundEnabled,
            };

            _DbixManager.LoadSku(args, DbixInitializationDone);
        }

        /// <summary>
        /// Called by LoadSku when it finishes, and then starts DBIX through LoadDbix.
        /// </summary>
        private void DbixInitializationDone(bool success)
        {
            _DbixManager.LoadDbix(null);
        }

        #region DBIX Callback implementations

        /// <summary>
        /// Forwards the manager's request to the Tester's PerformRequest delegate, if one is set.
        /// </summary>
        public void SendRESTRequest(string guid, string url, string requestType, string postData)
        {
            PerformRequest?.Invoke(guid, url, requestType, postData);
        }

        /// <summary>
        /// These three XML providers return empty strings to the manager.
        /// </summary>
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

        /// <summary>
        /// State events carry no extra data, so an empty dictionary is sent.
        /// </summary>
        public void TrackState(string statename)
        {
            TrackNavigationEvent?.Invoke(statename, new Dictionary<string, string>());
        }

        /// <summary>
        /// Keys and values are paired through Utils.PackToDictionary before being sent as an action
        /// event.
        /// </summary>
        public void TrackCustom(string statename, string[] keys, string[] values)
        {
            TrackActionEvent?.Invoke(statename, Utils.PackToDictionary(keys, values));
        }

        /// <summary>
        /// Undoes the loading state: it hides the loading screen, removes ABBridge if present and
        /// enables the panel again.
        /// </summary>
        public void OnDBIXExit()
        {
            loadingScreenGo.SetActive(false);

            if (ABBridge != null)
            {
                Destroy(ABBridge);
            }

            enabled = true;
        }

        #endregion

        /// <summary>
        /// Font size scales with the shorter screen side against a 1080-pixel reference. For
        /// example, with FontSize 30, a 1920×1080 landscape screen gives 1080/1080×30 = 30, and
        /// 2560×1440 gives 40. The first area starts at y=100 and is Screen.height/8 tall, so the
        /// second area starts just below it. For a 1080-pixel height it covers 100 to 235, and the
        /// second starts at 235.
        /// </summary>
        private void OnGUI()
        {
            int fontSz = 20;
            if (Screen.width > Screen.height)
            {  // landscape
                fontSz = (int)((Screen.height / 1080.0f) * FontSize);
            }
            else
            {
                fontSz = (int)((Screen.width / 1080.0f) * FontSize);
            }

            GUI.skin.button.fontSize = fontSz;
            GUI.skin.label.fontSize = fontSz;
            GUI.skin.textField.fontSize = fontSz;
            GUI.skin.label.alignment = TextAnchor.MiddleRight;

            GUILayout.BeginArea(new Rect(25, 100, Screen.width - 50, (Screen.height) / 8));
            GUILayout.Label("Environment -> " + Environment.ToString());
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("LIVE", GUILayout.ExpandHeight(true)))
            {
                Environment = BackendEnv.LIVE;
            }
            if (GUILayout.Button("DEV", GUILayout.ExpandHeight(true)))
            {
                Environment = BackendEnv.DEV;
            }
            if (GUILayout.Button("WEBQA", GUILayout.ExpandHeight(true)))
            {
                Environment = BackendEnv.QA;
            }
            // The OFFLINE choice is offered only on non-mobile platforms.
            if (!Application.isMobilePlatform && GUILayout.Button("OFFLINE", GUILayout.ExpandHeight(true)))
            {
                Environment = BackendEnv.OFFLINE;
            }
            GUILayout.EndHorizontal();
            GUILayout.EndArea();

            GUILayout.BeginArea(new Rect(Screen.width / 20, ((Screen.height) / 8) + 100, Screen.width - (Screen.width / 10), Screen.height - (Screen.height / 10)));
            GUILayout.BeginHorizontal();
            // Leaves the tester: it removes ABBridge, restores all orientations, destroys this
            // object and loads the EntryPoint_Standalone scene.
            if (GUILayout.Button("<-"))
            {
                if (ABBridge != null)
                {
                    Destroy(ABBridge);
                }
                SetAllOrientations(true);
                Destroy(gameObject);
                SceneManager.LoadScene("EntryPoint_Standalone");
            }

            GUILayout.Space(Screen.width / 20);

            GUILayout.Label("Authentication Token");
            // Edits the token that AssetProvider.GetAuthHeader reads, so it becomes the x-api-key
            // header of the SKU lookup below.
            LEGOApplication.AuthToken = GUILayout.TextField(LEGOApplication.AuthToken, GUILayout.ExpandHeight(true), GUILayout.ExpandWidth(true), GUILayout.MinWidth(400));
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button(AssetProvider.UseBrickRevisions ? $"Revisions Enabled" : $"Revisions Disabled"))
            {
                // Flips the static flag shared by every AssetProvider.
                AssetProvider.UseBrickRevisions = !AssetProvider.UseBrickRevisions;
            }
            GUILayout.Label("Custom SKU Nr.");
            _customSKUID = GUILayout.TextField(_customSKUID, GUILayout.ExpandHeight(true), GUILayout.ExpandWidth(true), GUILayout.MinWidth(200));
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button(DbixApplication.InterruptProgressOnFail ? "Interrupt on fail" : "Disable interrupt on fail"))
            {
                DbixApplication.InterruptProgressOnFail = !DbixApplication.InterruptProgressOnFail;
            }

            if (GUILayout.Button("Clear any saved user data"))
            {
                // Deletes every PlayerPrefs key for the app, not only the keys this tester writes.
                PlayerPrefs.DeleteAll();
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            int i = 0;
            foreach (var franchise in _franchiseMap)
            {
                // On the first pass this closes the row opened just above, which is still empty,
                // and opens a new one. After that a new row starts every four buttons, so ten
                // franchises give rows of 4, 4 and 2.
                if (i % 4 == 0)
                {
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                }

                if (GUILayout.Button(franchise.Key.ToString()))
                {
                    _activeFranchise = franchise.Value;
                }
                i++;
            }

            // Added to the last franchise row. Any enum value it picks has a map entry.
            if (GUILayout.Button("Random"))
            {
                var franchises = new List<SkuListing.Franchise>((SkuListing.Franchise[]) Enum.GetValues(typeof(SkuListing.Franchise)));
                _activeFranchise = _franchiseMap[franchises.RandomFromList()];
            }
            GUILayout.EndHorizontal();

            // The button is evaluated first, so it is always drawn; the field checks apply only
            // when it is clicked.
            if (GUILayout.Button("Start with custom SKU") && !string.IsNullOrEmpty(_customSKUID) && !string.IsNullOrEmpty(_activeFranchise))
            { // can only really check if the sku even exists without starting the app
                // Stops downloads already running before the lookup is queued.
                RequestOperator.Instance.StopDownloads();

                var url = "";
                switch (Environment)
                {
                    case LEGO.Base.BackendEnv.DEV: { url = "https://dbix.dev.services.example/api/v1/buildinginstructions"; } break;
                    case LEGO.Base.BackendEnv.QA: { url = "https://dbix.webqa.services.example/api/v1/buildinginstructions"; } break;
                    case LEGO.Base.BackendEnv.LIVE: { url = "https://dbix.services.example/api/v1/buildinginstructions"; } break;
                    // OFFLINE leaves the URL empty.
                    case LEGO.Base.BackendEnv.OFFLINE: { } break;
                }

				var skuAsset = new XmlAsset(new AssetArgs()
				{
					baseUrl = url,
					queries = new Dictionary<string, string> { { "ProductNumber", _customSKUID } },
					preferredResponseType = ResponseRequestType.XML,
					customHeaders = AssetProvider.GetAuthHeader()
				}, null);
                // Queues only a lookup of the product number; instructions start only after it
                // completes, with the SKU and franchise that were checked.
                string checkedSKUID = _customSKUID, checkedFranchise = _activeFranchise;
                // Queued with priority 1. On Complete the panel is hidden and the checked SKU is
                // launched.
                RequestOperator.Instance.ScheduleSingle(skuAsset, (status, caller) =>
                {
                    if (status == EntityStatus.Complete)
                    {
                        SetActive(false);
                        InitDBIXArgs(checkedSKUID, checkedFranchise);
                        _errorMessage = "";
                    }
                    else if (caller.IsFailed())
                    {
                        if (LEGOApplication.HasInternetConnection())
                        {
                            _errorMessage = "Something weird happened.";
                        }
                        else
                        {

                            _errorMessage = "The internet just vanished… can you check?";
                        }
                    }
                    // Any outcome other than Complete unloads the lookup asset and clears
                    // AssetCache, so a retry fetches it again.
                    if (status != EntityStatus.Complete)
                    {
                        skuAsset.UnloadResources();
                        AssetCache.ClearCache();
                    }
                }, 1);
            }

            GUILayout.Space(Screen.height / 40);

            if (GUILayout.Button("Clear Cache"))
            {
                // Clears Unity's downloaded AssetBundle cache, which is separate from the
                // AssetCache cleared after a failed lookup.
                Caching.ClearCache();
            }

            GUILayout.Label(_errorMessage);

            _scrollPos = GUILayout.BeginScrollView(_scrollPos, GUILayout.ExpandHeight(true), GUILayout.ExpandWidth(true));

            GUILayout.BeginVertical();
            foreach (var sku in skuList)
            {
                if (GUILayout.Button(sku.name, GUILayout.ExpandHeight(true)))
                {
                    // Listings launch straight away with their franchise's map value, without the
                    // product-number lookup used for a custom SKU.
                    InitDBIXArgs(sku.id, _franchiseMap[sku.franchise]);
                }
            }

            GUILayout.EndVertical();
            GUILayout.EndScrollView();

            GUILayout.EndArea();
        }

        /// <summary>
        /// Starts the timed clear once a message appears. A message set during the wait is wiped
        /// when the running coroutine ends, which can be before two seconds have passed.
        /// </summary>
        private void Update()
        {
            if (!_errorMessage.Equals("") && !_clearingError)
            {
                StartCoroutine(ClearError());
            }
        }

        private IEnumerator ClearError()
        {
            _clearingError = true;
            yield return new WaitForSeconds(2f);
            _errorMessage = "";
            _clearingError = false;
        }
    }
}
