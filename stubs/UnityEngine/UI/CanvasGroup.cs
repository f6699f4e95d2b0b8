// Stand-in for the Unity engine's CanvasGroup (UnityEngine): only the members this project calls.
using System;

namespace UnityEngine
{
    public partial class CanvasGroup : Behaviour
    {
        private float _alpha = 1f;

        // Kept between 0 and 1, as the engine does.
        public float alpha
        {
            get { return _alpha; }
            set { _alpha = Mathf.Clamp01(value); }
        }

        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;

        // True when an enabled group on t or above it matches (e.g. turns input off).
        internal static bool Blocks(Transform t, Func<CanvasGroup, bool> match)
        {
            for (; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && match(group))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
