/*
 * Runs the full-screen loading overlay. ShowLoadingScreen resets it for an entity, Update turns
 * that entity's progress into progress-bar animation steps, and CloseLoadingScreen either hides
 * the overlay at once or marks loading finished and waits for the kick-off. The wait ends when
 * cypCollider reports a collision or HideKickOffAnimation is called; both run
 * FinishedLoadingCoroutine, which fades the logo background and hides everything.
 * ShowPreloadingAnimation and ShowBackFromLoadingCoroutine are coroutines for the caller to run;
 * they fly a path image into the centre of the screen and back out. Flags such as finishedLoading,
 * runningPreloadAnimation and canShowKickOffScrceenAnimation are shared between these paths and
 * the per-frame Update.
 */
using System;
using System.Collections;
using LEGO.Base;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public class LoadingScreen : MonoBehaviour
    {
        [SerializeField] private Image startingBackgroundImage;
        [SerializeField] private RawImage loadingBackgroundImage;
        [SerializeField] private Image productImage;
        [SerializeField] private DBIXImageController cypCollider;
        [Space]
        [SerializeField] private AnimationCurve loadingAnimationCurve;
        [SerializeField] private AnimationCurve colorAnimationCurve;
        [SerializeField] private Image loadPathImage;
        /// <summary>
        /// Length in seconds of each lerp loop in the coroutines below. The preload runs two such
        /// loops back to back, so it lasts twice this long.
        /// </summary>
        [SerializeField] private float floatLoadImageTime = .7f;
        [SerializeField] private GameObject progressSlider;
        [SerializeField] private Animator[] loadingAnimators;
        [SerializeField] private Animator loadingProgressAnimator;
        [SerializeField] private float loadingProgressBarLLPos = -625f;
        [SerializeField] private float loadingProgressBarPos = -673f;
        [SerializeField] private Button backButton;
        
        
        
        /// <summary>
        /// Animator parameter hashes are computed once so triggers are not looked up by string each
        /// time.
        /// </summary>
        int kickOutAnimationID = Animator.StringToHash("Kickout");
        int endKickOutAnimationID = Animator.StringToHash("EndLoadingIdle");
        private int loadingProgress = Animator.StringToHash("LoadingProgress");
        private int resetLoadingProgress = Animator.StringToHash("ResetLoadingProgress");
        
        private bool runningPreloadAnimation = false;
        /// <summary>
        /// Anchored y that ShowLoadingScreen gives the progress bar. Awake starts it at
        /// loadingProgressBarLLPos, and ShowPreloadingAnimation switches it to
        /// loadingProgressBarPos. Nothing in this class sets it back, so later screens keep that
        /// height.
        /// </summary>
        private float loadingVerticalPos;

        /// <summary>
        /// Source of Progress() for Update; null reads as progress 0, and CloseLoadingScreen clears
        /// it.
        /// </summary>
        private Entity _entity;
        private Color loadingBackgroundColor;

        private Vector2 sliderTargetPosition;
        private Vector2 sliderStartPosition;
        private Vector2 loadImageStartPosition;
        private Vector2 loadImageTargetPosition;
        /// <summary>
        /// Set by ShowLoadingScreen and cleared by the preload animation and by the collision
        /// handler. While it is true, a non-forced CloseLoadingScreen waits for the kick-off
        /// instead of hiding the overlay.
        /// </summary>
        private bool canShowKickOffScrceenAnimation = false;
        /// <summary>
        /// lastProgress and lastStep record what Update last played, and playingStuck lets a
        /// LoadingStuck trigger fire only once until the step advances.
        /// </summary>
        private float lastProgress = 0f;
        private int lastStep = 0;
        private bool playingStuck = false;

        /// <summary>
        /// Set by BiPlayer's waiting event or by a deferred close; Update then treats progress as 1
        /// so the bar fills.
        /// </summary>
        private bool finishedLoading = false;
        public delegate void WaitAfterLoadingHandler();
        public event WaitAfterLoadingHandler WaitAfterLoadingEvent;
        
        public delegate void BackButtonPressedHandler();
        public event BackButtonPressedHandler BackButtonPressedEvent;

        private void Awake()
        {
            loadingVerticalPos = loadingProgressBarLLPos;
            
            // Clears listeners added from script, so BackButtonPressed is not registered twice.
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(BackButtonPressed);
        }

        private void Start()
        {
            // The default slider target is its placed position. ShowPreloadingAnimation replaces
            // it with a horizontally centred point.
            sliderTargetPosition = progressSlider.transform.position;
        }
        
        /// <summary>
        /// Starts the kick-off once the collider hits. Clearing the flag afterwards means a later
        /// non-forced CloseLoadingScreen hides the overlay directly instead of waiting again.
        /// </summary>
        private void Collider_TriggerHitEvent()
        {
            for (int i = 0; i < loadingAnimators.Length; i++)
            {
                loadingAnimators[i].SetTrigger(kickOutAnimationID);
            }

            StartCoroutine(FinishedLoadingCoroutine());

            canShowKickOffScrceenAnimation = false;
        }

        public void HideBackButton()
        {
            backButton.gameObject.SetActive(false);
        }

        public void BackButtonInteractable(bool interactable = true)
        {
            backButton.interactable = interactable;
        }

        public void SetLoadingBackgroundImage(Texture2D texture)
        {
            loadingBackgroundImage.texture = texture;
        }

        /// <summary>
        /// Flies the path sprite from startPosition to just above the screen centre while fading in
        /// the loading background. It then slides the progress bar in from off-screen left. With
        /// floatLoadImageTime at 0 both loops are skipped.
        /// </summary>
        public IEnumerator ShowPreloadingAnimation(Sprite pathSprite, Vector2 imageSize, Vector2 startPosition)
        {
            loadingVerticalPos = loadingProgressBarPos;
            
            // Resets the screen with no entity, which clears runningPreloadAnimation; it is set
            // only afterwards, so Update skips progress while the image moves.
            ShowLoadingScreen(null, false, false);
            runningPreloadAnimation = true;
            
            canShowKickOffScrceenAnimation = false;
            // Undoes the subscription ShowLoadingScreen just made. With the flag also false, no
            // collision starts a kick-off, and CloseLoadingScreen hides the overlay at once.
            cypCollider.CollisionEvent -= Collider_TriggerHitEvent;
            loadPathImage.gameObject.SetActive(true);
            progressSlider.gameObject.SetActive(true);
            
            // Forces layout so the positions read below reflect the objects just activated.
            Canvas.ForceUpdateCanvases();
            
            productImage.gameObject.SetActive(false);

            Color startColor = new Color(1, 1, 1, 0);
            Color targetColor = new Color(1, 1, 1, 1);

            loadingBackgroundImage.gameObject.SetActive(true);
            startingBackgroundImage.gameObject.SetActive(false);
            loadingBackgroundImage.color = startColor;
            
            loadPathImage.sprite = pathSprite;
            
            var loadPathImageRect = loadPathImage.GetComponent<RectTransform>();
            // Abs turns negative sizes into positive ones.
            loadPathImageRect.sizeDelta = new Vector2(Mathf.Abs(imageSize.x), Mathf.Abs(imageSize.y));
            
            
            loadPathImage.preserveAspect = true;

            loadImageStartPosition = startPosition;
            // Centre of the screen in pixels, raised by 100.
            loadImageTargetPosition = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f + 100);
            
            sliderTargetPosition = new Vector2(Screen.width * 0.5f, progressSlider.transform.position.y);
            // Mirrors the target's x to the negative side, e.g. -540 for a 1080-wide screen, so
            // the bar starts left of the screen at the same height.
            sliderStartPosition = new Vector2(-sliderTargetPosition.x, sliderTargetPosition.y);
            progressSlider.transform.position = sliderStartPosition;
            
            float timer = 0;
            while (timer < floatLoadImageTime)
            {
                timer += Time.deltaTime;
                
                loadPathImageRect.position = Vector2.Lerp(loadImageStartPosition, loadImageTargetPosition,
                    loadingAnimationCurve.Evaluate(timer / floatLoadImageTime));

                loadingBackgroundImage.color = Color.Lerp(startColor, targetColor, colorAnimationCurve.Evaluate(timer / floatLoadImageTime));

                // Keeps the bar pinned off-screen while the image moves, in case layout shifts it.
                progressSlider.transform.position = sliderStartPosition;

                yield return null;
            }

            timer = 0;
            // The second loop slides the bar to centre only after the image has arrived.
            while (timer < floatLoadImageTime)
            {
                timer += Time.deltaTime;

                progressSlider.transform.position = Vector2.Lerp(sliderStartPosition, sliderTargetPosition,
                    loadingAnimationCurve.Evaluate(timer / floatLoadImageTime));
                yield return null;
            }

            runningPreloadAnimation = false;
        }

        /// <summary>
        /// Reverse of the preload: the path image moves from where it is to targetPosition while
        /// the background fades out. Input stays locked throughout.
        /// </summary>
        public IEnumerator ShowBackFromLoadingCoroutine(Vector2 targetPosition, Action action)
        {
            InputManager.Instance.SetLockedZones(InputManager.Zone.ALL);
            // Halts coroutines started on this component, such as FinishedLoadingCoroutine, so
            // they cannot hide the overlay or unlock input partway through this animation.
            StopAllCoroutines();

            loadPathImage.gameObject.SetActive(true);
            startingBackgroundImage.gameObject.SetActive(false);
            
            var loadPathImageRect = loadPathImage.GetComponent<RectTransform>();
            
            // Keeps the current RGB values and animates only alpha, from 1 to 0.
            Color startColor = new Color(loadingBackgroundImage.color.r, loadingBackgroundImage.color.g, loadingBackgroundImage.color.b, 1);
            Color targetColor = new Color(loadingBackgroundImage.color.r, loadingBackgroundImage.color.g, loadingBackgroundImage.color.b, 0);
            loadingBackgroundImage.color = startColor;

            progressSlider.gameObject.SetActive(false);
            Vector2 startPosition = loadPathImageRect.position;
            
            float timer = 0;
            while (timer < floatLoadImageTime)
            {
                timer += Time.deltaTime;
                
                loadPathImageRect.position = Vector2.Lerp(startPosition, targetPosition, loadingAnimationCurve.Evaluate(timer / floatLoadImageTime));

                loadingBackgroundImage.color = Color.Lerp(startColor, targetColor, colorAnimationCurve.Evaluate(timer / floatLoadImageTime));
                yield return null;
            }

            action?.Invoke();
            // This is a non-forced close, so if a kick-off is still allowed it raises
            // WaitAfterLoadingEvent instead of hiding the overlay.
            CloseLoadingScreen();
            InputManager.Instance.SetLockedZones(InputManager.Zone.NONE);
        }

        public void ShowLogoScreen()
        {
            gameObject.SetActive(true);
            startingBackgroundImage.gameObject.SetActive(true);
            productImage.gameObject.SetActive(true);
        }

        /// <summary>
        /// Resets all loading state for a new load: back button, logo visibility, progress
        /// counters, kick-off collision hook and the BiPlayer finished hook. The progress bar is
        /// placed at loadingVerticalPos.
        /// </summary>
        public void ShowLoadingScreen(Entity entity, bool showAppLogo, bool showBackButton = false)
        {
            backButton.gameObject.SetActive(showBackButton);
            backButton.interactable = true;
            
            gameObject.SetActive(true);
            runningPreloadAnimation = false;

            loadingProgressAnimator.gameObject.SetActive(true);
            
            startingBackgroundImage.gameObject.SetActive(showAppLogo);
            productImage.gameObject.SetActive(showAppLogo);
            
            // Update clears this trigger once progress starts being drawn.
            loadingProgressAnimator.SetTrigger(resetLoadingProgress);
            
            
            SetLoadingEntity(entity);
            
            canShowKickOffScrceenAnimation = true;
            // Removing the handler before adding it keeps it subscribed exactly once across
            // repeated calls. The same pattern is used for the static BiPlayer event below.
            cypCollider.CollisionEvent -= Collider_TriggerHitEvent;
            cypCollider.CollisionEvent += Collider_TriggerHitEvent;
            lastProgress = 0f;
            playingStuck = false;
            lastStep = 0;
            BiPlayer.BiLoadedWaitingEvent -= FinishedLoading;
            BiPlayer.BiLoadedWaitingEvent += FinishedLoading;
            finishedLoading = false;

            var anchored = progressSlider.GetComponent<RectTransform>().anchoredPosition;
            progressSlider.GetComponent<RectTransform>().anchoredPosition = new Vector2(anchored.x, loadingVerticalPos);
            progressSlider.SetActive(true);
        }

        public void HideKickOffAnimation()
        {
            // Coroutines cannot be started on an inactive object, so nothing happens when the
            // overlay is hidden.
            if (isActiveAndEnabled)
            {
                for (int i = 0; i < loadingAnimators.Length; i++)
                {
                    loadingAnimators[i].SetTrigger(endKickOutAnimationID);
                }

                StartCoroutine(FinishedLoadingCoroutine());
            }
        }

        /// <summary>
        /// With force false and a kick-off still allowed, this only marks loading finished and
        /// notifies listeners, leaving the overlay up until the kick-off runs. Otherwise every part
        /// is hidden at once.
        /// </summary>
        public void CloseLoadingScreen(bool force = false)
        {
            _entity = null;
            
            backButton.gameObject.SetActive(false);
            
            if (!force && canShowKickOffScrceenAnimation)
            {
                WaitAfterLoadingEvent?.Invoke();
                finishedLoading = true;
            }
            else
            {
                gameObject.SetActive(false);
                loadingProgressAnimator.gameObject.SetActive(false);
                progressSlider.gameObject.SetActive(false);
                loadPathImage.gameObject.SetActive(false);
                loadingBackgroundImage.gameObject.SetActive(false);
            }
            
            // Restores full logo alpha so the next showing starts opaque after
            // FinishedLoadingCoroutine faded it.
            startingBackgroundImage.color = new Color(startingBackgroundImage.color.r, startingBackgroundImage.color.g, startingBackgroundImage.color.b, 1);
        }

        private void FinishedLoading()
        {
            finishedLoading = true;
            backButton.gameObject.SetActive(false);
        }

        private IEnumerator FinishedLoadingCoroutine()
        {
            // Input stays locked until the fade ends and the overlay is hidden.
            InputManager.Instance.SetLockedZones(InputManager.Zone.ALL);
            
            float timer = 0;
            
            Color startColor = new Color(startingBackgroundImage.color.r, startingBackgroundImage.color.g, startingBackgroundImage.color.b, 1);
            Color targetColor = new Color(startingBackgroundImage.color.r, startingBackgroundImage.color.g, startingBackgroundImage.color.b, 0);
            while (timer < floatLoadImageTime)
            {
                timer += Time.deltaTime;

                startingBackgroundImage.color = Color.Lerp(startColor, targetColor,
                    colorAnimationCurve.Evaluate(timer / floatLoadImageTime));

                yield return null;
            }

            progressSlider.SetActive(false);
            loadPathImage.gameObject.SetActive(false);
            loadingBackgroundImage.gameObject.SetActive(false);
            gameObject.SetActive(false);
            // Once the overlay is hidden, the logo colour is restored to full alpha for the next
            // use.
            startingBackgroundImage.color = startColor;
            
            loadingProgressAnimator.gameObject.SetActive(false);
            
            InputManager.Instance.SetLockedZones(InputManager.Zone.NONE);
        }

        public void SetLoadingEntity(Entity entity)
        {
            this._entity = entity;
        }

        private void Update()
        {
            // Progress is drawn only while the bar's animator is visible and no preload animation
            // is moving it.
            if (loadingProgressAnimator != null && loadingProgressAnimator.gameObject.activeInHierarchy && !runningPreloadAnimation)
            {
                var progress = finishedLoading ? 1f : _entity == null ? 0f : _entity.Progress();
                
                // The clamped result is truncated, so a value of 4.7 becomes step 4. The step
                // always lies between 1 and 10.
                int currentStep = (int) Mathf.Clamp(Utils.Remap(progress, 0, 1, 1, 10), 1, 10);

                // Progress lower than the last played value is ignored, so the bar never moves
                // backwards.
                if (progress >= lastProgress)
                {
                    // A reset trigger still pending from ShowLoadingScreen is cleared once real
                    // progress comes in.
                    if (loadingProgressAnimator.GetBool(resetLoadingProgress))
                    {
                        loadingProgressAnimator.ResetTrigger(resetLoadingProgress);
                    }

                    if (currentStep > lastStep)
                    {
                        // Jumps the progress state to a normalized time equal to progress.
                        // lastProgress changes only here, when the step rises.
                        loadingProgressAnimator.Play(loadingProgress, 0, progress);
                        lastProgress = progress;
                        playingStuck = false;
                    }
                    else if (!playingStuck && currentStep != 10)
                    {
                        // When the step has not risen, the step-specific trigger, e.g.
                        // "LoadingStuck3", fires once. Step 10 is skipped because loading is
                        // complete there.
                        loadingProgressAnimator.SetTrigger("LoadingStuck" + currentStep);
                        playingStuck = true;
                    }

                    lastStep = currentStep;
                }
            }
        }

        private void BackButtonPressed()
        {
            BackButtonPressedEvent?.Invoke();
            // Downloads are stopped and the overlay is force-closed, skipping the kick-off wait,
            // before leaving for the parent app.
            RequestOperator.Instance.StopDownloads();
            CloseLoadingScreen(true);
            DbixApplication.Instance.ExitToParentApp();
        }
    }
}
