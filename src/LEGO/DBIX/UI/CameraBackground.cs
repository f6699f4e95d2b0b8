using UnityEngine;
using UnityEngine.UI;

using LEGO.Base;
using LEGO.Base.Assets;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// Shows the franchise background behind the camera's view while enabled; the path chooser
    /// disables it while it shows its own background.
    /// </summary>
    public class CameraBackground : MonoBehaviour
    {
        [SerializeField] private RawImage backgroundImage;

        private void OnEnable()
        {
            backgroundImage.gameObject.SetActive(true);
        }

        private void OnDisable()
        {
            backgroundImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// Loads the texture from the same FranchiseBackgrounds folder as the loading screen
        /// background.
        /// </summary>
        public void SetTexture(string textureName)
        {
            backgroundImage.texture = AssetCache.GetLazyLoadResourceEntity<Texture2D>(LEGOApplication.Active.AppName + AssetCache.PATH_SEPARATOR + AssetCache.FRANCHISE_BACKGROUNDS_PATH + textureName);
        }
    }
}
