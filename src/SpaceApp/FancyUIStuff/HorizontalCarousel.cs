/*
 * Lays out the panel's direct children in one row at a fixed spacing and sizes the panel to fit
 * them; it runs on Start and can be called again after the children change.
 */
using UnityEngine;

namespace SpaceApp.FancyUIStuff
{
    public class HorizontalCarousel : MonoBehaviour
    {
        [SerializeField] private RectTransform panel;
        [SerializeField] private int btnDistance;

        private RectTransform[] elements;
        private int bttnsLength;

        protected virtual void Start()
        {
            Setup();
        }

        public void Setup(bool repaintWithLastColor = false)
        {
            bttnsLength = panel.childCount;


            elements = new RectTransform[bttnsLength];

            var i = 0;
            while (i < bttnsLength)
            {
                elements[i] = panel.GetChild(i).GetComponent<RectTransform>();
                if (elements[i] != null)
                {
                    // Children are placed btnDistance apart starting at x 50, all at y 100; with
                    // btnDistance 200 and three children, x is 50, 250 and 450.
                    elements[i].anchoredPosition = new Vector2(50 + i * btnDistance, 100);
                }
                i++;
            }

            // The panel width is btnDistance times the child count (600 in that example), and its
            // height is kept.
            panel.sizeDelta = new Vector2(btnDistance * bttnsLength, panel.rect.height);
        }
    }
}
