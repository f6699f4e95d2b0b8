using TMPro;
using UnityEngine;

namespace LEGO.DBIX
{
    /// <summary>
    /// Renders a bag number into a texture for the bag's print: the number is written into a text
    /// that only the snapshot camera sees, and that camera takes a picture of it.
    /// </summary>
    public class BagNumberGenerator : MonoBehaviour
    {
        [SerializeField] private BagNumberGeneratorLink bagNumberGeneratorLink;
        [SerializeField] private SnapshotCamera snapshotCamera;
        [SerializeField] private TextMeshPro numberText;
        [SerializeField] private int textureWidth = 256;
        [SerializeField] private int textureHeight = 256;

        private void Awake()
        {
            bagNumberGeneratorLink.bagNumberGenerator = this;
        }

        /// <summary>
        /// Each call makes a new texture.
        /// </summary>
        public Texture GenerateNumber(int number)
        {
            numberText.text = number.ToString();
            return snapshotCamera.TakeSnapshot(textureWidth, textureHeight);
        }
    }
}
