/*
 * Copies the slider's value into the Text on the same object whenever the value changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tayx.Graphy.CustomizationScene
{
    [RequireComponent( typeof( Text ) )]
    public class UpdateTextWithSliderValue : MonoBehaviour
    {
        [SerializeField] private UnityEngine.UI.Slider m_slider;
        
        private Text m_text;

        private void Start()
        {
            m_text = GetComponent<Text>();
            // Text is written only on change, so it keeps its initial content until the slider
            // first moves.
            m_slider.onValueChanged.AddListener( UpdateText );
        }

        private void UpdateText( float value )
        {
            m_text.text = value.ToString();
        }
    }
}
