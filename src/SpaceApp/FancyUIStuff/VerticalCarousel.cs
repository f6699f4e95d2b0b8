/*
 * Moves a vertical stack of countdown timers down one slot per step and wraps one element back to
 * the top, so the list cycles endlessly. Setup collects each child's RectTransform and
 * CountdownTimer and takes the slot spacing from the first two children, so the panel needs at
 * least two. GoToNextTimer starts one animated step unless a step is already running or a
 * countdown, signalled by "msgCountdownActive", is active. After each step only one timer is
 * marked InView.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SpaceApp.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace SpaceApp.FancyUIStuff    {

    public class VerticalCarousel : MonoBehaviour
    {
        [SerializeField] private RectTransform panel;
        [SerializeField] private RectTransform center;
    
        private float btnDistance;

        private List<RectTransform> elements;
        private List<CountdownTimer> timers;
        private int bttnsLength;

        private int elementFurthestDown;
        private bool animating;

        private bool countingDown;

        private void OnEnable()
        {
            Messenger<bool>.AddListener("msgCountdownActive",DisableScrolling);
        }

        private void OnDisable()
        {
            Messenger<bool>.RemoveListener("msgCountdownActive",DisableScrolling);
        }

        /// <summary>
        /// Method can be used either to toggle scrolling on/off
        /// </summary>
        private void DisableScrolling(bool disabled)
        {
            countingDown = disabled;
        }

        protected virtual void Start()
        {
          Setup();
        }

        protected void Setup()
        {
            bttnsLength = panel.childCount;

            elements = new List<RectTransform>(bttnsLength);
            timers = new List<CountdownTimer>(bttnsLength);
            for (int i = 0; i < bttnsLength;i++)
            {
                elements.Add(panel.GetChild(i).GetComponent<RectTransform>());
                timers.Add(panel.GetChild(i).GetComponent<CountdownTimer>());
            }

            // elementFurthestDown indexes the element that the next step moves to the top; it
            // starts at the first child and advances by one each step, wrapping.
            elementFurthestDown = 0;
            timers[1].InView = true;
            btnDistance = Mathf.Abs(elements[0].anchoredPosition.y - elements[1].anchoredPosition.y);
            StartCoroutine(ActivateMaskAfterDelay());
        }

        IEnumerator ActivateMaskAfterDelay()
        {
            yield return new WaitForEndOfFrame();
            // The RectMask2D is enabled only after the first frame has finished, and the component
            // must exist on this object.
            GetComponent<RectMask2D>().enabled = true;
        }

        public void GoToNextTimer()
        {
            if (animating)
                return;

            if (countingDown)
                return;

            animating = true;
            StartCoroutine(GoDownCoroutine());
            // Listeners are told that a step began; no listener is required.
            Messenger.Broadcast("msgTimerStart", MessengerMode.DONT_REQUIRE_LISTENER);
        }

        IEnumerator GoDownCoroutine()
        {
            var t = 0f;
            List<float> positions = new List<float>(bttnsLength);
            foreach (var element in elements)
            {
                positions.Add(element.anchoredPosition.y);
            }

            // This is the top element's y before the step, where the wrapped element lands.
            float highestPosition = positions.Max();

            // t advances by twice the frame time, so the slide lasts about half a second.
            while (t < 1f)
            {
                var i = 0;
                foreach (var element in elements)
                {
                    element.anchoredPosition = new Vector2(element.anchoredPosition.x,
                        Mathf.Lerp(positions[i], positions[i] - btnDistance, t));
                    i++;
                }

                t += Time.deltaTime * 2f;
                yield return null;
            }

            // The final positions are set exactly, because the last lerp step stops short of t =
            // 1.
            var j = 0;
            foreach (var elem in elements)
            {
                elem.anchoredPosition = new Vector2(elem.anchoredPosition.x, positions[j] - btnDistance);
                j++;
            }

            foreach (var timer in timers)
            {
                timer.InView = false;
            }
            
            // The timer half the count past elementFurthestDown is shown; with four children and
            // elementFurthestDown 0, timers[2] becomes InView, then timers[3] on the next step.
            timers[(elementFurthestDown + bttnsLength/2) % bttnsLength].InView = true;

            // Every element has moved down one slot, which frees the top slot, so the element at
            // elementFurthestDown is placed there.
            elements[elementFurthestDown].anchoredPosition = new Vector2(elements[elementFurthestDown].anchoredPosition.x,highestPosition);
            elementFurthestDown++;
            elementFurthestDown %= bttnsLength;
            animating = false;
        }
    }
}
