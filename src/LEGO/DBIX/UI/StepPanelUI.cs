/*
 * Runs the step-by-step building screen: it wires the step buttons, step slider and toggle buttons
 * to the BiPlayer and EopManager, and reacts to the player's step events. Setup must run first; it
 * stores the managers, subscribes to exit events and runs Init each time the BiPlayer raises
 * OnBiLoaded. Each confirmed step updates the highest reached step and the sticker and shooter
 * icons. It then shows an unopened bag, a fullscreen EOP or an onboarding check, and a coroutine
 * waits for any fullscreen EOP before handling path completion. The OnExitBiPlayer handler removes
 * per-load subscriptions and returns to the path list.
 */
using UnityEngine;
using LEGO.Base;
using LEGO.DBIX.Model;
using System.Collections;
using LEGO.DBILib;
using UnityEngine.Video;
using UnityEngine.UI;
using System.Collections.Generic;
using LEGO.DBIX.UI.EOP;
using System.Linq;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// Asset that lets other objects reach the panel; Awake writes this instance into it.
    /// </summary>
    [CreateAssetMenu(menuName = "Dependency Links/Step PanelUI Link")]
    public class StepPanelUILink : ScriptableObject
    {
        public StepPanelUI stepPanelUI;
    }

    public class StepPanelUI : MonoBehaviour
    {
        [SerializeField] private StepPanelUILink stepPanelUILink;
        [SerializeField] private Button openBagBackButton;
        [SerializeField] private Button prevStepButton;
        [SerializeField] private Button nextStepButton;
        [SerializeField] private Button moreButton;
        [SerializeField] private IconsPanel iconsPanel;
        [SerializeField] private Button pathCompleteButton;
        [SerializeField] private GameObjectLink pathCompleteConfetti;
        [SerializeField] private ToggleButton ghostViewButton;
        [SerializeField] private ToggleButton soundButton;
        /// <summary>
        /// Its on state decides whether PreStep makes the BiPlayer wait for the fullscreen EOP, and
        /// whether ShowFullScreenEOP shows it at all.
        /// </summary>
        [SerializeField] public ToggleButton alwaysShowEOPButton;      
        [SerializeField] private GameObjectLink alwaysOnEOPAnimator;
        [SerializeField] private Slider stepsSlider;
        [SerializeField] private Button exitBiButton;
        [SerializeField] private OpenBag openBag;
        [SerializeField] private GameObject leftBottomPanelImage;
        [SerializeField] private GameObject[] moreButtonsGO;
        [SerializeField] private RectTransform sliderPanel;
        [SerializeField] private MoreButtons moreButtonsPanel;
        /// <summary>
        /// ToggleMoreButtonsPanel flips this image together with the panel, and closing the panel
        /// sets it active.
        /// </summary>
        [SerializeField] private Image moreButtonsHighlightImage;

        [SerializeField] private List<Image> changeFranchisePrimaryColorImages;
        [SerializeField] private GameObjectLink nextButton;
        [SerializeField] private List<Image> changeFranchiseSecondaryColorImages;
        /// <summary>
        /// Awake appends the next button's PressButton here, and SetFranchiseColors passes the
        /// secondary color to each entry for use on their later state transitions.
        /// </summary>
        [SerializeField] private List<PressButton> changeFranchiseSecondaryColorButtons;

        [SerializeField]
        private StepCameraSO stepCamera;

        [SerializeField] private GameObject infoPanel;
        [SerializeField] private CanvasScaler canvasScaler;

        [SerializeField] private GameObject[] shadowObjects;
        [SerializeField] private GameObjectLink confettiPainter;

        private BiPlayer _biPlayer;
        private DbixUI _dbixUI;

        private EopManager _eopManager;

        /// <summary>
        /// Hashed once and fired on alwaysOnEOPAnimator whenever the always-show-EOP toggle
        /// changes.
        /// </summary>
        private int FlashAnimationID = Animator.StringToHash("Flash");

        [SerializeField] private RectTransform bottomPanel;
        public RectTransform BottomPanel
        {
            get { return bottomPanel; }
        }

        [SerializeField] private RectTransform topRightPanel;
        public RectTransform TopRightPanel
        {
            get { return topRightPanel; }
        }

        [SerializeField] private Image rotateIcon;
        public Image RotateIcon
        {
            get { return rotateIcon; }
        }

        [SerializeField] private Image shooterIcon;
        public Image ShooterIcon
        {
            get { return shooterIcon; }
        }

        [SerializeField] private Image stickerIcon;
        public Image StickerIcon
        {
            get { return stickerIcon; }
        }

        [SerializeField] private GameObjectLink onboarding;

        public bool QuickStep { get; set; }

        public EopManager EopManager
        {
            get { return _eopManager; }
        }

        #region Properties
        /// <summary>
        /// Taken from stepsSlider in Init on first use; it supplies the click-on, click-off and
        /// drag events.
        /// </summary>
        private ClickSlider stepsClickSlider;
        /// <summary>
        /// Furthest step confirmed while recordHighestStep was set. Init resets it to -1, so a
        /// first confirmed step 0 gives 0 &gt; -1 and counts as new. ClickOffSlider slides back to
        /// this step.
        /// </summary>
        private int highestStep;
        /// <summary>
        /// Set by Init, NextStep and PrevStep, and cleared by StepConfirmed after use. Slider moves
        /// never set it, so scrubbing cannot raise highestStep.
        /// </summary>
        private bool recordHighestStep;
        private bool showingBag;
        public bool ShowingBag
        {
            get { return showingBag; }
        }
        /// <summary>
        /// True only when the confirmed step is beyond the previous highest; ShowFullScreenEOP
        /// clears it when it shows the EOP.
        /// </summary>
        private bool shouldShowEOPThisStep;
        /// <summary>
        /// True only while a slider press began on the current step. It lets value changes move the
        /// model and makes NextStep and PrevStep ignore clicks.
        /// </summary>
        private bool allowSliderInteraction;
        /// <summary>
        /// Computed in StepConfirmed and reused by ShowButtons when controls reappear.
        /// </summary>
        private bool currentStepHasSticker;
        #endregion

        #region Initialization / Setup
        /// <summary>
        /// Call before the BiPlayer loads anything: Init and the other handlers read the fields set
        /// here. The panel deactivates itself at the end.
        /// </summary>
        public void Setup(EopManager eopManager)
        {
            _eopManager = eopManager;
            _eopManager.EOPSmallEvent += EOPSmallEnd;

            _biPlayer = DbixApplication.Instance.BiPlayer;
            _dbixUI = DbixApplication.Instance.DbixUI;
				
            // Removing before adding leaves one OnExitBiPlayer subscription even if Setup runs
            // again.
            DbixApplication.Instance.OnExitBiPlayer -= OnExitBiPlayer;
            DbixApplication.Instance.OnExitBiPlayer += OnExitBiPlayer;
            // Leaving to the parent app drops the exit handler, so a later BiPlayer exit no longer
            // returns to the path list through this panel.
            DbixApplication.Instance.OnExitToParentApp += () => DbixApplication.Instance.OnExitBiPlayer -= OnExitBiPlayer;
            _biPlayer.OnBiLoaded += Init;

            gameObject.SetActive(false);
        }

        /// <summary>
        /// Adding the next button's Image and PressButton to the franchise lists means
        /// SetFranchiseColors recolors it along with the serialized entries. A hold on the more
        /// button opens the info panel, and the panel's exit event closes it.
        /// </summary>
        void Awake()
        {
            pathCompleteButton.GetComponent<GameObjectLinkSetter>().SetLink();
            stepPanelUILink.stepPanelUI = this;
            infoPanel.GetComponent<InformationPanel>().OnExitEvent += () => { ToggleInfoPanel(false); };
            moreButton.GetComponent<HoldButton>().HoldEvent += () => { ToggleInfoPanel(true); };
            changeFranchisePrimaryColorImages.Add(nextButton.gameObject.GetComponent<Image>());
            changeFranchiseSecondaryColorButtons.Add(nextButton.gameObject.GetComponent<PressButton>());
        }

        /// <summary>
        /// Called through EopManager.EOPSmallEvent; tells the BiPlayer the fullscreen EOP ended,
        /// then rechecks onboarding.
        /// </summary>
        private void EOPSmallEnd()
        {
            _biPlayer.FullScreenEopEnded();
            onboarding.gameObject.GetComponent<Onboarding>().CheckOnboardingCompleted();
        }

        /// <summary>
        /// Runs only without onboarding or while onboarding is inactive. The saved-setting test
        /// reduces to "missing or off". The panel opens once, and saving the setting as on makes
        /// later calls do nothing.
        /// </summary>
        public void CheckShowMoreButtons()
        {
            // Show more buttons on first time if no onboarding
            if(!DbixApplication.Instance.DbixAppConfig.HasOnboarding
                || !onboarding.gameObject.activeInHierarchy)
            {
                var setting = new MoreButtonSetting();
                var savedSetting = PlayerPrefsSerializer.Load<MoreButtonSetting>(setting.featurePath);
                if((savedSetting != null && !savedSetting.IsFeatureOn())
                    || savedSetting == null)
                {
                    ToggleMoreButtonsPanel();
                    setting.SetFeatureOn(true);
                    PlayerPrefsSerializer.Save<MoreButtonSetting>(setting.featurePath, setting);
                }
            }
        }
        #endregion

        #region Unity Functions

        /// <summary>
        /// The hardware back action is registered only while the panel is enabled and removed in
        /// OnDisable. The exit button is shown and the bag back button hidden on each enable.
        /// </summary>
        protected void OnEnable()
        {
            if (DbixApplication.Instance.DbixUI != null)
            {
                DbixApplication.Instance.DbixUI.BackButtonHandler.AddBackButtonAction(BackButtonPressed);
            }
            exitBiButton.gameObject.SetActive(true);
            openBagBackButton.gameObject.SetActive(false);
        }

        protected void OnDisable()
        {
            if (DbixApplication.Instance.DbixUI != null)
            {
                DbixApplication.Instance.DbixUI.BackButtonHandler.RemoveBackButtonAction(BackButtonPressed);
            }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Uses _eopManager, so Setup must have run. PressButtons only store the secondary color;
        /// it appears on their next state transition or when they are disabled.
        /// </summary>
        public void SetFranchiseColors(DbixUI.Franchise franchise)
        {
            stepCamera.stepCamera.GetComponent<CameraBackground>().SetTexture(franchise.backgroundTextureName);
            for(int i = 0; i < changeFranchisePrimaryColorImages.Count; i++)
            {
                changeFranchisePrimaryColorImages[i].color = franchise.primaryColor;
            }
            for(int i = 0; i < changeFranchiseSecondaryColorImages.Count; i++)
            {
                changeFranchiseSecondaryColorImages[i].color = franchise.secondaryColor;
            }
            for(int i = 0; i < changeFranchiseSecondaryColorButtons.Count; i++)
            {
                changeFranchiseSecondaryColorButtons[i].SetColor(franchise.secondaryColor);
            }
            _eopManager.SetFranchiseColor(franchise);
            confettiPainter.gameObject.GetComponent<ConfettiPainter>().SetFranchiseColours(franchise.primaryColor, franchise.secondaryColor);
        }

        /// <summary>
        /// Show also hides or shows the model through the BiPlayer, while ShowUI changes only the
        /// controls and shadow objects.
        /// </summary>
        public void Show(bool show)
        {
            _biPlayer.ToggleVisibility(show);
            ShowUI(show);
        }

        public void ShowUI(bool show)
        {
            ShowButtons(show);
            for (int i = 0; i < shadowObjects.Length; i++)
            {
                shadowObjects[i].SetActive(show);
            }
        }
        #endregion

        #region Private Functions

        /// <summary>
        /// Runs on every OnBiLoaded. Named handlers are removed before being added so repeated
        /// loads keep one listener each. RemoveAllListeners is used where a lambda or a single
        /// action is attached. The slider and bag events use plain +=, and OnExitBiPlayer removes
        /// them.
        /// </summary>
        private void Init()
        {
            InputManager.Instance.SetLockedZones(InputManager.Zone.NONE);
            _eopManager.Initialize(this);

            iconsPanel.Init();

            _biPlayer.OnPreStep -= PreStep;
            _biPlayer.OnStepConfirmed -= StepConfirmed;

            _biPlayer.OnPreStep += PreStep;
            _biPlayer.OnStepConfirmed += StepConfirmed;

            prevStepButton.onClick.RemoveListener(PrevStep);
            prevStepButton.onClick.AddListener(PrevStep);

            nextStepButton.onClick.RemoveListener(NextStep);
            nextStepButton.onClick.AddListener(NextStep);

            exitBiButton.onClick.RemoveAllListeners();
            exitBiButton.onClick.AddListener(BackButtonPressed);

            openBagBackButton.onClick.RemoveAllListeners();
            openBagBackButton.onClick.AddListener(OpenBagBackButtonPressed);

            pathCompleteButton.onClick.RemoveAllListeners();
            pathCompleteButton.onClick.AddListener(PathCompleteButton);
            pathCompleteButton.gameObject.SetActive(false);

            ghostViewButton.onClick.RemoveListener(ToggleGhostMode);
            ghostViewButton.onClick.AddListener(ToggleGhostMode);
            ghostViewButton.SetUserSetting(new GhostSetting());

            soundButton.onClick.RemoveListener(ToggleSound);
            soundButton.onClick.AddListener(ToggleSound);
            soundButton.SetUserSetting(new SoundSetting());

            alwaysShowEOPButton.onClick.RemoveListener(ToggleAlwaysShowEOPMode);
            alwaysShowEOPButton.onClick.AddListener(ToggleAlwaysShowEOPMode);
            alwaysShowEOPButton.SetUserSetting(new EOPSetting());

            moreButton.onClick.RemoveAllListeners();
            // The lambda cannot be removed by reference; RemoveAllListeners above drops the
            // previous one.
            moreButton.onClick.AddListener(() => { ToggleMoreButtonsPanel(); });


            stepsSlider.onValueChanged.RemoveAllListeners();
            if(_biPlayer != null)
            {
                // Slider values are step indices: with 40 total steps the top value is 39.
                stepsSlider.maxValue = _biPlayer.TotalSteps - 1;
            }
            // MoveSlider also ignores a value equal to the target step, so PreStep writing the
            // slider value does not start another slide.
            stepsSlider.onValueChanged.AddListener((value) => { if(allowSliderInteraction) { MoveSlider(value, true); } });

            if(stepsClickSlider == null)
            {
                stepsClickSlider = stepsSlider.GetComponent<ClickSlider>();
            }
            stepsClickSlider.DragEvent += DragSlider;
            stepsClickSlider.ClickOnEvent += ClickOnSlider;
            stepsClickSlider.ClickOffEvent += ClickOffSlider;

            openBag.OpenBagFinishedEvent += OpenBagFinished;

            // Per-load progress state: -1 lets the first confirmed step count as new, and
            // firstCompleted re-arms completion tracking.
            highestStep = -1;
            recordHighestStep = true;
            firstCompleted = true;
            allowSliderInteraction = false;

            _biPlayer.ToggleOutline(true);
            // Applies the saved toggle states to ghosting and audio for the new load.
            _biPlayer.GhostingManager.ToggleGhostMode(ghostViewButton.IsOn());
            DbixApplication.Instance.AudioManager.ToggleAudio(soundButton.IsOn());
        }

        /// <summary>
        /// Ignored while a slider scrub is active. The EOP button stays disabled until
        /// ProcessPathComplete re-enables it after the step is confirmed.
        /// </summary>
        private void NextStep()
        {
            if (!allowSliderInteraction)
            {
                _eopManager.EnableEOPButton(false);
                DbixApplication.Instance.AudioManager.PlayNextOrBackStepSound();
                recordHighestStep = true;
                _biPlayer.NextStep();
                // If the target step has a different Parent than the current step, the EOP is
                // hidden before the move.
                if(_biPlayer.TargetBiStep.Parent != _biPlayer.CurrentBiStep.Parent)
                {
                    _eopManager.SetActive(false);
                }
                ToggleMoreButtonsPanel(false);
            }
        }

        /// <summary>
        /// recordHighestStep is set, but stepping back cannot raise highestStep: with highest 5 and
        /// a move to 4, 4 &gt; 5 is false, so no EOP is flagged.
        /// </summary>
        private void PrevStep()
        {
            if (!allowSliderInteraction)
            {
                _eopManager.EnableEOPButton(false);
                DbixApplication.Instance.AudioManager.PlayNextOrBackStepSound(false);
                recordHighestStep = true;
                _biPlayer.PrevStep();
                ToggleMoreButtonsPanel(false);
            }
        }

        /// <summary>
        /// Taps are ignored while onboarding is configured and active; otherwise it exits like the
        /// back button.
        /// </summary>
        private void PathCompleteButton()
        {
            if(!DbixApplication.Instance.DbixAppConfig.HasOnboarding
                || !onboarding.gameObject.activeInHierarchy)
            {
                BackButtonPressed();
            }
        }

        /// <summary>
        /// Tracking reads the current path and step before ExitBiPlayer is called.
        /// </summary>
        private void BackButtonPressed()
        {
            DbixApplication.Instance.AudioManager.PlayGenericClickSound();
            openBag.ResetCameraSettings();
            Tracking.Instance.TrackCustomExitStep(DbixApplication.Instance.SkuDraft.SkuId, DbixApplication.Instance.Submodel.Name, _biPlayer.CurrentPath, _biPlayer.CurrentStep);
            DbixApplication.Instance.ExitBiPlayer();
        }

        /// <summary>
        /// Leaves from the bag view: clears the bag state and re-enables the EOP before exiting,
        /// without exit tracking.
        /// </summary>
        private void OpenBagBackButtonPressed()
        {
            showingBag = false;
            openBagBackButton.gameObject.SetActive(false);
            _eopManager.SetActive(true);
            openBag.ResetCameraSettings();
            DbixApplication.Instance.ExitBiPlayer();
        }

        /// <summary>
        /// ShowButtons runs before UnloadBI because it reads the current step, model orientation
        /// and completion state. The slider and bag handlers removed here are the ones Init adds on
        /// each load.
        /// </summary>
        private void OnExitBiPlayer()
        {
            ShowButtons(true);
            _biPlayer.UnloadBI();

            stepsClickSlider.ClickOnEvent -= ClickOnSlider;
            stepsClickSlider.ClickOffEvent -= ClickOffSlider;
            stepsClickSlider.DragEvent -= DragSlider;
            openBag.OpenBagFinishedEvent -= OpenBagFinished;
            openBagBackButton.gameObject.SetActive(false);
            openBag.HideBag();
            if(DbixApplication.Instance.DbixAppConfig.HasOnboarding)
            {
                onboarding.gameObject.SetActive(false);
            }
            _dbixUI.ReturnToPaths();
        }

        /// <summary>
        /// The cast truncates, so 7.8 becomes step 7. noConfirm is passed through from the slider
        /// listener, and the first-step outline is refreshed after each slide.
        /// </summary>
        private void MoveSlider(float value, bool noConfirm)
        {
            if ((int)value != _biPlayer.TargetStep)
            {
                pathCompleteButton.gameObject.SetActive(false);
                _biPlayer.SlideToStep((int)value, noConfirm, true);
                CheckHideFirstStep();
                DbixApplication.Instance.AudioManager.PlayNextOrBackStepSound(true, true);
            }
        }

        /// <summary>
        /// A press away from the current step (at step 12 while on step 5) snaps the slider back to
        /// 5 and blocks scrubbing. Only a press on the current step enables it and closes the more
        /// panel.
        /// </summary>
        private void ClickOnSlider()
        {
            if (Mathf.Abs((int)stepsSlider.value - _biPlayer.CurrentStep) > 0) // if trying to drag
            {
                stepsSlider.value = _biPlayer.CurrentStep;
                allowSliderInteraction = false;
            }
            else
            {
                allowSliderInteraction = true;
                ToggleMoreButtonsPanel(false);
            }
        }

        /// <summary>
        /// On release after a scrub the model slides back to highestStep, not to where the finger
        /// stopped: with highest 10 and a release at 4 it returns to 10. The EOP comes back only if
        /// that slide targets the highest step.
        /// </summary>
        private void ClickOffSlider()
        {
            if (allowSliderInteraction) // if trying to drag
            {
                DbixApplication.Instance.AudioManager.PlayGenericClickSound();

                _biPlayer.SlideToStep(highestStep, false, true);
                CheckHideFirstStep();

                Tracking.Instance.TrackCustomSliderWasUsed(DbixApplication.Instance.SkuDraft.SkuId, DbixApplication.Instance.Submodel.Name, _biPlayer.CurrentPath, _biPlayer.CurrentStep);

                if (_biPlayer.TargetStep == highestStep)
                {
                    _eopManager.SetActive(true);
                }
                
                allowSliderInteraction = false;
            }
        }

        /// <summary>
        /// A blocked drag keeps the handle pinned to the current step; an allowed drag hides the
        /// EOP while scrubbing.
        /// </summary>
        private void DragSlider()
        {
            if (!allowSliderInteraction) // if trying to drag
            {
                stepsSlider.value = _biPlayer.CurrentStep;
            }
            else
            {
                _eopManager.SetActive(false);
            }
        }

        /// <summary>
        /// When shown, the rotation, sticker and shooter icons are refreshed from the current step.
        /// The path-complete button and checkmark sound appear on a last step of a path not
        /// completed before. When hidden, all of these are cleared. Either way the more panel is
        /// closed and its buttons follow show.
        /// </summary>
        public void ShowButtons(bool show = true)
        {
            prevStepButton.gameObject.SetActive(show);
            nextStepButton.gameObject.SetActive(show);
            ghostViewButton.gameObject.SetActive(show);
            alwaysShowEOPButton.gameObject.SetActive(show);
            stepsSlider.gameObject.SetActive(show);
            sliderPanel.gameObject.SetActive(show);
            leftBottomPanelImage.gameObject.SetActive(show);
            exitBiButton.gameObject.SetActive(show);

            if (show)
            {
                DbixApplication.Instance.DbixUI.SetRotationIcon(_biPlayer.IsModelUpsideDown);
                _dbixUI.ShowStickerIcon(currentStepHasSticker);
                _dbixUI.ShowShooterIcon(_biPlayer.CurrentBiStep.DontShootInEye);

                if (_biPlayer.IsLastStep && !_biPlayer.WasPathCompletedBefore)
                {
                    pathCompleteButton.gameObject.SetActive(true);
                    DbixApplication.Instance.AudioManager.PlayCheckmarkClick();
                }
            }
            else
            {
                pathCompleteButton.gameObject.SetActive(false);
                DbixApplication.Instance.DbixUI.SetRotationIcon(false);
                _dbixUI.ShowStickerIcon(false);
                _dbixUI.ShowShooterIcon(false);
            }

            ToggleMoreButtonsPanel(false);
            for (int i = 0; i < moreButtonsGO.Length; i++)
            {
                moreButtonsGO[i].gameObject.SetActive(show);
            }
        }

        /// <summary>
        /// true flips both the highlight and the panel; false forces the panel off and the
        /// highlight on.
        /// </summary>
        public void ToggleMoreButtonsPanel(bool toggle = true)
        {
            if(toggle)
            {
                moreButtonsHighlightImage.gameObject.SetActive(!moreButtonsHighlightImage.gameObject.activeInHierarchy);
                moreButtonsPanel.ToggleOnOff();
            }
            else
            {
                moreButtonsHighlightImage.gameObject.SetActive(true);
                moreButtonsPanel.ToggleOnOff(false);
            }
        }

        private void MoreButtonPressed()
        {
        }

        private void MoreButtonReleased()
        {
        }

        /// <summary>
        /// Runs before a step change: the BiPlayer waits for the fullscreen EOP only when the
        /// toggle is on. Icons are hidden until StepConfirmed computes them for the new step.
        /// </summary>
        private void PreStep()
        {
            _biPlayer.WaitForFullscreenEopToEnd = alwaysShowEOPButton.IsOn();
            stepsSlider.value = _biPlayer.TargetStep;

            _dbixUI.ShowShooterIcon(false);
            _dbixUI.ShowStickerIcon(false);
        }

        /// <summary>
        /// Waits frame by frame while the EOP is fullscreen, then updates prev/next
        /// interactability. Completion tracking fires once per load because firstCompleted is
        /// cleared afterwards. During an active scrub only the button is shown; otherwise the
        /// animation plays. This is also where the EOP button disabled by NextStep or PrevStep
        /// comes back.
        /// </summary>
        private IEnumerator ProcessPathComplete()
        {
            while (_eopManager.State == EopManager.EopState.FULLSCREEN)
            {
                yield return null;
            }

            prevStepButton.interactable = !_biPlayer.IsFirstStep;
            nextStepButton.interactable = !_biPlayer.IsLastStep;

            if (_biPlayer.IsLastStep && !_biPlayer.WasPathCompletedBefore)
            {
                if(firstCompleted)
                {
                    Tracking.Instance.TrackStateBuildCompletePath(DbixApplication.Instance.SkuDraft.SkuId, DbixApplication.Instance.Submodel.Name, _biPlayer.CurrentPath);
                    SubmodelProgress submodelProgress = DbixApplication.Instance.BiProgressTracker.GetSubmodelProgress(DbixApplication.Instance.Submodel);
                    if (submodelProgress.IsSubmodelCompleted() && !submodelProgress.playedCompletedAnimation)
                    {
                        Tracking.Instance.TrackStateBuildCompleteModel(DbixApplication.Instance.SkuDraft.SkuId, DbixApplication.Instance.Submodel.Name);
                    }
                    firstCompleted = false;
                }

                if (allowSliderInteraction)
                {
                    pathCompleteButton.gameObject.SetActive(true);
                }
                else
                {
                    StartCoroutine(PlayPathCompleteAnimation());
                }
            }
            else
            {
                pathCompleteButton.gameObject.SetActive(false);
            }

            _eopManager.EnableEOPButton(true);
        }

        /// <summary>
        /// Locks all input for the sequence: 1 s, then 2 s of confetti, then the checkmark and
        /// button, then 0.4 s, about 3.4 s in all before input is unlocked.
        /// </summary>
        private IEnumerator PlayPathCompleteAnimation()
        {
            InputManager.Instance.SetLockedZones(InputManager.Zone.ALL);
            DbixApplication.Instance.AudioManager.PlayOnModelCompleteSound(false);
            yield return Utils.WaitCO(1.0f);
            pathCompleteConfetti.gameObject.SetActive(true);
            yield return Utils.WaitCO(2.0f);
            pathCompleteConfetti.gameObject.SetActive(false);
            DbixApplication.Instance.AudioManager.PlayCheckmark();
            pathCompleteButton.gameObject.SetActive(true);
            yield return Utils.WaitCO(0.4f);
            InputManager.Instance.SetLockedZones(InputManager.Zone.NONE);
            _biPlayer.CurrentBiPathProgress.playedCompletedAnimation = false;
        }

        /// <summary>
        /// From highest 5, a Next to step 6 gives shouldShowEOPThisStep true and highestStep 6. The
        /// step gets at most one of an unopened bag, a fullscreen EOP or an onboarding check, in
        /// that order. The outline check and completion coroutine run in every case.
        /// </summary>
        private void StepConfirmed()
        {
            showingBag = false;
            shouldShowEOPThisStep = false;
            if (recordHighestStep)
            {
                shouldShowEOPThisStep = _biPlayer.CurrentStep > highestStep;
                highestStep = Mathf.Max(highestStep, _biPlayer.CurrentStep);
                recordHighestStep = false;
            }

            List<StepBrick> bricks = _biPlayer.GetBricksInStep();
            currentStepHasSticker = false;
            for (int i = 0; i < bricks.Count; i++)
            {
                if(bricks[i].Brick.IsStickerBrick())
                {
                    currentStepHasSticker = true;
                    break;
                }
            }
            _dbixUI.ShowStickerIcon(currentStepHasSticker);
            _dbixUI.ShowShooterIcon(_biPlayer.CurrentBiStep.DontShootInEye);
            if (!CheckShowBag())
            {
                if (!ShowFullScreenEOP())
                {
                    onboarding.gameObject.GetComponent<Onboarding>().CheckOnboardingCompleted();
                }
            }
            CheckHideFirstStep();
            StartCoroutine(ProcessPathComplete());
        }

        /// <summary>
        /// Cleared after the first path-completion tracking and reset in Init, so completion is
        /// tracked at most once per load.
        /// </summary>
        private bool firstCompleted = true;

        /// <summary>
        /// The special first step never shows a bag. The bag is taken from the first brick only, so
        /// an empty step has none. It shows only if the progress tracker has not recorded that bag
        /// as opened.
        /// </summary>
        private bool CheckShowBag()
        {
            if (_biPlayer.IsSpecialFirstStep())
            {
                return false;
            }

            List<StepBrick> bricksInStep = _biPlayer.GetBricksInStep();
            Bag bag = (bricksInStep.Count > 0) ? bricksInStep.First().Bag : null;

            if (bag != null)
            {
                int bagNumber = (int)bag.Number;

                if (!DbixApplication.Instance.BiProgressTracker.IsBagOpened(bagNumber))
                {
                    showingBag = true;
                    ShowBag(bagNumber);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Disables camera gestures, closes and hides the EOP, and hides the model and controls
        /// before the bag view appears. OpenBagFinished undoes each step.
        /// </summary>
        private void ShowBag(int bagNumber)
        {
            stepCamera.stepCamera.GetComponent<StepCamera>().RegisterGestures(false);
            _eopManager.CloseFullscreenEop(false);
            _eopManager.SetActive(false);
            Show(false);
            openBagBackButton.gameObject.SetActive(true);
            openBag.ShowBag(bagNumber);
        }

        /// <summary>
        /// The fullscreen EOP skipped when the bag took priority can show now, because
        /// shouldShowEOPThisStep was left set.
        /// </summary>
        private void OpenBagFinished()
        {
            showingBag = false;
            openBagBackButton.gameObject.SetActive(false);
            Show(true);
            stepCamera.stepCamera.GetComponent<StepCamera>().RegisterGestures(true);
            _eopManager.SetActive(true);
            ShowFullScreenEOP();
        }

        /// <summary>
        /// The special first step shows no outline and hides the EOP; every other step turns the
        /// outline on.
        /// </summary>
        private void CheckHideFirstStep()
        {
            if (_biPlayer.IsSpecialFirstStep())
            {
                _biPlayer.ToggleOutline(false);
                _eopManager.SetActive(false);
            }
            else
            {
                _biPlayer.ToggleOutline(true);
            }
        }

        /// <summary>
        /// Needs the toggle on, a step beyond the previous highest and at least one brick. Clearing
        /// the flag shows the EOP at most once per newly reached step. The return value tells
        /// StepConfirmed whether to skip the onboarding check.
        /// </summary>
        private bool ShowFullScreenEOP()
        {   
            if(alwaysShowEOPButton.IsOn() && shouldShowEOPThisStep && _biPlayer.GetBricksInStep().Count > 0)
            {
                shouldShowEOPThisStep = false;
                _eopManager.SetActive(true);
                _eopManager.ShowFullscreenEop(false);
                return true;
            }
            return false;
        }

        #endregion

        #region Buttons
        /// <summary>
        /// Reads the toggle after it has switched, so isOn is the new state passed to audio,
        /// ghosting and tracking.
        /// </summary>
        private void ToggleGhostMode()
        {
            bool isOn = ghostViewButton.IsOn();
            DbixApplication.Instance.AudioManager.ToggleHiddenButtons(isOn);
            _biPlayer.GhostingManager.ToggleGhostMode(isOn);

            Tracking.Instance.TrackCustomGhostView(DbixApplication.Instance.SkuDraft.SkuId, DbixApplication.Instance.Submodel.Name, _biPlayer.CurrentPath, _biPlayer.CurrentStep, ghostViewButton.IsOn());
        }

        /// <summary>
        /// Only records and flashes the change; the new state takes effect at the next PreStep and
        /// ShowFullScreenEOP.
        /// </summary>
        private void ToggleAlwaysShowEOPMode()
        {
            bool isOn = alwaysShowEOPButton.IsOn();
            DbixApplication.Instance.AudioManager.ToggleHiddenButtons(isOn);
            Tracking.Instance.TrackCustomBigScreenEOP(DbixApplication.Instance.SkuDraft.SkuId, DbixApplication.Instance.Submodel.Name, _biPlayer.CurrentPath, _biPlayer.CurrentStep, isOn);
            alwaysOnEOPAnimator.gameObject.GetComponent<Animator>().SetTrigger(FlashAnimationID);
        }

        /// <summary>
        /// The new toggle state turns audio on or off and is tracked with the current path and
        /// step.
        /// </summary>
        private void ToggleSound()
        {
            bool isOn = soundButton.IsOn();
            DbixApplication.Instance.AudioManager.ToggleHiddenButtons(isOn);
            DbixApplication.Instance.AudioManager.ToggleAudio(isOn);

            Tracking.Instance.TrackCustomSoundEffect(DbixApplication.Instance.SkuDraft.SkuId, DbixApplication.Instance.Submodel.Name, _biPlayer.CurrentPath, _biPlayer.CurrentStep, isOn);
        }
        #endregion

        #region Information Panel
        /// <summary>
        /// The canvas scaler is enabled only while the info panel is requested open. Opening locks
        /// input to the EOP zone and stops camera gestures; closing unlocks input and restores
        /// gestures through RegisterGestures.
        /// </summary>
        private void ToggleInfoPanel(bool enable)
        {
            canvasScaler.enabled = enable;
            if(enable)
            {
                InputManager.Instance.SetLockedZones(InputManager.Zone.EOP);
                infoPanel.gameObject.SetActive(true);
                stepCamera.stepCamera.GetComponent<StepCamera>().RegisterGestures(false);
                Tracking.Instance.TrackStateInfoScreen();
            }
            else
            {
                RegisterGestures();
            }
        }
        #endregion

        /// <summary>
        /// Clears input locks and restores camera gestures.
        /// </summary>
        private void RegisterGestures()
        {
            InputManager.Instance.SetLockedZones(InputManager.Zone.NONE);
            stepCamera.stepCamera.GetComponent<StepCamera>().RegisterGestures(true);
        }
    }
}
