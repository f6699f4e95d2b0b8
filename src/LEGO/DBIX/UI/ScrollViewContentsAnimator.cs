/*
 * Slides the active children of a horizontal layout in from a side offset, one after another, and
 * then hands control back to the layout. SlideInItems records each child's laid-out position,
 * moves the child out by initialOffset and disables the HorizontalLayoutGroup so positions can be
 * set freely. MoveTransform coroutines then carry each child back to its position. StartAnimation
 * stops the previous run first, and StopAnimation re-enables the layout and shows the content at
 * once. AnimationCompleteEvent is raised from MoveTransform for items given the finish handler,
 * and from StopAnimation once per stopped coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using LEGO.Base;

namespace LEGO.DBIX.UI
{
    public class ScrollViewContentsAnimator : MonoBehaviour
    {
        [SerializeField] private ScrollViewData scrollViewData;
        [SerializeField] private CanvasGroup cg_Content;
        [SerializeField] private GameObjectLink loadingScreenLink;
        [SerializeField] private Canvas parentCanvas;

        public delegate void AnimationCompleteHandler();
        public event AnimationCompleteHandler AnimationCompleteEvent;

        /// <summary>
        /// Parallel lists filled by SlideInItems, where index v in one list matches index v in the
        /// other.
        /// </summary>
        private List<Vector2> targetPositions = new List<Vector2>();
        private List<RectTransform> transformList = new List<RectTransform>();
        /// <summary>
        /// Every coroutine started by a run, kept so StopAnimation can stop them.
        /// </summary>
        private List<Coroutine> startedCoroutinesList = new List<Coroutine>();

        private HorizontalLayoutGroup horizontalLayoutGroup;
        private float slideInDelay;
        /// <summary>
        /// Read once in Awake; items whose left edge lies past this width are treated as off
        /// screen.
        /// </summary>
        private float canvasWidth;


        void Awake()
        {
            horizontalLayoutGroup = GetComponent<HorizontalLayoutGroup>();
            // The loading screen's event sets the delay for the next slide-in; until it fires,
            // slideInDelay is 0.
            loadingScreenLink.gameObject.GetComponent<LoadingScreen>().WaitAfterLoadingEvent += SetSlideInDelay;

            canvasWidth = parentCanvas.GetComponent<RectTransform>().sizeDelta.x;
        }

        private void SetSlideInDelay()
        {
            slideInDelay = scrollViewData.delayRealTime;
        }

        public void StartAnimation()
        {
            StopAnimation();

            startedCoroutinesList.Add(StartCoroutine(SlideInItems()));
        }

        public void StopAnimation()
        {
            foreach (Coroutine coroutine in startedCoroutinesList)
            {
                if (coroutine != null)
                {
                    StopCoroutine(coroutine);
                }

                // Raised once per recorded coroutine, so a single stop can call listeners several
                // times.
                AnimationCompleteEvent?.Invoke();
            }

            startedCoroutinesList.Clear();

            // Restoring the layout and forcing a canvas update puts the children back at their
            // layout positions after an interrupted slide.
            horizontalLayoutGroup.enabled = true;
            Canvas.ForceUpdateCanvases();

            cg_Content.alpha = 1f;
        }

        IEnumerator SlideInItems()
        {
            cg_Content.alpha = 0;

            targetPositions.Clear();
            transformList.Clear();

            // The layout is forced first so the anchoredPositions recorded below are current.
            Canvas.ForceUpdateCanvases();
            int i = 0;

            for (int child = 0; child < transform.childCount; child++)
            {
                if (transform.GetChild(child).gameObject.activeInHierarchy == true)
                {
                    transformList.Add(transform.GetChild(child).GetComponent<RectTransform>());
                    // i counts only the children that were added, so it stays in step with
                    // transformList.
                    targetPositions.Add(transformList[i++].anchoredPosition);
                }
            }

            for (int v = 0; v < transformList.Count; v++)
            {
                // Start positions are the target x moved by initialOffset, where the slide starts.
                transformList[v].anchoredPosition = new Vector2(transformList[v].anchoredPosition.x + scrollViewData.initialOffset, transformList[v].anchoredPosition.y);
            }

            AnimationCompleteHandler finishedEvent = null;
            // With the layout off, the children keep the offset positions set above during the
            // wait.
            horizontalLayoutGroup.enabled = false;
            yield return Utils.WaitCO(slideInDelay);
            // Only the first run after the loading screen uses the configured delay; later runs
            // wait 0.25 s.
            slideInDelay = 0.25f;
            cg_Content.alpha = 1;

            for (int v = 0; v < transformList.Count; v++)
            {
                // Picks the last item whose left edge (x minus half its width) lies on the canvas.
                // Once set, finishedEvent stays set, so every later item also receives it.
                if ((v == transformList.Count - 1 && targetPositions[v].x - transformList[v].sizeDelta.x * 0.5f < canvasWidth) // last item on canvas
                  || (v + 1 < transformList.Count && targetPositions[v].x - transformList[v].sizeDelta.x * 0.5f < canvasWidth
                    && targetPositions[v + 1].x - transformList[v + 1].sizeDelta.x * 0.5f > canvasWidth)) // there is next item on canvas
                {
                    finishedEvent = AnimationCompleteEvent;
                }

                // This check uses the full width rather than half, so it differs from the one
                // above. Items that pass are animated with a sound and a stagger delay, and the
                // others jump straight to their target.
                if (targetPositions[v].x - transformList[v].sizeDelta.x < canvasWidth)
                {
                    DbixApplication.Instance.AudioManager.PlayFrameSnap();
                    startedCoroutinesList.Add(StartCoroutine(MoveTransform(transformList[v], targetPositions[v], finishedEvent)));
                    yield return Utils.WaitCO(scrollViewData.itemsDelay);
                }
                else
                {
                    startedCoroutinesList.Add(StartCoroutine(MoveTransform(transformList[v], targetPositions[v])));
                }
            }
        }

        IEnumerator MoveTransform(RectTransform rectTransform, Vector2 targetPosition, AnimationCompleteHandler animationCompleteHandler = null)
        {
          float timer = 0;

          // The same full-width test as in SlideInItems, so the items that pass it are the
          // animated ones.
          if (targetPosition.x - rectTransform.sizeDelta.x < canvasWidth)
          {
            while (timer < scrollViewData.slideInTime)
            {
              float value = scrollViewData.slideInCurve.Evaluate(timer / scrollViewData.slideInTime);

              // Example: target x 100, initialOffset 500 and a curve value of 0.4 give x 300; a
              // value of 0 lands exactly on the target.
              rectTransform.anchoredPosition = new Vector2(targetPosition.x + scrollViewData.initialOffset * value, targetPosition.y);

              timer += Time.deltaTime;

              yield return null;
            }
          }

          // Sets the exact target because the last timer step can overshoot the curve's end, and
          // skipped items never entered the loop.
          rectTransform.anchoredPosition = new Vector2(targetPosition.x, targetPosition.y);

          if (animationCompleteHandler != null)
          {
            // The item carrying the handler turns the layout back on before the listeners run.
            horizontalLayoutGroup.enabled = true;

            animationCompleteHandler?.Invoke();
          }
        }
    }
}
