/*
 * Rounds the slider up to the next multiple of 3 on every change.
 */
using UnityEngine;

namespace Tayx.Graphy.CustomizationScene
{
    public class ForceSliderToMultipleOf3 : MonoBehaviour
    {
        #region Variables -> Serialized Private

        [SerializeField] private UnityEngine.UI.Slider m_slider;

        #endregion

        #region Methods -> Private

        private void Start()
        {
            m_slider.onValueChanged.AddListener( UpdateValue );
        }

        private void UpdateValue( float value )
        {
            int valueCopy = (int)value;

            // For example, 100 has remainder 1, so 2 is added to give 102. Values of 300 and above
            // are only truncated. The callback that follows the assignment finds a multiple of 3
            // and stops there.
            if( valueCopy % 3 != 0 && valueCopy < 300 )
            {
                valueCopy += 3 - (valueCopy % 3);
            }
            
            m_slider.value = valueCopy;
        }

        #endregion
    }
}
