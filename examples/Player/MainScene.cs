using System.Collections.Generic;
using LEGO;
using LEGO.DBIX;
using LEGO.DBIX.Model;
using LEGO.DBIX.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>
        /// The tester's entry scene: the tester screen with its preset SKUs, and the player's
        /// application with its loading screen, popups and sounds.
        /// </summary>
        static void MainScene() => TesterScene(false);

        /// <summary>
        /// The same scene started by the integration hub, the hosting platform, which hands the
        /// tester its configuration.
        /// </summary>
        static void IntegrationHub() => TesterScene(true);

        /// <summary>
        /// Stand-in for the hosting platform's entry scene, which the tester's "<-" goes to: it holds
        /// only its name.
        /// </summary>
        static void EntryPointStandalone() => Obj("EntryPoint_Standalone", null);

        static void TesterScene(bool useIntegrationHub)
        {
            GameObject loadingScreen = LoadingScreen();
            DBIXPopupGUI popupGUI = PopupGUI();

            GameObject app = Obj("DbixApplication", null, typeof(MaterialFactory));
            var audio = Add<DBIXAudioManager>(Obj("AudioManager", app.transform), ("_dbixAudioData", AudioData));
            var application = Add<DbixApplication>(app,
                ("loadingScreen", Get<LoadingScreen>(loadingScreen)), ("loadingScreenLink", LoadingScreenLink), ("debugUiPrefab", DebugUIPrefab),
                ("popupGUI", popupGUI), ("stepCameraSO", StepCameraSO), ("AudioManager", audio));

            Add<TesterDBIX>(Obj("TesterDBIX", null),
                ("DbixApplication", application), ("DbixAppConfig", TesterSettings), ("DebugUiPrefab", DebugUIPrefab), ("loadingScreenGo", loadingScreen),
                ("UseIntegrationHub", useIntegrationHub),
                ("skuList", new List<TesterDBIX.SkuListing>
                {
                    new TesterDBIX.SkuListing { name = "10001 House and Car", id = "10001", franchise = TesterDBIX.SkuListing.Franchise.City },
                    new TesterDBIX.SkuListing { name = "10002 Car", id = "10002", franchise = TesterDBIX.SkuListing.Franchise.Creator },
                    new TesterDBIX.SkuListing { name = "10003 Car for a newer app", id = "10003", franchise = TesterDBIX.SkuListing.Franchise.Creator },
                }));
        }

        /// <summary>
        /// The debug overlay that the tester and the application may add; nothing adds it here.
        /// </summary>
        static GameObject DebugUIPrefab => _debugUIPrefab ??= EngineHost.Prefab("DebugUI");
        private static GameObject _debugUIPrefab;

        /// <summary>
        /// The loading screen canvas.
        /// </summary>
        static GameObject LoadingScreen()
        {
            GameObject screen = ScreenCanvas("LoadingScreen");
            // The product image that the chooser's tiles kick off the screen as they come in.
            GameObject collider = Obj("CypCollider", screen.transform, typeof(Image), typeof(BoxCollider2D), typeof(DBIXImageController));
            ((RectTransform)collider.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            GameObject animation = Obj("LoadingAnimation", screen.transform, typeof(Animator));
            Add<LoadingScreen>(screen,
                ("cypCollider", Get<DBIXImageController>(collider)), ("loadingAnimators", new[] { Get<Animator>(animation) }));
            return screen;
        }

        /// <summary>
        /// The popups canvas: one panel per popup the code opens, each with its localized body
        /// text and an OK button that runs the popup's first action.
        /// </summary>
        static DBIXPopupGUI PopupGUI()
        {
            GameObject root = ScreenCanvas("PopupGUI");
            GameObject popups = Obj("Popups", root.transform, typeof(CanvasGroup));
            Get<CanvasGroup>(popups).blocksRaycasts = false;
            Obj("ScreenDim", popups.transform, typeof(RawImage));

            string[] names = { Constants.INTERNET_LOST_POPUP_NAME, Constants.LXFML_DATA_DAMAGED, Constants.UPGRADE_LEGO_LIFE };
            var panels = new GameObject[names.Length];
            var okButtons = new Button[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                // Waits below the screen; shown, it rises by the height of its top bounds.
                panels[i] = Obj(names[i], popups.transform);
                panels[i].transform.localPosition = new Vector3(0f, -Screen.height, 0f);
                Obj("PanelTopBounds", panels[i].transform).transform.localPosition = new Vector3(0f, Screen.height / 2f, 0f);
                Obj("TextBody", panels[i].transform, typeof(TextMeshProUGUI));
                GameObject ok = Obj("OkButton", panels[i].transform, typeof(Image), typeof(Button));
                Obj("Text", ok.transform, typeof(TextMeshProUGUI));
                okButtons[i] = Get<Button>(ok);
            }

            var popupGUI = Add<DBIXPopupGUI>(root,
                ("popupGUILink", PopupGUILink), ("AllPopupPanels", panels), ("PopupsCanvasGroup", Get<CanvasGroup>(popups)),
                ("PanelTweenDuration", 0.3f), ("TargetDimAlpha", 0.6f), ("DimDuration", 0.3f), ("PopupSleepTime", 1f));
            foreach (Button ok in okButtons)
                ok.onClick.AddListener(() => popupGUI.FirstActionHandler(true));
            return popupGUI;
        }
    }
}
