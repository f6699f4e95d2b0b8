using System;

using UnityEngine;
using UnityEngine.UI;

using LEGO.Base;
using LEGO.DBIX.Model;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// Tile for one model of the SKU: shows its cover and how many of its paths are complete, and
    /// plays the model completion effects once.
    /// </summary>
    public class SubmodelElement : BaseElement
    {
        private float _waitBeforeCompletionSound = 0.4f;

        [Space]
        [Header("Specific")]
        [SerializeField] private ProgressBar progressSlider;
        [SerializeField] private Image sliderBackgroundImage;

        private Submodel _submodel;
        private SubmodelProgress _submodelProgress;

        private void OnEnable()
        {
            // The chooser re-enables model tiles when coming back from the paths, so the progress
            // is refreshed here.
            UpdateProgress();

            if (_submodelProgress.IsSubmodelCompleted() && _submodelProgress.playedCompletedAnimation && animator != null)
            {
                animator.SetTrigger(completeTriggerID);
            }
        }

        /// <summary>
        /// Must run before the object is enabled, since OnEnable reads the progress set here.
        /// </summary>
        public void Init(Submodel submodel, SubmodelProgress submodelProgress, RectTransform contentParentRect, Action<Submodel, int, bool> buttonAction, Color primaryColor, Color secondaryColor, GameObject particleCamera)
        {
            SetColors(primaryColor, secondaryColor);
            _submodel = submodel;
            _submodelProgress = submodelProgress;

            // Model covers are loaded only when the configuration asks for them and the recipe
            // names one.
            if (submodel.CoverAsset != null)
            {
                SetSprite(CreateSpriteFromTexture(submodel.CoverAsset.Texture));
            }

            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                DbixApplication.Instance.AudioManager.PlayGenericClickSound();
                buttonAction(_submodel, indexInList, false);
            });

            this.particleCamera = particleCamera;
        }

        protected override void SetColors(Color primaryColor, Color secondaryColor)
        {
            base.SetColors(primaryColor, secondaryColor);
            sliderBackgroundImage.color = secondaryColor;
        }

        /// <summary>
        /// The bar shows the share of completed paths, e.g. 2 of 4 gives 0.5.
        /// </summary>
        private void UpdateProgress()
        {
            int completed = 0;
            for (int i = 0; i < _submodelProgress.pathsProgressList.Count; i++)
            {
                if (_submodelProgress.pathsProgressList[i].Completed)
                {
                    completed++;
                }
            }

            progressSlider.SetProgress((float)completed / _submodelProgress.pathsProgressList.Count);
        }

        public override void CheckTriggerConfetti()
        {
            base.CheckTriggerConfetti();

            // The played flag is saved straight away so the celebration runs only once per
            // completion; a path reset clears it again.
            if (_submodelProgress.IsSubmodelCompleted() && !_submodelProgress.playedCompletedAnimation)
            {
                _submodelProgress.playedCompletedAnimation = true;

                DbixApplication.Instance.BiProgressTracker.SaveSkuProgress();

                animator.SetTrigger(justCompletedTriggerID);

                StartCoroutine
                (
                    Utils.WaitAndActionCo
                    (
                        _waitBeforeCompletionSound,
                        () => { DbixApplication.Instance.AudioManager.PlayOnModelCompleteSound(true); }
                    )
                );
            }
        }
    }
}
