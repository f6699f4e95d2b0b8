using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// Deletes the progress of all the model's paths at once. The path tiles bunch up onto the
    /// first one and a trashcan shows; dropping the bunch's checkmark on it resets every path and
    /// the tiles spread out again. Sits on the scroll view content, beside ScrollViewContentsAnimator.
    /// </summary>
    public class ScrollViewContentsDeleteProgress : MonoBehaviour
    {
        [SerializeField] private ChoosePathUI choosePathUI;
        [SerializeField] private ProgressDeleteAnimator progressDeleteAnimator;
        [SerializeField] private TrashcanController trashcan;
        [SerializeField] private Animator animator;
        [SerializeField] private AnimationCurve bunchCurve;
        [SerializeField] private float bunchTime = 0.3f;

        public event Action BunchInAnimationEndedHandler;

        private int bunchInID = Animator.StringToHash("BunchIn");
        private int bunchOutID = Animator.StringToHash("BunchOut");
        private int progressDeletedID = Animator.StringToHash("ProgressDeleted");

        /// <summary>
        /// Trigger of the exit that leaves the progress as it is.
        /// </summary>
        public int BunchOutID { get { return bunchOutID; } }

        private HorizontalLayoutGroup horizontalLayoutGroup;
        private List<PathElement> pathElements = new List<PathElement>();
        private List<Vector2> laidOutPositions = new List<Vector2>();
        private Coroutine bunchCoroutine;

        private void Awake()
        {
            horizontalLayoutGroup = GetComponent<HorizontalLayoutGroup>();
            trashcan.ItemDroppedEvent += DeleteProgress;
        }

        /// <summary>
        /// Enters the reset view and gathers the shown path tiles onto the first one; when they are
        /// there the trashcan shows and the first tile's checkmark can be dragged.
        /// </summary>
        public void StartBunchInAnimation()
        {
            choosePathUI.EnterResetProgressView();

            pathElements.Clear();
            laidOutPositions.Clear();

            // Layout is forced first so the recorded positions are the laid-out ones the tiles
            // return to.
            Canvas.ForceUpdateCanvases();
            for (int child = 0; child < transform.childCount; child++)
            {
                PathElement pathElement = transform.GetChild(child).GetComponent<PathElement>();
                if (pathElement != null && pathElement.gameObject.activeInHierarchy)
                {
                    pathElement.ShowTrashcanCleanup();
                    pathElement.EnableCheckmarkButton(false);
                    pathElements.Add(pathElement);
                    laidOutPositions.Add(pathElement.GetComponent<RectTransform>().anchoredPosition);
                }
            }

            List<Vector2> bunchPositions = new List<Vector2>();
            for (int i = 0; i < laidOutPositions.Count; i++)
            {
                bunchPositions.Add(laidOutPositions[0]);
            }

            // The layout group is disabled so it does not undo the moves.
            horizontalLayoutGroup.enabled = false;
            animator.SetTrigger(bunchInID);
            MoveElements(bunchPositions, BunchInEnded);
        }

        /// <summary>
        /// Leaves the reset view: id is the animator trigger of the exit (BunchOutID when nothing
        /// was deleted), and the tiles spread back to their places.
        /// </summary>
        public void ExitProgressResetAnimation(int id)
        {
            animator.SetTrigger(id);
            trashcan.CanDrop(false);
            if (pathElements.Count > 0)
            {
                pathElements[0].CheckMarkController.DragMode(false);
            }

            MoveElements(laidOutPositions, BunchOutEnded);
        }

        private void BunchInEnded()
        {
            progressDeleteAnimator.ShowTrashcan();
            trashcan.CanDrop(true);
            if (pathElements.Count > 0)
            {
                pathElements[0].CheckMarkController.DragMode(true);
            }

            BunchInAnimationEndedHandler?.Invoke();
        }

        private void BunchOutEnded()
        {
            horizontalLayoutGroup.enabled = true;

            for (int i = 0; i < pathElements.Count; i++)
            {
                pathElements[i].UpdateProgress();
                pathElements[i].EnableCheckmarkButton(true);
            }

            pathElements.Clear();
            laidOutPositions.Clear();
        }

        /// <summary>
        /// The bunch's checkmark was dropped on the trashcan: every path's progress is cleared and
        /// saved without the tiles' own reset animation, then the view is left.
        /// </summary>
        private void DeleteProgress()
        {
            for (int i = 0; i < pathElements.Count; i++)
            {
                pathElements[i].ResetProgress(true, true);
            }

            ExitProgressResetAnimation(progressDeletedID);
            choosePathUI.ExitProgressResetView();
        }

        private void MoveElements(List<Vector2> targetPositions, Action onArrived)
        {
            if (bunchCoroutine != null)
            {
                StopCoroutine(bunchCoroutine);
            }
            bunchCoroutine = StartCoroutine(MoveElementsCoroutine(targetPositions, onArrived));
        }

        private IEnumerator MoveElementsCoroutine(List<Vector2> targetPositions, Action onArrived)
        {
            List<Vector2> startPositions = new List<Vector2>();
            for (int i = 0; i < pathElements.Count; i++)
            {
                startPositions.Add(pathElements[i].GetComponent<RectTransform>().anchoredPosition);
            }

            float timer = 0;
            while (timer < bunchTime)
            {
                float value = bunchCurve.Evaluate(timer / bunchTime);
                for (int i = 0; i < pathElements.Count; i++)
                {
                    pathElements[i].GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(startPositions[i], targetPositions[i], value);
                }

                timer += Time.deltaTime;
                yield return null;
            }

            for (int i = 0; i < pathElements.Count; i++)
            {
                pathElements[i].GetComponent<RectTransform>().anchoredPosition = targetPositions[i];
            }

            bunchCoroutine = null;
            onArrived();
        }
    }
}
