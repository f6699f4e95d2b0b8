using System.Linq;
using SpaceApp.FancyUIStuff;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests.Space
{
    public class CountdownCarouselTests : EngineTest
    {
        private VerticalCarousel _carousel;
        private RectTransform[] _cards;
        private CountdownTimer[] _timers;
        private Image _stopImage;
        private Button _stopButton;
        private CanvasGroup _indicator;

        /// <summary>The missions tab's carousel as the app starts: four cards a hundred apart, the lowest first.</summary>
        private void Start()
        {
            EmbeddingAppTests.Start();
            _carousel = GameObject.Find("Countdown").GetComponent<VerticalCarousel>();
            _cards = Enumerable.Range(0, 4).Select(i => (RectTransform)GameObject.Find("Timer" + i).transform).ToArray();
            _timers = _cards.Select(c => c.GetComponent<CountdownTimer>()).ToArray();
            _stopImage = GameObject.Find("StopTimer").GetComponent<Image>();
            _stopButton = _stopImage.GetComponent<Button>();
            _indicator = GameObject.Find("Indicator").GetComponent<CanvasGroup>();
        }

        private static void Next(float seconds)
        {
            Assert.True(UIInput.Click("NextTimer"));
            EngineHost.Run(seconds);
        }

        private float[] Heights() => _cards.Select(c => c.anchoredPosition.y).ToArray();

        private bool[] InView() => _timers.Select(t => t.InView).ToArray();

        /// <summary>Whether the indicator's alpha both falls to 0 and climbs back over the next seconds.</summary>
        private bool Pulsates(float seconds)
        {
            float low = 1f, highAfterLow = 0f;
            for (float t = 0; t < seconds; t += EngineHost.FrameStep)
            {
                EngineHost.Frame();
                low = Mathf.Min(low, _indicator.alpha);
                if (low == 0f) highAfterLow = Mathf.Max(highAfterLow, _indicator.alpha);
            }
            return low == 0f && highAfterLow > 0.5f;
        }

        [Fact]
        public void NextMovesTheCardsAndTheCardInViewCountsDownWithScrollingLocked()
        {
            Start();
            Assert.True(_carousel.GetComponent<RectMask2D>().enabled);
            Assert.Equal(new[] { false, true, false, false }, InView());
            // Nothing counts down before the first next.
            Assert.True(Pulsates(2.5f));
            Assert.False(_stopButton.enabled);

            Next(0.9f);
            // Everything one place down, the lowest wrapped to the top; the card now in view counts down.
            Assert.Equal(new[] { 150f, -150f, -50f, 50f }, Heights());
            Assert.Equal(new[] { false, false, true, false }, InView());
            Assert.True(_stopButton.enabled);
            Assert.Equal(1f, _stopImage.color.a, 3);

            Next(1f);
            Assert.Equal(new[] { 150f, -150f, -50f, 50f }, Heights());
            Assert.Equal(0f, _indicator.alpha);
            EngineHost.Run(8.2f);
            Assert.Equal(0f, _indicator.alpha);
            Assert.True(_stopButton.enabled);

            // The ten seconds run out: the button fades away, the indicator pulses and next works again.
            EngineHost.Run(1f);
            Assert.False(_stopButton.enabled);
            Assert.Equal(0f, _stopImage.color.a, 3);
            Assert.True(Pulsates(2.5f));
            Next(0.7f);
            Assert.Equal(new[] { 50f, 150f, -150f, -50f }, Heights());
            Assert.Equal(new[] { false, false, false, true }, InView());
        }
    }
}
