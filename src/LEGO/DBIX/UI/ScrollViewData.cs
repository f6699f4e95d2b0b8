using UnityEngine;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// Timings of the slide-in that ScrollViewContentsAnimator plays on the scroll view items.
    /// </summary>
    [CreateAssetMenu(menuName = "DATA/Scroll View Data")]
    public class ScrollViewData : ScriptableObject
    {
        /// <summary>
        /// Wait before the first slide-in after the loading screen, in seconds.
        /// </summary>
        public float delayRealTime;
        /// <summary>
        /// Offset of the items at the start of the slide-in.
        /// </summary>
        public float initialOffset;
        /// <summary>
        /// Wait between two items starting to slide, in seconds.
        /// </summary>
        public float itemsDelay;
        public float slideInTime;
        public AnimationCurve slideInCurve = new AnimationCurve();
    }
}
