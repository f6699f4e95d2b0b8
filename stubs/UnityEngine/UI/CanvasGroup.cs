// Stand-in for the Unity engine's CanvasGroup (UnityEngine): only the members this project calls.
using System;

namespace UnityEngine
{
    public partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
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
