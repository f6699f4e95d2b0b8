/*
 * Draws progress as a masked bar whose visible width snaps down to the largest configured stump
 * position that the scaled progress reaches.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public class ProgressBar : MonoBehaviour
    {
        [SerializeField] private RectTransform maskRectTransform;
        [SerializeField] private Image progressImage;
        [SerializeField] private Image progressImageBackground;
        [SerializeField] private Image highlight;
        [SerializeField] private float[] stumpsPositions;

        private float width;

        public void SetProgress(float progress)
        {
            // At zero progress the images are hidden, because the mask still keeps at least the
            // first stump's width.
            progressImageBackground.enabled = progress > Mathf.Epsilon;
            progressImage.enabled = progress > Mathf.Epsilon;
            highlight.enabled = progress > Mathf.Epsilon;

            width = progressImage.GetComponent<RectTransform>().rect.width;

            progress = Mathf.Clamp01(progress);

            // stumpsPositions must be non-empty and ascending. Example: with width 300, stumps
            // {20,100,200,300} and progress 0.5, the value 150 passes 20 and 100 and stops at 200,
            // so the mask width is 100.
            float stepSize = stumpsPositions[0];
            for (int i = 0; i < stumpsPositions.Length; i++)
            {
                if (progress * width < stumpsPositions[i] - Mathf.Epsilon)
                    break;

                stepSize = stumpsPositions[i];
            }

            maskRectTransform.sizeDelta = new Vector2(stepSize, maskRectTransform.sizeDelta.y);
        }
    }
}
