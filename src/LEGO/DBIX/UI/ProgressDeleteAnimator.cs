/*
 * Fires the Show trigger on an Animator cached from this GameObject in Awake.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class ProgressDeleteAnimator : MonoBehaviour
    {
        private Animator animator;

        /// <summary>
        /// Hashed once per instance, so each trigger call skips the string lookup.
        /// </summary>
        private int ShowID = Animator.StringToHash("Show");

        private void Awake()
        {
            animator = GetComponent<Animator>();
        }

        public void ShowTrashcan()
        {
            animator.SetTrigger(ShowID);
        }
    }
}
