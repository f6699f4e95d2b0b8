/*
 * Snaps the slider to the nearest value in a fixed table of powers of 2 each time it changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tayx.Graphy.CustomizationScene
{
    public class ForceSliderToPowerOf2 : MonoBehaviour
    {
        #region Variables -> Serialized Private

        [SerializeField] private UnityEngine.UI.Slider m_slider;

        #endregion
        
        #region Variables -> Private
        
        private Text m_text;
        private int[] m_powerOf2Values = {128, 256, 512, 1024, 2048, 4096, 8192};

        #endregion

        #region Methods -> Private

        private void Start()
        {
            m_slider.onValueChanged.AddListener( UpdateValue );
        }

        private void UpdateValue( float value )
        {
            int closest = 0;
            // If every difference is 100000 or more, closest stays 0 and the slider goes to 128.
            int currentClosestValue = 100000;

            for( int i = 0; i < m_powerOf2Values.Length; i++ )
            {
                int currentDifference = Mathf.Abs( (int) value - m_powerOf2Values[ i ] );

                // The strict comparison keeps the earlier entry on a tie. For example, 384 is 128
                // away from both 256 and 512, so it snaps to 256. Once snapped, the value matches
                // a table entry, so the callback the assignment triggers leaves it unchanged.
                if( currentDifference < currentClosestValue )
                {
                    currentClosestValue = currentDifference;
                    closest             = i;
                }
            }

            m_slider.value = m_powerOf2Values[ closest ];
        }

        #endregion
    }
}
