using Core;
using LEGO.Base;
using LEGO.Core.UI;
using LEGO.DBIX;
using LEGO.DBIX.Model;
using LEGO.DBIX.UI;
using SpaceApp;
using SpaceApp.FancyUIStuff;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scenes
    {
        public const string SplashScene = "Splash";

        /// <summary>The embedding app's scene, under the name that its splash screen loads.</summary>
        public const string SpaceAppScene = "Launcher";

        /// <summary>
        /// The embedding app's settings: the player's scenes load beside the app's, so leaving them
        /// returns to its tabs.
        /// </summary>
        public static DBIXAppSettings SpaceAppSettings => _spaceAppSettings ??= Set(Asset<DBIXAppSettings>("SpaceAppDBIXAppSettings"),
            ("LoadScenesAdditively", true), ("StepPanelUIPrefab", StepPanelUIPrefab));
        private static DBIXAppSettings _spaceAppSettings;

        /// <summary>
        /// The embedding app's start: its splash image, which fades in, and its text; after five
        /// seconds the splash screen opens the launcher.
        /// </summary>
        static void Splash()
        {
            GameObject canvas = ScreenCanvas("SplashCanvas");
            Image image = Obj("SplashImage", canvas.transform, typeof(Image)).GetComponent<Image>();
            Add<SplashScreen>(canvas, ("splashImage", image), ("textToLocalise", Label("Text", canvas.transform, "Loading")));
        }

        /// <summary>
        /// The embedding app's scene: the platform's root, the app's sounds, the communicator that
        /// starts the player (with the player's application, loading screen and popups), and the
        /// tabs: missions, the LEGOChannel tab with the sample SKU, and the settings screen.
        /// </summary>
        static void SpaceAppMain()
        {
            // A phone app: it runs as the Android player and opens its SKU from its streaming assets.
            Application.platform = RuntimePlatform.Android;
            PlatformRoot();
            Obj("AudioManager", null, typeof(AudioManager));

            GameObject loadingScreen = LoadingScreen();
            DBIXPopupGUI popupGUI = PopupGUI();
            GameObject app = Obj("DbixApplication", null, typeof(MaterialFactory));
            var audio = Add<DBIXAudioManager>(Obj("AudioManager", app.transform), ("_dbixAudioData", AudioData));
            Add<DbixApplication>(app,
                ("loadingScreen", Get<LoadingScreen>(loadingScreen)), ("loadingScreenLink", LoadingScreenLink),
                ("popupGUI", popupGUI), ("stepCameraSO", StepCameraSO), ("AudioManager", audio));
            var communicator = Add<DBiXCommunicator>(Obj("DBiXCommunicator", null),
                ("loadingScreenGo", loadingScreen), ("Environment", BackendEnv.OFFLINE_STREAMING), ("ChosenLocale", "en-us"),
                ("DbixAppConfig", SpaceAppSettings), ("dbixPopup", popupGUI));

            GameObject canvas = Obj("Canvas", null, typeof(Canvas));
            Obj("EventSystem", null, typeof(EventSystem));
            GameObject missions = MissionsScreen(canvas.transform);
            GameObject channel = Obj("LEGOChannelTab", canvas.transform);
            GameObject skus = Obj("SkuButtons", channel.transform);
            Add<HorizontalCarousel>(channel, ("panel", (RectTransform)skus.transform), ("btnDistance", 300));
            Button start = TextButton("Sku10001", skus.transform, "10001 House and Car");
            start.onClick.AddListener(() => communicator.StartDBiX("10001"));
            GameObject settings = SettingsScreen(canvas.transform);

            GameObject networkError = Obj("NetworkError", canvas.transform);
            Label("Text", networkError.transform, "No internet connection");
            TextButton("CloseNetworkError", networkError.transform, "OK").onClick.AddListener(() => networkError.SetActive(false));
            networkError.SetActive(false);

            var switcher = Add<TabSwitcher>(Obj("TabSwitcher", canvas.transform),
                ("currentTab", TabType.Missions), ("tabPanels", new[] { missions, channel, settings }), ("networkError", networkError));
            GameObject bar = Obj("TabBar", canvas.transform);
            TextButton("MissionsTabButton", bar.transform, "Missions").onClick.AddListener(() => switcher.SwitchToTab(TabType.Missions));
            TextButton("LEGOChannelTabButton", bar.transform, "LEGO Channel").onClick.AddListener(() => switcher.SwitchToTab(TabType.LEGOChannel));
            TextButton("SettingsTabButton", bar.transform, "Settings").onClick.AddListener(() => switcher.SwitchToTab(TabType.Settings));
        }

        /// <summary>
        /// The hosting platform's root with its parental gate (one button per answer), its UI manager
        /// and the settings window with its settings and policy panels, hidden until opened.
        /// </summary>
        static void PlatformRoot()
        {
            GameObject root = Obj("LegoRoot", null, typeof(UIManager));
            GameObject gate = Obj("ParentalGate", root.transform);
            Label("Text", gate.transform, "Grown-ups only: are you a parent?");
            Button parent = TextButton("AnswerAsParent", gate.transform, "I am a parent");
            Button child = TextButton("AnswerAsChild", gate.transform, "I am a child");
            GameObject window = Obj("SettingsWindow", root.transform, typeof(SafeAreaElement));
            var settings = Obj("SettingsPanel", window.transform, typeof(SettingsPanel)).GetComponent<SettingsPanel>();
            var policy = Obj("PolicyPanel", window.transform, typeof(PolicyPanel)).GetComponent<PolicyPanel>();
            Label("Text", policy.transform, "Privacy policy and terms of use");
            TextButton("ClosePolicy", policy.transform, "Close").onClick.AddListener(policy.Close);
            settings.gameObject.SetActive(false);
            policy.gameObject.SetActive(false);
            Add<SettingsWindow>(window, ("safeAreaElements", new[] { Get<SafeAreaElement>(window) }), ("_settingsPanel", settings), ("_policyPanel", policy));
            Add<LegoRoot>(root, ("parentalGate", gate), ("parentAnswerButton", parent), ("childAnswerButton", child),
                ("settingsWindow", Get<SettingsWindow>(window)), ("uiManager", Get<UIManager>(root)),
                ("uiConfiguration", ScriptableObject.CreateInstance<UiConfiguration>()));
        }

        /// <summary>
        /// The missions tab: the missions (a card for each one ready, its title typed out in a
        /// scroll view), the countdown carousel (four timer cards a hundred apart, the second
        /// lowest in view) with its Next button, the stop button shown while a timer counts down, and
        /// the indicator that pulses meanwhile.
        /// </summary>
        static GameObject MissionsScreen(Transform parent)
        {
            GameObject screen = Obj("MissionsTab", parent);
            GameObject countdown = Obj("Countdown", screen.transform, typeof(RectMask2D));
            Get<RectMask2D>(countdown).enabled = false;
            GameObject cards = Obj("Cards", countdown.transform);
            for (int i = 0; i < 4; i++)
            {
                GameObject card = Obj("Timer" + i, cards.transform);
                ((RectTransform)card.transform).anchoredPosition = new Vector2(0f, -150f + 100f * i);
                Add<CountdownTimer>(card, ("timeText", Label("Time", card.transform, "")));
            }
            var carousel = Add<VerticalCarousel>(countdown, ("panel", (RectTransform)cards.transform));
            TextButton("NextTimer", screen.transform, "Next").onClick.AddListener(carousel.GoToNextTimer);
            Button stop = TextButton("StopTimer", screen.transform, "Stop");
            stop.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
            stop.enabled = false;
            stop.gameObject.AddComponent<StopButtonVisibilityListener>();
            Obj("Indicator", screen.transform, typeof(CanvasGroup), typeof(PulsatingIndicator));
            GameObject ready = EngineHost.Prefab("Mission", false);
            ready.AddComponent<ScrollRect>();
            Obj("Title", ready.transform, typeof(Text), typeof(TypewriterBehaviour));
            Add<MissionsTab>(screen, ("readyMissionPrefab", ready));
            return screen;
        }

        /// <summary>
        /// The settings tab: the main panel (Adults, legal texts), the adult panel with the reset
        /// button, and the panel that confirms deleting the progress.
        /// </summary>
        static GameObject SettingsScreen(Transform parent)
        {
            GameObject screen = Obj("SettingsTab", parent);
            GameObject main = Obj("MainSettings", screen.transform);
            GameObject adult = Obj("AdultSettings", screen.transform);
            GameObject confirm = Obj("ConfirmDelete", screen.transform);
            Label("Text", confirm.transform, "Delete all progress?");
            GameObject reset = TextButton("DeleteProgress", adult.transform, "Delete progress").gameObject;
            var manager = Add<SettingsManager>(screen,
                ("mainSettingsPanel", main), ("adultPanel", adult), ("confirmPanel", confirm), ("resetProgressButton", reset));

            TextButton("Adults", main.transform, "Adults").onClick.AddListener(manager.OnAdultsPressed);
            TextButton("LegalTexts", main.transform, "Legal texts").onClick.AddListener(manager.OpenLegalTexts);
            reset.GetComponent<Button>().onClick.AddListener(manager.OnDeleteMissionsRequest);
            TextButton("ConfirmDeleteYes", confirm.transform, "Delete").onClick.AddListener(manager.ConfirmDelete);
            TextButton("ConfirmDeleteNo", confirm.transform, "Cancel").onClick.AddListener(manager.CloseConfirm);
            return screen;
        }

        static Text Label(string name, Transform parent, string text)
        {
            Text label = Obj(name, parent, typeof(Text)).GetComponent<Text>();
            label.text = text;
            return label;
        }

        static Button TextButton(string name, Transform parent, string text)
        {
            GameObject button = Obj(name, parent, typeof(Image), typeof(Button));
            Label("Text", button.transform, text);
            return button.GetComponent<Button>();
        }
    }
}
