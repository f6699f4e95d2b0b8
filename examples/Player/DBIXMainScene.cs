using System.Collections.Generic;
using LEGO.DBIX;
using LEGO.DBIX.UI;
using LEGO.DBIX.UI.EOP;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>
        /// The player's main scene: input, the step camera, the parts list (EOP), onboarding, the
        /// bag and the UI root that the step panel is put under.
        /// </summary>
        static void DBIXMain()
        {
            // Input first: the cameras register their zones with it when they wake.
            var input = Add<InputManager>(Obj("InputManager", null));

            GameObject ui = ScreenCanvas("DbixUI", typeof(CanvasGroup), typeof(BackButtonHandler));
            MainCanvasGroup.canvasGroup = Get<CanvasGroup>(ui);

            // The parts list: an orthographic camera drawing into a corner of the screen over the step
            // camera, and whose parts take touches; its canvas with the button of the small panel and
            // the controls of the full-screen list, which take input only while it is full screen.
            GameObject eop = Obj("Eop", null, typeof(Camera), typeof(PhysicsRaycaster), typeof(EopCreator), typeof(EopCamera));
            Get<Camera>(eop).orthographic = true;
            Get<Camera>(eop).depth = 1f;
            Get<Camera>(eop).rect = new Rect(0f, 0f, 0.25f, 0.3f);
            GameObject eopCanvas = Obj("EopCanvas", eop.transform, typeof(Canvas), typeof(CanvasGroup));
            EopCanvasGroup.canvasGroup = Get<CanvasGroup>(eopCanvas);
            GameObject eopButton = Obj("EopButton", eopCanvas.transform, typeof(Image), typeof(Button));
            GameObject fullscreenPanel = Obj("FullscreenPanel", eopCanvas.transform, typeof(CanvasGroup));
            GameObject next = Obj("NextButton", fullscreenPanel.transform, typeof(Image), typeof(Animator), typeof(PressButton));
            Add<GameObjectLinkSetter>(next, ("link", NextButtonLink));
            Add<GameObjectLinkSetter>(Obj("AlwaysOnEOPFlash", eopCanvas.transform, typeof(Animator)), ("link", AlwaysOnEOPAnimatorLink));
            Set(Get<EopCreator>(eop), ("eopCountTextPrefab", Get<TextMeshPro>(EopCountTextPrefab)), ("eopStickerLayerPrefab", Get<EopStickerLayer>(EopStickerLayerPrefab)));
            Set(Get<EopCamera>(eop), ("fullscreenCanvasGroup", EopCanvasGroup), ("fullscreenEOPRect", new Rect(0f, 0f, 1f, 1f)));
            Set(input, ("restrictedAreaCanvas", MainCanvasGroup), ("uiCanvasGroup", new[] { MainCanvasGroup, ChoosePathCanvasGroup }),
                ("eopCanvasGroup", Get<CanvasGroup>(eopCanvas)));

            GameObject stepCamera = Obj("StepCamera", null, typeof(Camera), typeof(StepCamera), typeof(GlowController), typeof(GlowComposite), typeof(CameraBackground));
            Obj("Light", stepCamera.transform, typeof(Light));

            // The link setter goes first: without onboarding the tutorial turns its object off at once.
            GameObject onboardingObject = Obj("Onboarding", ui.transform, typeof(Animator));
            Add<GameObjectLinkSetter>(onboardingObject, ("link", OnboardingLink));
            var onboarding = Add<Onboarding>(onboardingObject, ("stepPanelLink", StepPanelUILink), ("stepCamera", Get<StepCamera>(stepCamera)), ("okButton", OkButtonLink));

            var eopManager = Add<EopManager>(eop,
                ("eopCanvas", Get<Canvas>(eopCanvas)), ("nextButton", Get<PressButton>(next)), ("nextButtonObject", next),
                ("eopButton", Get<Button>(eopButton)), ("canvasGroup", Get<CanvasGroup>(fullscreenPanel)),
                ("onboarding", onboarding));
            Set(onboarding, ("eopManager", eopManager));
            Set(Get<StepCamera>(stepCamera), ("onboarding", onboarding), ("stepCameraSO", StepCameraSO));

            Add<DbixUI>(ui,
                ("loadingScreenLink", LoadingScreenLink), ("backButtonHandler", Get<BackButtonHandler>(ui)),
                ("chooseYourPathLink", ChooseYourPathLink), ("stepPanelUILink", StepPanelUILink), ("eopManager", eopManager),
                ("popupGUILink", PopupGUILink), ("franchiseDataHolder", FranchiseData), ("franchizeColorInformation", new[]
                {
                    Franchise("default", new Color32(255, 207, 0, 255), new Color32(0, 85, 191, 255)),
                    Franchise("city", new Color32(0, 108, 183, 255), new Color32(255, 205, 3, 255)),
                    Franchise("creator", new Color32(228, 33, 29, 255), new Color32(255, 255, 255, 255)),
                }));

            // The bag that opens before its first step, and the camera that prints its number.
            GameObject bag = Obj("Bag", null);
            GameObject bagOpen = Obj("BagOpen", bag.transform);
            GameObject bagModel = Obj("BagModel", bagOpen.transform, typeof(SkinnedMeshRenderer), typeof(Animator));
            // The pieces seen through the bag, coloured in proportion to its bricks.
            for (int i = 1; i <= 3; i++)
                Obj("BagBrick" + i, bagOpen.transform, typeof(MeshRenderer));
            GameObject bagFX = Obj("BagOpenFX", bag.transform);
            Obj("LegoPieces", bagFX.transform, typeof(ParticleSystemRenderer));
            Add<ColorBagContents>(bag, ("openBagData", OpenBagData), ("bagOpenInstance", bagOpen), ("bagOpenFXInstance", bagFX),
                ("bagRenderer", Get<SkinnedMeshRenderer>(bagModel)));
            GameObject bagNumber = Obj("BagNumber", null);
            GameObject snapshot = Obj("SnapshotCamera", bagNumber.transform, typeof(Camera), typeof(SnapshotCamera));
            Add<BagNumberGenerator>(bagNumber, ("bagNumberGeneratorLink", BagNumberGeneratorLink), ("snapshotCamera", Get<SnapshotCamera>(snapshot)));

            // Confetti of a completed path, painted in the franchise colours.
            GameObject confetti = Obj("Confetti", null, typeof(ConfettiPainter));
            Add<GameObjectLinkSetter>(confetti, ("link", ConfettiPainterLink));
            Add<GameObjectLinkSetter>(Obj("PathCompleteConfetti", confetti.transform), ("link", PathCompleteConfettiLink));
        }

        static DbixUI.Franchise Franchise(string name, Color32 primary, Color32 secondary)
        {
            return new DbixUI.Franchise
            {
                franchiseName = name, primaryColor = primary, secondaryColor = secondary,
                EOPBackgroundColor = new Color32(230, 230, 230, 255), backgroundTextureName = "gfx_background_" + name
            };
        }

        /// <summary>
        /// The step panel (buttons, slider, icons, more-menu, info panel, bag opener) that DbixUI
        /// puts under itself when the player starts.
        /// </summary>
        static GameObject StepPanelUIPrefab => _stepPanelUIPrefab ??= MakeStepPanelUIPrefab();
        private static GameObject _stepPanelUIPrefab;

        static GameObject MakeStepPanelUIPrefab()
        {
            GameObject panel = EngineHost.Prefab("StepPanelUI");
            Transform t = panel.transform;

            GameObject icons = Obj("IconsPanel", t, typeof(IconsPanel));
            GameObject pathComplete = Obj("PathCompleteButton", t, typeof(Image), typeof(Button));
            Add<GameObjectLinkSetter>(pathComplete, ("link", OkButtonLink));
            GameObject more = Obj("MoreButton", t, typeof(Image), typeof(Button), typeof(HoldButton));
            GameObject slider = Obj("StepsSlider", t, typeof(Slider), typeof(ClickSlider));
            GameObject moreButtons = Obj("MoreButtons", t, typeof(Animator));
            Add<MoreButtons>(moreButtons, ("moreButtonImage", Obj("MoreButtonImage", moreButtons.transform, typeof(Image))));
            ToggleButton ghost = Toggle("GhostViewButton", moreButtons.transform, false);
            ToggleButton sound = Toggle("SoundButton", moreButtons.transform, true);
            ToggleButton alwaysEop = Toggle("AlwaysShowEOPButton", moreButtons.transform, true);
            GameObject info = Obj("InfoPanel", t);
            info.SetActive(false);
            Add<InformationPanel>(info, ("choosePathBackground", ChoosePathBackgroundLink));
            GameObject openBag = Obj("OpenBag", t);
            Add<OpenBag>(openBag, ("openBagData", OpenBagData));
            // The strip along the bottom of the screen that holds the step buttons and the slider;
            // the camera's gestures are taken above it.
            var bottomPanel = (RectTransform)Obj("bottomPanel", t).transform;
            bottomPanel.sizeDelta = new Vector2(Screen.width, 200f);
            bottomPanel.localPosition = new Vector3(0f, 100f - Screen.height / 2f, 0f);

            Add<StepPanelUI>(panel, ("bottomPanel", bottomPanel),
                ("stepPanelUILink", StepPanelUILink), ("iconsPanel", Get<IconsPanel>(icons)),
                ("pathCompleteButton", Get<Button>(pathComplete)), ("pathCompleteConfetti", PathCompleteConfettiLink),
                ("ghostViewButton", ghost), ("soundButton", sound), ("alwaysShowEOPButton", alwaysEop),
                ("alwaysOnEOPAnimator", AlwaysOnEOPAnimatorLink), ("stepsSlider", Get<Slider>(slider)), ("moreButton", Get<Button>(more)),
                ("openBag", Get<OpenBag>(openBag)), ("moreButtonsGO", new[] { ghost.gameObject, sound.gameObject, alwaysEop.gameObject }),
                ("moreButtonsPanel", Get<MoreButtons>(moreButtons)), ("changeFranchisePrimaryColorImages", new List<Image>()),
                ("nextButton", NextButtonLink), ("changeFranchiseSecondaryColorImages", new List<Image>()),
                ("changeFranchiseSecondaryColorButtons", new List<PressButton>()), ("stepCamera", StepCameraSO), ("infoPanel", info),
                ("shadowObjects", new GameObject[0]), ("confettiPainter", ConfettiPainterLink), ("onboarding", OnboardingLink),
                ("rotateIcon", Get<Image>(Obj("RotateIcon", icons.transform, typeof(Image)))),
                ("shooterIcon", Get<Image>(Obj("ShooterIcon", icons.transform, typeof(Image)))),
                ("stickerIcon", Get<Image>(Obj("StickerIcon", icons.transform, typeof(Image)))));
            return panel;
        }

        static ToggleButton Toggle(string name, Transform parent, bool defaultOn)
        {
            return Add<ToggleButton>(Obj(name, parent, typeof(Image), typeof(Animator)), ("defaultOn", defaultOn));
        }

        /// <summary>
        /// The count label put beside each part of the parts list.
        /// </summary>
        static GameObject EopCountTextPrefab => _eopCountTextPrefab ??= AddTo<TextMeshPro>(EngineHost.Prefab("EopCountText"));
        private static GameObject _eopCountTextPrefab;

        /// <summary>
        /// The number label behind a sticker part in the parts list.
        /// </summary>
        static GameObject EopStickerLayerPrefab => _eopStickerLayerPrefab ??= AddTo<EopStickerLayer>(EngineHost.Prefab("EopStickerLayer"));
        private static GameObject _eopStickerLayerPrefab;

        static GameObject AddTo<T>(GameObject go) where T : Component
        {
            go.AddComponent<T>();
            return go;
        }
    }
}
