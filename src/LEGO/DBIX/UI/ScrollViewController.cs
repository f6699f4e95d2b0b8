using UnityEngine;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// Brings one item of the scroll view to the middle of the view. Shown with animation, the
    /// items slide in first (ScrollViewContentsAnimator on the content) and GotoItemDoneEvent is
    /// raised when they have arrived; then the shown tiles may play their completion celebration.
    /// </summary>
    public class ScrollViewController : MonoBehaviour
    {
        [SerializeField] private ScrollViewContentsAnimator contentsAnimator;

        public delegate void GotoItemDoneHandler();
        public event GotoItemDoneHandler GotoItemDoneEvent;

        private RectTransform content;
        private bool waitingForSlideIn;

        private void Awake()
        {
            content = contentsAnimator.GetComponent<RectTransform>();
            contentsAnimator.AnimationCompleteEvent += ContentsAnimator_AnimationCompleteEvent;
        }

        /// <summary>
        /// Stopping the slide-in puts the items in place, which also counts as arrived.
        /// </summary>
        public void StopAnimations()
        {
            contentsAnimator.StopAnimation();
        }

        /// <summary>
        /// index counts the active items of the content, in order. With immediately the view jumps
        /// and GotoItemDoneEvent is raised at once.
        /// </summary>
        public void SetFocusedItem(int index, bool immediately)
        {
            RectTransform item = GetActiveItem(index);

            if (item != null)
            {
                // Item positions are their centres from the content's left edge, as laid out by
                // the content's horizontal layout.
                RectTransform viewport = content.parent.GetComponent<RectTransform>();
                content.anchoredPosition = new Vector2(viewport.rect.width * 0.5f - item.anchoredPosition.x, content.anchoredPosition.y);
            }

            if (immediately || item == null)
            {
                StopAnimations();
                GotoItemDone();
            }
            else
            {
                contentsAnimator.StartAnimation();
                waitingForSlideIn = true;
            }
        }

        private RectTransform GetActiveItem(int index)
        {
            // Layout is forced first so the positions read are the laid-out ones.
            Canvas.ForceUpdateCanvases();

            int activeIndex = 0;
            for (int child = 0; child < content.childCount; child++)
            {
                Transform item = content.GetChild(child);
                if (item.gameObject.activeInHierarchy)
                {
                    if (activeIndex == index)
                    {
                        return item.GetComponent<RectTransform>();
                    }
                    activeIndex++;
                }
            }
            return null;
        }

        private void ContentsAnimator_AnimationCompleteEvent()
        {
            if (waitingForSlideIn)
            {
                GotoItemDone();
            }
        }

        private void GotoItemDone()
        {
            waitingForSlideIn = false;
            GotoItemDoneEvent?.Invoke();

            BaseElement[] elements = content.GetComponentsInChildren<BaseElement>();
            for (int i = 0; i < elements.Length; i++)
            {
                elements[i].CheckTriggerConfetti();
            }
        }
    }
}
