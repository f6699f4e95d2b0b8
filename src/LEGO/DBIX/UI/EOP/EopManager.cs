/*
 * Runs the panel that shows the parts of the current building step, moving it between hidden,
 * small and fullscreen states. Initialize wires it to the player's step-confirmed and exit events.
 * Each confirmed step rebuilds the parts through EopCreator, frames them with EopCamera and shows
 * or hides the panel. A tap on the small panel starts a viewport animation, and that animation's
 * end callback flips the state. In fullscreen, a tap on a part opens a single-part view that can
 * be panned, pinched and long-pressed. The shared animating flag makes taps and close requests
 * return early until the running animation ends, and the C# events tell listeners about each
 * transition.
 */
using LEGO.DBIX.Model;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LEGO.DBIX.UI.EOP
{
    public class EopManager : MonoBehaviour
    {
        /// <summary>
        /// HIDDEN is also used while the panel object stays active behind a shown bag;
        /// EopPanelClicked has no case for it, so taps then do nothing.
        /// </summary>
        public enum EopState
        {
            HIDDEN,
            SMALL,
            FULLSCREEN
        }
        public delegate void EOPSmallHandler();
        public event EOPSmallHandler EOPSmallEvent;

        public delegate void EOPFullscreenHandler();
        public event EOPFullscreenHandler EOPFullscreenEvent;

        public delegate void EOPHideHandler();
        public event EOPHideHandler EOPHideEvent;

        public delegate void EOPShowHandler();
        public event EOPShowHandler EOPShowEvent;

        public delegate void NextButtonHandler();
        public event NextButtonHandler NextButtonEvent;

        /// <summary>
        /// Set to SMALL or HIDDEN by Initialize and SetActive, and moved between SMALL and
        /// FULLSCREEN only when a viewport animation ends in CameraAnimationEnded.
        /// </summary>
        public EopState State { get; private set; }
        public bool EOPNumbers { get; set; } = true;

        [SerializeField] private Canvas eopCanvas;
        [SerializeField] private PressButton nextButton;
        [SerializeField] private Button closeSingleViewButton;
        [SerializeField] private TextMeshProUGUI sapNumber;
        [SerializeField] private Button eopButton;
        [SerializeField] private Image backgroundEOPImage;
        [SerializeField] private GameObject nextButtonObject;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private Animator panelAnimator;
        [SerializeField] private Animator panelButtonAnimator;
        [SerializeField] private Onboarding onboarding;
        [SerializeField] private float animationDuration = 0.4f;
        /// <summary>
        /// Alpha and per-channel darkening that SetFranchiseColor applies to the small panel
        /// background.
        /// </summary>
        [SerializeField] private byte smallEOPAlpha = 240;
        [SerializeField] private byte colorDarkenOffset = 10;

        private BiPlayer _biPlayer;
        private EopCreator _eopCreator;
        private StepPanelUI _stepPanelUI;
        private EopCamera _eopCamera;
        private List<StepBrick> _bricksList;
        /// <summary>
        /// Starts as an empty list rather than null, so SetActive and the loops below work before
        /// the first step is confirmed.
        /// </summary>
        private List<StepBrickEop> _eopBricksList = new List<StepBrickEop>();
        private Bounds _areaBounds;
        private StepBrickEop _singleViewBrick;

        /// <summary>
        /// Captured when the single-part animation starts, so the close animation can return the
        /// part, its counter text and font size to where they were.
        /// </summary>
        private Vector3 _brickOriginalPosition;
        /// <summary>
        /// Viewport-centre position of the part in single view; pan offsets are measured and
        /// clamped from here.
        /// </summary>
        private Vector3 _brickSingleViewPosition;
        private Vector3 _countTextOriginalPosition;
        private Vector3 _brickOriginalScale;
        /// <summary>
        /// Base scale for gestures: pinch keeps the part between this value and twice it, and each
        /// pan step grows with it.
        /// </summary>
        private float _singleViewScale;

        private float _originalFontSize;
        private float _gestureTimeThreshold = 0.15f; //Time to wait for GestureRecognized after getting DOWN or MOVE event
        /// <summary>
        /// Updated by pan and pinch, so a panel tap that arrives within the threshold after a
        /// gesture is ignored.
        /// </summary>
        private float _lastGestureTime;

        /// <summary>
        /// Trigger names are hashed once, so each SetTrigger call passes an int.
        /// </summary>
        private int GoFullscreenID = Animator.StringToHash("GoFullscreen");
        private int GoSmallscreenID = Animator.StringToHash("GoSmallscreen");

        /// <summary>
        /// True while a viewport or single-part animation runs; showing, closing and taps return
        /// early while it is set.
        /// </summary>
        private bool animating;
        private bool singleBrickView;
        /// <summary>
        /// True when the step has exactly one part; that part then opens straight into single view
        /// and gets no close button of its own.
        /// </summary>
        private bool singleBrickStep;
        private Coroutine animatedSingleViewCoroutine;

        /// <summary>
        /// Must run before the other public methods, because it fetches the player, creator and
        /// camera they use. Listeners are removed before they are added, so calling it again leaves
        /// one handler per button.
        /// </summary>
        public void Initialize(StepPanelUI stepPanelUI)
        {
            this._stepPanelUI = stepPanelUI;
            State = EopState.SMALL;

            gameObject.SetActive(true);
            _biPlayer = DbixApplication.Instance.BiPlayer;
            _eopCreator = GetComponent<EopCreator>();
            _eopCamera = GetComponent<EopCamera>();
            _eopCreator.Initialize(_eopCamera);

            // Without franchise info the camera keeps its current background colour.
            if (DbixApplication.Instance.DbixUI.FranchiseInfo != null)
            {
                _eopCamera.Camera.backgroundColor = DbixApplication.Instance.DbixUI.FranchiseInfo.EOPBackgroundColor;
            }

            _biPlayer.OnStepConfirmed += OnStepConfirmed;
            DbixApplication.Instance.OnExitBiPlayer += OnExitBiPlayer;

            eopButton.onClick.RemoveAllListeners();
            eopButton.onClick.AddListener(EopPanelClicked);
            nextButton.onClick.RemoveAllListeners();
            nextButton.SetupClickListener();
            nextButton.onClick.AddListener(() => { CloseFullscreenEop(); });
            closeSingleViewButton.onClick.RemoveAllListeners();
            closeSingleViewButton.onClick.AddListener(() => { CloseSingleBrickView(); });
            closeSingleViewButton.gameObject.SetActive(false);
            sapNumber.gameObject.SetActive(false);
            // Panel content takes no raycasts until the fullscreen animation has finished.
            canvasGroup.blocksRaycasts = false;
        }

        /// <summary>
        /// Unhooks both subscriptions so a later Initialize does not receive step events twice,
        /// and the input handlers of a fullscreen panel or single part so the hidden panel takes
        /// no more input.
        /// </summary>
        private void OnExitBiPlayer()
        {
            _biPlayer.OnStepConfirmed -= OnStepConfirmed;
            DbixApplication.Instance.OnExitBiPlayer -= OnExitBiPlayer;
            EnableTapEvent(false);
            DbixApplication.Instance.DbixUI.BackButtonHandler.RemoveBackButtonAction(BackButtonPressed);
            InputManager.Instance.LongPressRecognized -= OnLongPressRecognized;
            InputManager.Instance.FullscreenPanGestureRecognized -= OnPanRecognized;
            InputManager.Instance.FullscreenPinchGestureRecognized -= OnPinchRecognized;

            // Only a fullscreen panel, or one still animating toward it, has moved the camera
            // viewport, so only then is the camera reset.
            if (State == EopState.FULLSCREEN || animating)
            {
                _eopCamera.Reset();
            }

            _eopCreator.CleanUp();
            SetActive(false);
            gameObject.SetActive(false);
        }

        private void BackButtonPressed()
        {
            CloseFullscreenEop();
        }

        /// <summary>
        /// Rebuilds the parts for the newly confirmed step and drops any single-part view. A step
        /// with no parts, or one flagged not to show the panel, cleans up the previous parts and
        /// deactivates the panel. For example, one part sets singleBrickStep to true and three
        /// parts set it to false.
        /// </summary>
        private void OnStepConfirmed()
        {
            bool isMinibuildEop = _biPlayer.CurrentBiStep.MinibuildEop;
            bool dontShowEop = _biPlayer.CurrentBiStep.DontShowEop;
            _bricksList = _biPlayer.GetBricksInStep();
            singleBrickView = false;

            if (_bricksList.Count > 0 && !dontShowEop)
            {
                _eopBricksList = _eopCreator.Create(_bricksList, isMinibuildEop, onboarding);
                _eopCamera.PositionCamera(_eopBricksList);

                SetActive(true);
                singleBrickStep = (_eopBricksList.Count == 1);
            }
            else
            {
                _eopCreator.CleanUp();
                SetActive(false);
            }
        }

        public void EnableEOPButton(bool enable)
        {
            eopButton.interactable = enable;
        }

        /// <summary>
        /// The part count decides visibility: asking for active with an empty list still hides the
        /// panel. For example, active true with 3 parts while a bag is showing leaves the object
        /// active but sets State to HIDDEN.
        /// </summary>
        public void SetActive(bool active)
        {
            // With zero parts the small event still fires so a player waiting for fullscreen to
            // finish is not left waiting.
            if (_biPlayer.WaitForFullscreenEopToEnd && _eopBricksList.Count == 0)
            {
                EOPSmallEvent?.Invoke();
            }

            active = active && _eopBricksList.Count > 0;
            bool visible = active && !_stepPanelUI.ShowingBag;
            State = (visible) ? EopState.SMALL : EopState.HIDDEN;

            gameObject.SetActive(active);

            if (active)
            {
                EOPShowEvent?.Invoke();
            }
            else
            {
                EOPHideEvent?.Invoke();
            }
        }

        //A single tap on the panel makes it go fullscreen
        private void EopPanelClicked()
        {
            // Onboarding can block taps entirely; this check is repeated in OnTapRecognized before
            // it calls in here.
            if (!onboarding.TapAllowed())
            {
                return;
            }

            switch (State)
            {
                case EopState.SMALL:
                    ShowFullscreenEop(true);
                    if (_stepPanelUI.alwaysShowEOPButton.IsOn())
                    {
                        DbixApplication.Instance.AudioManager.PlayEOPClickSound();
                    }
                    Tracking.Instance.TrackCustomSmallEopClicked(DbixApplication.Instance.SkuDraft.SkuId,
                                                                 DbixApplication.Instance.Submodel.Name,
                                                                 _biPlayer.CurrentPath,
                                                                 _biPlayer.CurrentStep);
                    break;
                case EopState.FULLSCREEN:

                    // A tap within the threshold after the last pan or pinch counts as part of
                    // that gesture. For example, with a pinch at 10.00 s and a tap at 10.10 s,
                    // 10.15 is not below 10.10, so nothing happens.
                    if (_lastGestureTime + _gestureTimeThreshold < Time.time)
                    {

                        // The two branches exclude each other. A one-part step, or a multi-part
                        // step without a single view, closes fullscreen; a multi-part step in
                        // single view only returns to showing all parts.
                        if (singleBrickStep || (!singleBrickStep && !singleBrickView))
                        {
                            CloseFullscreenEop();
                        }
                        if (!singleBrickStep && singleBrickView)
                        {
                            CloseSingleBrickView();
                            if (_stepPanelUI.alwaysShowEOPButton.IsOn())
                            {
                                DbixApplication.Instance.AudioManager.PlayEOPClickSound();
                            }
                        }
                        break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Starts only from SMALL with no animation running. The state itself becomes FULLSCREEN
        /// later, in CameraAnimationEnded, which also clears animating.
        /// </summary>
        public void ShowFullscreenEop(bool playSound)
        {
            if (animating || State != EopState.SMALL)
            {
                return;
            }

            // Turns off interaction and raycasts on the background UI while the panel covers it.
            BlockBackgroundUIRaycast(false);

            animating = true;
            _stepPanelUI.ToggleMoreButtonsPanel(false);
            canvasGroup.blocksRaycasts = false;
            // The background UI fades out over the same animationDuration that the camera viewport
            // takes to grow.
            StartCoroutine(FadeUI(false));
            StartCoroutine(_eopCamera.AnimateViewport(true, animationDuration, CameraAnimationEnded));
            panelButtonAnimator.SetTrigger(GoFullscreenID);
            panelAnimator.SetTrigger(GoFullscreenID);
            // A one-part step skips the tap-to-select stage and opens its only part at once.
            if (singleBrickStep)
            {
                ShowSingleBrickView(_eopBricksList[0], false);
            }
            EnableTapEvent(true);

            // When the always-show button is on, EopPanelClicked plays the click itself. This call
            // plays it only otherwise, and only when asked, so a panel click gives one sound.
            if (!_stepPanelUI.alwaysShowEOPButton.IsOn() && playSound)
            {
                DbixApplication.Instance.AudioManager.PlayEOPClickSound();
            }
        }

        /// <summary>
        /// Ignored while any animation runs, so a close request made during the opening animation
        /// is dropped, not queued.
        /// </summary>
        public void CloseFullscreenEop(bool animated = true)
        {
            if (animating)
            {
                return;
            }

            // An open single view starts its own return animation first, which runs alongside the
            // viewport shrink below.
            if (singleBrickView)
            {
                CloseSingleBrickView();
            }

            // Acts only from FULLSCREEN. Tap handling and part colliders go off first, so no part
            // can be picked while the panel shrinks.
            if (State == EopState.FULLSCREEN)
            {
                animating = true;
                EnableTapEvent(false);
                EnableBrickInteraction(false);
                ResetBricksRotation();
                canvasGroup.blocksRaycasts = false;
                // The background UI fades back in only once onboarding reports its last step as
                // completed.
                if (onboarding.LastStepCompleted())
                {
                    StartCoroutine(FadeUI(true));
                }
                StartCoroutine(_eopCamera.AnimateViewport(false, animationDuration, CameraAnimationEnded));
                panelButtonAnimator.SetTrigger(GoSmallscreenID);
                panelAnimator.SetTrigger(GoSmallscreenID);

                if (_stepPanelUI.alwaysShowEOPButton.IsOn())
                {
                    DbixApplication.Instance.AudioManager.PlayNextOrBackStepSound();
                }
                else
                {
                    DbixApplication.Instance.AudioManager.PlayEOPClickSound();
                }

                // Raised when the shrink starts; EOPSmallEvent marks its end.
                NextButtonEvent?.Invoke();
            }
        }

        /// <summary>
        /// Removing before adding keeps at most one subscription. Removing a handler that is not
        /// attached has no effect on a C# event, so repeated calls are harmless.
        /// </summary>
        private void EnableTapEvent(bool enable)
        {
            InputManager.Instance.TapRecognized -= OnTapRecognized;

            if (enable)
            {
                InputManager.Instance.TapRecognized += OnTapRecognized;
            }
        }

        /// <summary>
        /// Subtracts colorDarkenOffset from each channel in int arithmetic, clamps at zero and
        /// applies smallEOPAlpha. With an offset of 10, a red of 200 gives 190, and a red of 6
        /// gives max(0, -4) = 0.
        /// </summary>
        public void SetFranchiseColor(DbixUI.Franchise franchise)
        {
            backgroundEOPImage.color = new Color32((byte)Mathf.Max(0, franchise.EOPBackgroundColor.r - colorDarkenOffset),
                                                   (byte)Mathf.Max(0, franchise.EOPBackgroundColor.g - colorDarkenOffset),
                                                   (byte)Mathf.Max(0, franchise.EOPBackgroundColor.b - colorDarkenOffset),
                                                   smallEOPAlpha);
        }

        /// <summary>
        /// Callback from EopCamera.AnimateViewport; the state it finds shows which way the
        /// animation went. Opening enables part colliders, panel raycasts and the back-button
        /// action. Closing removes the back action and restores the background UI.
        /// </summary>
        private void CameraAnimationEnded()
        {
            switch (State)
            {
                case EopState.SMALL:
                    State = EopState.FULLSCREEN;
                    canvasGroup.blocksRaycasts = true;
                    EnableBrickInteraction(true);
                    DbixApplication.Instance.DbixUI.BackButtonHandler.AddBackButtonAction(BackButtonPressed);
                    BlockBackgroundUIRaycast(false);
                    EOPFullscreenEvent?.Invoke();
                    break;
                case EopState.FULLSCREEN:
                    State = EopState.SMALL;
                    DbixApplication.Instance.DbixUI.BackButtonHandler.RemoveBackButtonAction(BackButtonPressed);
                    BlockBackgroundUIRaycast(true);
                    EOPSmallEvent?.Invoke();
                    break;
            }

            animating = false;
        }

        /// <summary>
        /// Passing true makes each present UI canvas group interactable and a raycast target; false
        /// turns both off. Null entries are skipped.
        /// </summary>
        private void BlockBackgroundUIRaycast(bool block)
        {
            var uiCanvasGroups = InputManager.Instance.CanvasGroupUI;

            for (int i = 0; i < uiCanvasGroups.Length; ++i)
            {
                if (uiCanvasGroups[i].canvasGroup != null)
                {
                    uiCanvasGroups[i].canvasGroup.interactable = block;
                    uiCanvasGroups[i].canvasGroup.blocksRaycasts = block;
                }
            }
        }

        /// <summary>
        /// Progress grows by frame time over animationDuration and is clamped, so it lands exactly
        /// on 1 and ends the loop. At 60 fps and 0.4 s that takes about 24 frames. Fading out moves
        /// alpha from 1 toward 0, and fading in does the reverse.
        /// </summary>
        private IEnumerator FadeUI(bool fadeIn)
        {
            float progress = 0;
            var uiCanvasGroups = InputManager.Instance.CanvasGroupUI;

            while (progress != 1f)
            {
                yield return null;

                progress += Time.deltaTime / animationDuration;
                progress = Mathf.Clamp01(progress);

                var interpolatedValue = fadeIn ? progress : 1f - progress;

                for (int i = 0; i < uiCanvasGroups.Length; ++i)
                {
                    if (uiCanvasGroups[i].canvasGroup != null)
                    {
                        uiCanvasGroups[i].canvasGroup.alpha = interpolatedValue;
                    }
                }
            }
        }

        /// <summary>
        /// Part colliders are on only in fullscreen, so the tap raycast can hit parts only then.
        /// </summary>
        private void EnableBrickInteraction(bool enable)
        {
            for (int i = 0; i < _eopBricksList.Count; i++)
            {
                _eopBricksList[i].myCollider.enabled = enable;
            }
        }

        /// <summary>
        /// Applied to every part before the panel shrinks back to small.
        /// </summary>
        private void ResetBricksRotation()
        {
            for (int i = 0; i < _eopBricksList.Count; i++)
            {
                _eopBricksList[i].ResetRotation();
            }
        }

        public float GetEopViewportY()
        {
            return _eopCamera.SmallEopRectY;
        }

        /// <summary>
        /// Hides every other part and animates the chosen one to the centre; a call made while a
        /// single view is already open is ignored.
        /// </summary>
        private void ShowSingleBrickView(StepBrickEop stepBrickUI, bool playSound)
        {
            if (singleBrickView)
            {
                return;
            }

            singleBrickView = true;
            _singleViewBrick = stepBrickUI;

            foreach (StepBrickEop brick in _eopBricksList)
            {
                if (brick != stepBrickUI)
                {
                    brick.SetVisible(false);
                }
            }
            StartCoroutine(AnimateShowSingleView());

            if (playSound)
            {
                DbixApplication.Instance.AudioManager.PlayEOPClickSound();
            }
        }

        /// <summary>
        /// StartCoroutine runs the close coroutine up to its first yield immediately, so animating
        /// is set and the gesture handlers are removed before the flag below changes. No click
        /// sound plays here when the always-show button is on or the step has one part.
        /// </summary>
        private void CloseSingleBrickView()
        {
            if (animating || !singleBrickView)
            {
                return;
            }

            StartCoroutine(AnimateCloseSingleView());
            singleBrickView = false;

            if (!_stepPanelUI.alwaysShowEOPButton.IsOn() && !singleBrickStep)
            {
                DbixApplication.Instance.AudioManager.PlayEOPClickSound();
            }
        }

        private IEnumerator AnimateShowSingleView()
        {
            Camera camera = _eopCamera.Camera;
            animating = true;

            // Stored for the close animation; the position is also the start point of the move
            // below.
            _brickOriginalPosition = _singleViewBrick.transform.position;
            _brickOriginalScale = _singleViewBrick.transform.localScale;

            // Keeping the part's current distance to the camera moves it to the viewport centre
            // without changing its depth.
            float distanceToCamera = Vector3.Distance(camera.transform.position, _brickOriginalPosition);
            Vector3 targetBrickPosition = camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, distanceToCamera));
            _brickSingleViewPosition = targetBrickPosition;

            // Fits the diagonal of the part's bounds to the camera's orthographic half-height. For
            // example, a size of 5 and a diagonal of 2 give 2.5; with an original scale of 0.5,
            // the target per axis is 2.5 / 0.5 = 5. Because 2.5 > 0.5, the part grows and gestures
            // use 5 as their base. Otherwise the scale is kept and the original x scale becomes
            // the base.
            float scaleFactor = camera.orthographicSize / _singleViewBrick.StepBrick.BrickBounds.size.magnitude;
            Vector3 scale = new Vector3(scaleFactor / _brickOriginalScale.x, scaleFactor / _brickOriginalScale.y, scaleFactor / _brickOriginalScale.z);
            bool sameScale = false;

            if (scaleFactor > _brickOriginalScale.x)
            {
                sameScale = true;
                _singleViewScale = scale.x;
            }
            else
            {
                _singleViewScale = _brickOriginalScale.x;
            }

            _originalFontSize = _singleViewBrick.CounterText.fontSize;
            _countTextOriginalPosition = _singleViewBrick.CounterText.transform.position;
            // The text height as a share of the full view height (twice the orthographic size),
            // divided by EopViewportScaleFactor and plus a 0.01 margin, puts the counter near the
            // bottom-left of the viewport, just in front of the near plane.
            float targetTextY = 0.01f + _singleViewBrick.CounterText.bounds.size.y / (camera.orthographicSize * 2f) / _eopCamera.EopViewportScaleFactor;
            Vector3 targetTextPosition = camera.ViewportToWorldPoint(new Vector3(0.01f, targetTextY, camera.nearClipPlane + 0.1f));

            float progress = 0;

            while (progress != 1f)
            {
                yield return null;

                progress += Time.deltaTime / animationDuration;
                progress = Mathf.Clamp01(progress);

                _singleViewBrick.transform.position = _brickOriginalPosition + (targetBrickPosition - _brickOriginalPosition) * progress;
                _singleViewBrick.CounterText.transform.position = _countTextOriginalPosition + (targetTextPosition - _countTextOriginalPosition) * progress;
                // The font size moves from the original toward the original divided by
                // EopViewportScaleFactor.
                _singleViewBrick.CounterText.fontSize = _originalFontSize + (_originalFontSize / _eopCamera.EopViewportScaleFactor - _originalFontSize) * progress;

                if (sameScale)
                {
                    _singleViewBrick.transform.localScale = _brickOriginalScale + (scale - _brickOriginalScale) * progress;
                }
            }

            // Only multi-part steps get a close button; a one-part step closes together with the
            // whole panel.
            if (!singleBrickStep)
            {
                closeSingleViewButton.gameObject.SetActive(true);
            }

            // Gesture handlers are attached only after the move ends, so pan and pinch work from
            // the final centre and base scale.
            InputManager.Instance.LongPressRecognized += OnLongPressRecognized;
            InputManager.Instance.FullscreenPanGestureRecognized += OnPanRecognized;
            InputManager.Instance.FullscreenPinchGestureRecognized += OnPinchRecognized;

            animating = false;
        }

        /// <summary>
        /// Moves the part back from wherever pan and pinch left it, not from the centre, to the
        /// stored originals.
        /// </summary>
        private IEnumerator AnimateCloseSingleView()
        {
            animating = true;

            // Handlers come off before the first yield, so no gesture can move the part during the
            // animation.
            InputManager.Instance.LongPressRecognized -= OnLongPressRecognized;
            InputManager.Instance.FullscreenPanGestureRecognized -= OnPanRecognized;
            InputManager.Instance.FullscreenPinchGestureRecognized -= OnPinchRecognized;

            closeSingleViewButton.gameObject.SetActive(false);
            sapNumber.gameObject.SetActive(false);

            Vector3 startBrickPosition = _singleViewBrick.transform.position;
            Vector3 startTextPosition = _singleViewBrick.CounterText.transform.position;
            Vector3 startBricksScale = _singleViewBrick.transform.localScale;
            float startFontSize = _singleViewBrick.CounterText.fontSize;

            float progress = 0;
            // Rotation is reset before the move, so the part returns facing as it did originally.
            _singleViewBrick.ResetRotation();

            while (progress != 1f)
            {
                yield return null;

                progress += Time.deltaTime / animationDuration;
                progress = Mathf.Clamp01(progress);

                _singleViewBrick.transform.position = startBrickPosition + (_brickOriginalPosition - startBrickPosition) * progress;

                _singleViewBrick.CounterText.transform.position = startTextPosition + (_countTextOriginalPosition - startTextPosition) * progress;
                _singleViewBrick.CounterText.fontSize = startFontSize + (_originalFontSize - startFontSize) * progress;

                _singleViewBrick.transform.localScale = startBricksScale + (_brickOriginalScale - startBricksScale) * progress;
            }

            // Every part becomes visible again only after the move has finished.
            foreach (StepBrickEop brick in _eopBricksList)
            {
                brick.SetVisible(true);
            }

            animating = false;
        }

        public void SetStickerLayers(bool on)
        {
            // _eopBricksList starts empty, so before the first step this loop, and the one in
            // SetCounters, does nothing.
            if (_eopBricksList != null)
            {
                foreach (var stepBrickEop in _eopBricksList)
                {
                    stepBrickEop.SetStickerLayer(on);
                }
            }
        }

        public void SetCounters(bool on)
        {
            if (_eopBricksList != null)
            {
                foreach (var stepBrickEop in _eopBricksList)
                {
                    stepBrickEop.SetCounter(on);
                }
            }
        }

        #region PlayerInput

        /// <summary>
        /// Checks both zones independently, so one tap can select a part and also reach
        /// EopPanelClicked. A hit part opens single view only in fullscreen on a multi-part step.
        /// </summary>
        private void OnTapRecognized(InputManager.Zone zone, Vector2 position)
        {
            if (animating || !onboarding.TapAllowed())
            {
                return;
            }

            if (zone.HasFlag(InputManager.Zone.EOP))
            {
                RaycastHit hit;
                Ray ray = _eopCamera.Camera.ScreenPointToRay(position);

                if (Physics.Raycast(ray, out hit))
                {
                    StepBrickEop stepBrick = hit.collider.gameObject.GetComponent<StepBrickEop>();

                    if (State == EopState.FULLSCREEN && stepBrick != null && !singleBrickStep)
                    {
                        ShowSingleBrickView(stepBrick, true);
                    }
                }
            }

            if (zone.HasFlag(InputManager.Zone.MAIN))
            {
                EopPanelClicked();
            }
        }

        /// <summary>
        /// Moves the part by the drag delta times half the base scale, then clamps its offset from
        /// the centre to half the orthographic size. For example, a size of 4 gives a 2-unit
        /// radius, so a drag that would reach 3 units out stops at 2 in the same direction.
        /// </summary>
        private void OnPanRecognized(InputManager.Zone zone, Vector2 delta)
        {
            if (onboarding.PanAllowed())
            {
                float boundary = _eopCamera.Camera.orthographicSize / 2f;
                Vector3 offset = Vector3.ClampMagnitude(_singleViewBrick.transform.position + (new Vector3(delta.x, delta.y, 0f) * _singleViewScale / 2f) - _brickSingleViewPosition, boundary);
                _singleViewBrick.transform.position = _brickSingleViewPosition + offset;
                _lastGestureTime = Time.time;
            }
        }

        /// <summary>
        /// Applies a uniform scale bounded between the base scale and twice it. For example, with a
        /// base of 5, an x scale of 9.5 and a scaled delta of 1 give 10.5, which is clamped to 10.
        /// </summary>
        private void OnPinchRecognized(InputManager.Zone zone, float delta)
        {
            if (onboarding.PinchAllowed())
            {
                float scale = Mathf.Clamp(_singleViewBrick.transform.localScale.x + (delta * _singleViewScale), _singleViewScale, _singleViewScale * 2f);
                _singleViewBrick.transform.localScale = new Vector3(scale, scale, scale);
                _lastGestureTime = Time.time;
            }
        }

        /// <summary>
        /// Subscribed only while a single part is shown, so _singleViewBrick is set; the item
        /// numbers stay visible until the close animation hides them.
        /// </summary>
        private void OnLongPressRecognized(InputManager.Zone zone, Vector2 position)
        {
            sapNumber.text = _singleViewBrick.StepBrick.Brick.ItemNos;
            sapNumber.gameObject.SetActive(true);
        }

        #endregion

        /// <summary>
        /// Coroutines stop when the object is disabled, so an interrupted fade could leave the
        /// background UI transparent and blocked. This restores full alpha, interaction and
        /// raycasts, and clears animating so later requests are not refused.
        /// </summary>
        private void OnDisable()
        {
            var uiCanvasGroups = InputManager.Instance.CanvasGroupUI;

            for (int i = 0; i < uiCanvasGroups.Length; ++i)
            {
                if (uiCanvasGroups[i].canvasGroup != null)
                {
                    uiCanvasGroups[i].canvasGroup.alpha = 1f;
                }
            }

            BlockBackgroundUIRaycast(true);
            animating = false;
        }
    }
}
