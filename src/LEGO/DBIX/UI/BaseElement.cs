using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// Common part of the tiles of the path chooser (models and paths): a clickable cover picture
    /// in the franchise colours, a checkmark, and the completion animation triggers.
    /// </summary>
    public class BaseElement : MonoBehaviour
    {
        [Header("Base")]
        [SerializeField] protected Image mainImage;
        [SerializeField] protected GameObject checkMark;
        [SerializeField] private Image frameImage;
        [SerializeField] private Image checkMarkImage;

        protected int completeTriggerID = Animator.StringToHash("Complete");
        protected int justCompletedTriggerID = Animator.StringToHash("JustCompleted");

        /// <summary>
        /// Optional: tiles without an Animator skip the completion animations.
        /// </summary>
        protected Animator animator;
        /// <summary>
        /// Read when asked, as Init runs on a tile that is still inactive and has not woken yet.
        /// </summary>
        protected Button button => GetComponent<Button>();

        /// <summary>
        /// Camera that renders the tiles' confetti; set by the owner on Init.
        /// </summary>
        protected GameObject particleCamera;

        /// <summary>
        /// Position among the tiles shown together, passed back by the click action.
        /// </summary>
        public int indexInList { get; set; }

        protected virtual void Awake()
        {
            animator = GetComponent<Animator>();
        }

        protected virtual void SetColors(Color primaryColor, Color secondaryColor)
        {
            frameImage.color = primaryColor;
            checkMarkImage.color = secondaryColor;
        }

        /// <summary>
        /// Turns the confetti camera back on; subclasses then play their celebration if one is due.
        /// </summary>
        public virtual void CheckTriggerConfetti()
        {
            particleCamera.SetActive(true);
        }

        public Sprite CreateSpriteFromTexture(Texture2D tex)
        {
            return Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }

        public void SetSprite(Sprite s)
        {
            mainImage.sprite = s;
        }
    }
}
