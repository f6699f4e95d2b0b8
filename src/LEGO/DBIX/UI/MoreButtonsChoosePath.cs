/*
 * Extends the more-buttons panel of the path screen with an info button that opens an info panel
 * and a delete-progress button that starts the reset-progress animation. ChoosePathUI calls
 * ShowDeleteProgressButton to show or hide that button, and the button hides itself once the
 * bunch-in animation ends.
 */
using LEGO.DBIX.UI;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public class MoreButtonsChoosePath : MoreButtons
    {
        [SerializeField] private ToggleButton infoButton;
        [SerializeField] private GameObject infoPanel;
        [SerializeField] private ToggleButton deleteButton;
        [SerializeField] private ScrollViewContentsDeleteProgress deleteProgressAnimator;
        [SerializeField] private ChoosePathUI choosePathUI;

        protected override void Awake()
        {
            base.Awake();
            infoButton.onClick.AddListener(() => { infoPanel.SetActive(true); });
            deleteButton.onClick.AddListener(() => 
            { 
                // Scroll view animations on the path screen are stopped before the bunch-in
                // animation starts.
                choosePathUI.StopAnimations(); 
                deleteProgressAnimator.StartBunchInAnimation();
                DbixApplication.Instance.AudioManager.PlayDeleteButtonClickSound();
            }); 
            deleteProgressAnimator.BunchInAnimationEndedHandler += delegate { ShowDeleteProgressButton(false); };
        }

        public void ShowDeleteProgressButton(bool show)
        {
            deleteButton.gameObject.SetActive(show);
        }
    }
}
