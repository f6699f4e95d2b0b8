/*
 * Opens and closes a menu of extra buttons by firing animator triggers, swapping the button's
 * sprite to match, and passing the new state to the audio manager; re-enabling the object resets
 * it to closed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public class MoreButtons : MonoBehaviour
    {
        [SerializeField]
        private GameObject moreButtonImage = null;
        [SerializeField]
        private Sprite menuOpenSprite = null;
        [SerializeField]
        private Sprite menuClosedSprite = null;

        private bool state = false;
        private int showButtonsID = Animator.StringToHash("ShowButtons");
        private int hideButtonsID = Animator.StringToHash("HideButtons");
        private Animator animator;

        protected virtual void Awake()
        {
            animator = GetComponent<Animator>();
        }

        /// <summary>
        /// With toggle true the state flips; with false the call can only close, so an already
        /// closed menu returns early without any trigger, sprite change or audio call.
        /// </summary>
        public void ToggleOnOff(bool toggle = true)
        {
            if (toggle)
            {
                state = !state;
            }
            else
            {
                if (!state)
                {
                    return;
                }
                state = false;
            }
            if (state)
            {
                animator.SetTrigger(showButtonsID);
                moreButtonImage.GetComponent<Image>().sprite = menuOpenSprite;
            }
            else
            {
                animator.SetTrigger(hideButtonsID);
                moreButtonImage.GetComponent<Image>().sprite = menuClosedSprite;
            }
            // Receives true when the menu has just opened.
            DbixApplication.Instance.AudioManager.ToggleHidden(state);
        }

        private void OnEnable()
        {
            // Resets to closed without firing the hide trigger.
            state = false;
            moreButtonImage.GetComponent<Image>().sprite = menuClosedSprite;
        }
    }
}
