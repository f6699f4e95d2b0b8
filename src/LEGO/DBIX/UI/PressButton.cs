/*
 * A Button that plays a "Press" animator trigger on every click and swaps its image sprite on
 * state changes instead of using the base transition. It keeps a stored color: SetColor sets it,
 * entering Disabled saves the image's current color into it, and it is written back on
 * enable-state changes and OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public class PressButton : Button
    {
        [SerializeField]
        private Image highlightImage;

        [SerializeField]
        private Image buttonImage;

        private int PressAnimationID = Animator.StringToHash("Press");
        private Animator myAnimator;
        private Color color;

        protected override void Awake()
        {
            myAnimator = GetComponent<Animator>();
            SetupClickListener();
        }

        public void SetColor(Color color)
        {
            this.color = color;
        }

        public void SetupClickListener()
        {
            onClick.AddListener(() => myAnimator.SetTrigger(PressAnimationID));
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            buttonImage.color = color;
        }

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            if(highlightImage != null)
            {
                highlightImage.gameObject.SetActive(state != SelectionState.Disabled);
            }

            // Disabled saves the live image color before switching sprite, so the next
            // non-disabled transition or OnDisable restores it. Every other state shows the
            // pressed sprite.
            if(state == SelectionState.Disabled)
            {
                color = buttonImage.color;
                buttonImage.sprite = spriteState.disabledSprite;
                return;
            }

            buttonImage.sprite = spriteState.pressedSprite;
            buttonImage.color = color;
        }
    }
}
