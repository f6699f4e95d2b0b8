/*
 * Builds the label drawn over a sticker part in the parts panel. The label is a framed background
 * sized to the part's bounds and tilted to the camera angle, with the sticker number beside it on
 * its own backing. Setup parents the layer to the part and reads the part's bounds, scale and
 * sticker draft. StickerLabelExtraPadding then holds the world point just right of the number.
 */
using LEGO.DBIX.Model;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

namespace LEGO.DBIX.UI.EOP
{
    public class EopStickerLayer : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer bgSprite;
        [SerializeField] private SpriteRenderer bgFrameSprite;
        [SerializeField] private SpriteRenderer flipSprite;
        [SerializeField] private SpriteRenderer numberBg;
        [SerializeField] private TextMeshPro stickerNumber;

        public Vector3 StickerLabelExtraPadding { get; private set; }

        private readonly float margin = 0.04f;
        private StepBrick stepBrick;

        /// <summary>
        /// Heights are divided by sin(90° - cameraAngle), the cosine of the angle, so they still
        /// cover the bounds when seen tilted. For example, at 30° the divisor is about 0.866, so a
        /// height of 1 becomes about 1.155.
        /// </summary>
        public void Setup(StepBrickEop stepBrickEop, float cameraAngle, float fontSize)
        {
            stepBrick = stepBrickEop.StepBrick;

            Bounds bounds = stepBrick.BrickBounds;
            float brickScale = stepBrickEop.StepBrick.transform.localScale.x;
            float inverseScale = 1 / brickScale;

            transform.SetParent(stepBrickEop.transform, true);
            transform.localScale = stepBrick.transform.localScale;
            // The inverse of the part's x scale cancels that scale on the number on all axes, so
            // fontSize acts in unscaled units.
            stickerNumber.transform.localScale = new Vector3(inverseScale, inverseScale, inverseScale);
            stickerNumber.fontSize = fontSize;
            // The cast means Setup expects the part's draft to be a StickerDraft.
            stickerNumber.text = (((StickerDraft)stepBrick.BrickDraft).StickerNumber);
            // Rebuilds the text mesh so the bounds read below match the new text.
            stickerNumber.ForceMeshUpdate();

            // Padding around the number; for example, a font size of 4 gives 0.5 on each side.
            float marginNumbers = fontSize / 8;

            float stickerNumberHeight = stickerNumber.bounds.size.y / Mathf.Sin((90f - cameraAngle) * Mathf.Deg2Rad);
            numberBg.size = new Vector2(stickerNumber.bounds.size.x + (marginNumbers * 2), stickerNumberHeight + (marginNumbers * 2));

            transform.Rotate(Vector3.right, cameraAngle);

            transform.position = new Vector3(bounds.center.x + bounds.extents.x,
                                            bounds.center.y + bounds.extents.y,
                                            bounds.center.z + bounds.extents.z);

            // The margin grows with the part's scale, and the whole size is then multiplied by the
            // inverse scale because the sprites sit under the scaled layer. For example, with
            // scale 2, angle 0 and 1 by 1 bounds, the margin is 0.08 and the size becomes 0.58 by
            // 0.58.
            float stickerSpriteMargin = (margin * brickScale);
            float bgSpriteHeight = bounds.size.y / Mathf.Sin((90f - cameraAngle) * Mathf.Deg2Rad);
            Vector2 size = new Vector2(bounds.size.x + (stickerSpriteMargin * 2), bgSpriteHeight + (stickerSpriteMargin * 2)) * inverseScale; //SIZE

            bgSprite.size = size;
            bgFrameSprite.size = size;

            bgSprite.transform.position = bounds.center;
            Vector3 pos = bgSprite.transform.position;
            // Places the number right of the background: the background's half width, the number's
            // half width and marginNumbers from the centre.
            pos.x += bgSprite.bounds.extents.x + stickerNumber.bounds.extents.x + marginNumbers;
            stickerNumber.transform.position = pos;

            // Separate local depths keep the background, flip sprite and number from sharing one
            // plane.
            bgSprite.transform.localPosition = new Vector3(bgSprite.transform.localPosition.x, bgSprite.transform.localPosition.y, 0.1f);
            flipSprite.transform.localPosition = new Vector3(flipSprite.transform.localPosition.x, flipSprite.transform.localPosition.y, -0.1f);

            stickerNumber.transform.localPosition = new Vector3(stickerNumber.transform.localPosition.x, stickerNumber.transform.localPosition.y, -0.05f);

            // Lifts the parent part by the same margin that pads the background.
            transform.parent.localPosition = new Vector3(transform.parent.localPosition.x, transform.parent.localPosition.y + stickerSpriteMargin, transform.parent.localPosition.z);

            // The x value sits just past the number's right edge plus its padding.
            StickerLabelExtraPadding = new Vector3(pos.x + stickerNumber.bounds.extents.x + marginNumbers, pos.y, pos.z);
        }

        /// <summary>
        /// Editor-only outline of the number's text bounds in blue; the previous gizmo colour is
        /// restored afterwards.
        /// </summary>
        private void OnDrawGizmos()
        {
            Color storedColor = Gizmos.color;
            Gizmos.color = Color.blue;
            Gizmos.DrawWireCube(stickerNumber.transform.position + stickerNumber.bounds.center, stickerNumber.bounds.size);
            Gizmos.color = storedColor;
        }
    }
}
