/*
 * Shows one path of a submodel as a list entry with a cover image, a stepped progress bar and a
 * checkmark that is used to reset that path's progress. Init supplies the path and its
 * PathProgress, which OnEnable, UpdateProgress, CheckTriggerConfetti and ResetProgress all read.
 * Tapping the checkmark runs ShowTrashcan, which puts the drag controller in drag mode, subscribes
 * to touch and drag events and saves the checkmark setting. Dropping the checkmark on the trashcan
 * calls ResetProgress, while a touch in the main zone outside a drag closes the trashcan.
 * ShowTrashcanCleanup clears the trashcan state and removes those subscriptions.
 */
using System;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using TMPro;

using LEGO.Base;

namespace LEGO.DBIX.UI
{
    public class PathElement : BaseElement
    {
        /// <summary>
        /// Animator trigger hashes are computed once per instance, so SetTrigger is given an int
        /// instead of hashing a name on each call.
        /// </summary>
        private int showTrashcanID = Animator.StringToHash("ShowResetProgress");
        private int closeTrashCanID = Animator.StringToHash("CloseResetProgress");
        private int resetProgressID = Animator.StringToHash("ResetProgress");
        private int checkmarkShakeID = Animator.StringToHash("CheckmarkShake");
        private int checkmarkIdleID = Animator.StringToHash("CheckmarkIdle");
        /// <summary>
        /// Seconds that CheckTriggerConfetti waits after the just-completed trigger before it plays
        /// the completion sound.
        /// </summary>
        private float _waitBeforeCompletionSound = 0.4f;

        [Space]
        [Header("Specific")]
        [SerializeField] private ProgressBar progressSlider;
        [SerializeField] private Image sliderBackgroundImage;
        [SerializeField] private Button checkMarkButton;
        [SerializeField] private TrashcanController trashcan;
        [SerializeField] private TextMeshProUGUI pathName;

        public GameObject CheckMarkObject { get { return checkMark; } }
        public CheckMarkDragController CheckMarkController { get { return checkMarkController; } }

        public Model.Submodel.Path SubmodelPath => _path;

        /// <summary>
        /// Needs Init to have run, because _pathProgress is assigned there.
        /// </summary>
        public bool PathCompleted => _pathProgress.Completed;
        public bool ShowingTrashcan => showingTrashcan;

        public delegate void CloseProgressAnimationEndHandler();
        public delegate void ResetProgressHandler();

        public event CloseProgressAnimationEndHandler CloseProgressAnimationEndEvent;
        public event ResetProgressHandler ResetProgressEvent;

        private Model.Submodel.Path _path;
        private PathProgress _pathProgress;

        /// <summary>
        /// True from ShowTrashcan until ShowTrashcanCleanup, and it keeps ShowTrashcan from
        /// subscribing to the same events twice.
        /// </summary>
        private bool showingTrashcan;
        /// <summary>
        /// True between the checkmark's click-down and click-up events, so a touch during a drag
        /// does not close the trashcan.
        /// </summary>
        private bool checkMarkDragStarted;

        /// <summary>
        /// Persisted with PlayerPrefsSerializer under featurePath; once the trashcan has been
        /// opened the feature is saved as on, and the checkmark shake is no longer triggered.
        /// </summary>
        private CheckmarkSetting checkmarkSetting;
        private CheckMarkDragController checkMarkController;

        protected override void Awake()
        {
            base.Awake();

            // Arms the checkmark so the first tap on it opens the trashcan.
            EnableCheckmarkButton(true);

            showingTrashcan = false;
            checkMarkController = GetComponent<CheckMarkDragController>();
            // Dropping the checkmark on the trashcan runs the parameterless ResetProgress, which
            // animates, tracks and then raises ResetProgressEvent.
            trashcan.ItemDroppedEvent += ResetProgress;
            checkmarkSetting = new CheckmarkSetting();
        }

        private void OnEnable()
        {
            checkMarkController.enabled = false;

            // Restores the completed look for a path whose completion animation has already
            // played; the just-completed sequence itself is left to CheckTriggerConfetti.
            if (_pathProgress.Completed && _pathProgress.playedCompletedAnimation && animator != null)
            {
                animator.SetTrigger(completeTriggerID);
                UserSettings userData = PlayerPrefsSerializer.Load<CheckmarkSetting>(checkmarkSetting.featurePath);

                // Equivalent to userData == null || !IsFeatureOn(), so the checkmark keeps shaking
                // until the user has opened the trashcan once.
                if ((userData != null && !userData.IsFeatureOn()) || userData == null)
                {
                    animator.SetTrigger(checkmarkShakeID);
                }
            }
        }

        public void Init(Model.Submodel.Path path, PathProgress pathProgress, Action <Model.Submodel.Path, PathProgress, int, Sprite, Vector2, Vector2> buttonAction, Color primaryColor, Color secondaryColor, GameObject particleCamera)
        {
            SetColors(primaryColor, secondaryColor);
            _path = path;
            _pathProgress = pathProgress;
            SetSprite(CreateSpriteFromTexture(path.CoverAsset.Texture));

            // Clearing the listeners first keeps a repeated Init from stacking click callbacks.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener
            (
                () => buttonAction(
                    _path,
                    _pathProgress,
                    indexInList,
                    mainImage.sprite,
                    mainImage.GetComponent<RectTransform>().rect.size,
                    mainImage.GetComponent<RectTransform>().position)
            );

            pathName.gameObject.SetActive(false);

            // Fills the bar from the progress object that was just assigned.
            UpdateProgress();

            this.particleCamera = particleCamera;
        }

        /// <summary>
        /// Enabling makes the checkmark image a raycast target and adds ShowTrashcan as a listener;
        /// disabling turns raycasts off and removes every click listener on the button.
        /// </summary>
        public void EnableCheckmarkButton(bool enable)
        {
            if (enable)
            {
                checkMarkButton.GetComponent<Image>().raycastTarget = true;
                checkMarkButton.onClick.AddListener(ShowTrashcan);
            }
            else
            {
                checkMarkButton.GetComponent<Image>().raycastTarget = false;
                checkMarkButton.onClick.RemoveAllListeners();
            }
        }

        protected override void SetColors(Color primaryColor, Color secondaryColor)
        {
            base.SetColors(primaryColor, secondaryColor);
            // The slider background takes the secondary color on top of the colors that
            // BaseElement applies.
            sliderBackgroundImage.color = secondaryColor;
        }

        public void UpdateProgress()
        {
            SetProgress(_pathProgress.Progress);
        }

        public void ShowMainImage(bool show)
        {
            mainImage.gameObject.SetActive(show);
        }

        public Vector2 GetMainImagePos()
        {
            return mainImage.GetComponent<RectTransform>().position;
        }

        private void SetProgress(float progress)
        {
            progressSlider.SetProgress(progress);
        }

        public override void CheckTriggerConfetti()
        {
            base.CheckTriggerConfetti();

            // The just-completed effects run once per path: the flag is set and saved before the
            // animation, so later calls do nothing and OnEnable shows the completed state instead.
            if( _pathProgress.Completed && !_pathProgress.playedCompletedAnimation )
            {
                _pathProgress.playedCompletedAnimation = true;

                DbixApplication.Instance.BiProgressTracker.SaveSkuProgress();

                animator.SetTrigger(justCompletedTriggerID);

                UserSettings userData = PlayerPrefsSerializer.Load<CheckmarkSetting>(checkmarkSetting.featurePath);

                if ((userData != null && !userData.IsFeatureOn()) || userData == null)
                {
                    animator.SetTrigger(checkmarkShakeID);
                }

                // With the default of 0.4, the completion sound starts 0.4 s after the
                // just-completed trigger.
                StartCoroutine
                (
                    Utils.WaitAndActionCo
                    (
                        _waitBeforeCompletionSound,
                        () => { DbixApplication.Instance.AudioManager.PlayOnModelCompleteSound(true); }
                    )
                );
            }
        }

        /// <summary>
        /// Full reset used by the trashcan drop: it animates, records tracking, and only then
        /// notifies listeners.
        /// </summary>
        public void ResetProgress()
        {
            ResetProgress(false, true);
            ResetProgressEvent?.Invoke();
        }

        /// <summary>
        /// With noAnimation true, the reset trigger and the button re-enable are skipped. In both
        /// cases the submodel's tracked progress and this path's progress are cleared, and the SKU
        /// progress is saved.
        /// </summary>
        public void ResetProgress(bool noAnimation, bool track = false)
        {
            if (!noAnimation)
            {
                animator.SetTrigger(resetProgressID);
                EnableCheckmarkButton(true);
            }

            DbixApplication.Instance.BiProgressTracker.GetSubmodelProgress(DbixApplication.Instance.Submodel).ResetProgress();
            _pathProgress.ResetProgress();

            if (track)
            {
                Tracking.Instance.TrackStateResetModelPathProgression(DbixApplication.Instance.SkuDraft.SkuId, DbixApplication.Instance.Submodel.Name, _path.PathName);
            }

            DbixApplication.Instance.BiProgressTracker.SaveSkuProgress();
        }

        private void ShowTrashcan()
        {
            if (!showingTrashcan)
            {
                checkMarkController.DragMode(true);

                // ShowTrashcanCleanup removes all three handlers together; ClickDetected also
                // removes itself when it closes the trashcan.
                InputManager.Instance.AnyTouchEnterRecognized += ClickDetected;
                checkMarkController.CheckMarkClickDownEvent += CheckMarkDragStarted;
                checkMarkController.CheckMarkClickUpEvent += CheckMarkDragStopped;

                // The idle trigger stops the shake, and saving the feature as on keeps OnEnable
                // and CheckTriggerConfetti from triggering the shake again.
                animator.SetTrigger(showTrashcanID);
                animator.SetTrigger(checkmarkIdleID);
                showingTrashcan = true;

                // Takes ShowTrashcan off the button while the trashcan is open; ClickDetected and
                // animated resets add it back.
                EnableCheckmarkButton(false);

                checkmarkSetting.SetFeatureOn(true);
                PlayerPrefsSerializer.Save(checkmarkSetting.featurePath, checkmarkSetting);
            }
        }


        public void AllowDrag()
        {
            checkMarkController.ToggleDrag(true);
        }

        public void DoNotAllowDrag()
        {
            checkMarkController.ToggleDrag(false);
        }


        public void CheckMarkDragStarted(CheckMarkDragController checkMarkController, PointerEventData eventData)
        {
            checkMarkDragStarted = true;
            trashcan.CanDrop(true);
        }

        public void CheckMarkDragStopped(CheckMarkDragController checkMarkController)
        {
            checkMarkDragStarted = false;
        }


        /// <summary>
        /// Touches outside the MAIN zone, and any touch while the checkmark is being dragged, leave
        /// the trashcan open. Otherwise the close trigger plays, the button is re-armed and this
        /// handler unsubscribes itself.
        /// </summary>
        private void ClickDetected(InputManager.Zone zone, Vector2 position)
        {
            if (!zone.HasFlag(InputManager.Zone.MAIN))
            {
                return;
            }

            if (showingTrashcan && checkMarkDragStarted)
            {
                return;
            }

            animator.SetTrigger(closeTrashCanID);
            EnableCheckmarkButton(true);

            InputManager.Instance.AnyTouchEnterRecognized -= ClickDetected;
        }

        public void CloseProgressAnimationEnd()
        {
            CloseProgressAnimationEndEvent?.Invoke();
        }

        /// <summary>
        /// Clearing both flags lets the next tap open the trashcan again.
        /// </summary>
        public void ShowTrashcanCleanup()
        {
            showingTrashcan = false;
            checkMarkDragStarted = false;

            InputManager.Instance.AnyTouchEnterRecognized -= ClickDetected;
            checkMarkController.CheckMarkClickDownEvent -= CheckMarkDragStarted;
            checkMarkController.CheckMarkClickUpEvent -= CheckMarkDragStopped;
        }

        private void OnDestroy()
        {
            // Drops all ResetProgressEvent subscribers and the touch subscription, so InputManager
            // no longer calls back into the destroyed element.
            ResetProgressEvent = null;
            InputManager.Instance.AnyTouchEnterRecognized -= ClickDetected;
        }
    }
}
