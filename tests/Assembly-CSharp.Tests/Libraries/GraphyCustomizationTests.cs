/*
 * Drives three slider helpers in a live engine: each test puts one helper on a new object, sets
 * the slider's value and reads back what the helper made of it. Started must run a frame before
 * any value is set, so the helper's startup has hooked the slider first.
 */
using Tayx.Graphy.CustomizationScene;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests.Libraries
{
    public class GraphyCustomizationTests : EngineTest
    {
        /// <summary>
        /// The Slider must already be on the object or a child once AddComponent returns. maxValue
        /// is raised to 10000 so values such as 3000 are not clamped by the slider's range before
        /// the helper sees them.
        /// </summary>
        private static Slider Started<T>() where T : MonoBehaviour
        {
            var go = new GameObject(typeof(T).Name);
            go.AddComponent<T>();
            var slider = go.GetComponentInChildren<Slider>();
            slider.maxValue = 10000;
            EngineHost.Frame();
            return slider;
        }

        [Fact]
        public void MultipleOf3SnapsUpBelow300()
        {
            var slider = Started<ForceSliderToMultipleOf3>();

            slider.value = 100;
            // 100 is not a multiple of 3, so it moves up to the next one, 102 = 34 × 3.
            Assert.Equal(102, slider.value);
            slider.value = 301;
            // At 300 and above the value is left alone, even though 301 is not a multiple of 3.
            Assert.Equal(301, slider.value);
        }

        [Fact]
        public void PowerOf2SnapsToTheNearestListedValue()
        {
            var slider = Started<ForceSliderToPowerOf2>();

            slider.value = 3000;
            // 3000 lies nearer 2048 than 4096 (952 against 1096).
            Assert.Equal(2048, slider.value);
            // A tie keeps the smaller one.
            slider.value = 384;
            // 384 is 128 from both 256 and 512.
            Assert.Equal(256, slider.value);
        }

        [Fact]
        public void TextShowsTheSliderValue()
        {
            var slider = Started<UpdateTextWithSliderValue>();

            slider.value = 42;
            // The Text sits on the slider's parent, not on the slider itself.
            Assert.Equal("42", slider.transform.parent.GetComponent<Text>().text);
        }
    }
}
