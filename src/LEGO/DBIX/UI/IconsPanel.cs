using UnityEngine;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// Holds the step icons (rotate, shooter, sticker) that DbixUI shows per step.
    /// </summary>
    public class IconsPanel : MonoBehaviour
    {
        /// <summary>
        /// Hides every icon when a build loads, so none is left over from the previous one; the
        /// first confirmed step shows the ones it needs.
        /// </summary>
        public void Init()
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }
        }
    }
}
