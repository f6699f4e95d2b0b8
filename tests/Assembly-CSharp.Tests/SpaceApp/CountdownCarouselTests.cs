using System.Linq;
using SpaceApp.FancyUIStuff;
using UnityEngine;
using UnityEngine.SceneManagement;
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

        /// <summary>Four cards a hundred apart, the lowest first; the stop button starts hidden.</summary>
        private void Build()
        {
            var root = new GameObject("Carousel");
            var panel = new GameObject("Panel");
            panel.transform.SetParent(root.transform, false);
            _cards = new RectTransform[4];
            _timers = new CountdownTimer[4];
            for (int i = 0; i < 4; i++)
            {
                var card = new GameObject("Card" + i);
                card.transform.SetParent(panel.transform, false);
                _cards[i] = (RectTransform)card.transform;
                _cards[i].anchoredPosition = new Vector2(0, -150 + 100 * i);
                _timers[i] = card.AddComponent<CountdownTimer>();
                SerializedFields.Set(_timers[i], "seconds", 3);
            }
            root.AddComponent<RectMask2D>().enabled = false;
            _carousel = root.AddComponent<VerticalCarousel>();
            SerializedFields.Set(_carousel, "panel", (RectTransform)panel.transform);

            var stop = new GameObject("Stop");
            _stopImage = stop.AddComponent<Image>();
            _stopImage.color = new Color(1, 1, 1, 0);
            _stopButton = stop.AddComponent<Button>();
            _stopButton.enabled = false;
            stop.AddComponent<StopButtonVisibilityListener>();

            var indicator = new GameObject("Indicator");
            _indicator = indicator.AddComponent<CanvasGroup>();
            indicator.AddComponent<PulsatingIndicator>();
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
            EngineHost.RegisterScene("Countdown Test", Build);
            SceneManager.LoadScene("Countdown Test");
            EngineHost.Run(0.2f);
            Assert.True(_carousel.GetComponent<RectMask2D>().enabled);
            Assert.Equal(new[] { false, true, false, false }, InView());
            // Nothing counts down before the first next.
            Assert.True(Pulsates(2.5f));
            Assert.False(_stopButton.enabled);

            _carousel.GoToNextTimer();
            EngineHost.Run(0.9f);
            // Everything one place down, the lowest wrapped to the top; the card now in view counts down.
            Assert.Equal(new[] { 150f, -150f, -50f, 50f }, Heights());
            Assert.Equal(new[] { false, false, true, false }, InView());
            Assert.True(_stopButton.enabled);
            Assert.Equal(1f, _stopImage.color.a, 3);

            _carousel.GoToNextTimer();
            EngineHost.Run(1f);
            Assert.Equal(new[] { 150f, -150f, -50f, 50f }, Heights());
            Assert.Equal(0f, _indicator.alpha);
            EngineHost.Run(1.2f);
            Assert.Equal(0f, _indicator.alpha);
            Assert.True(_stopButton.enabled);

            // The three seconds run out: the button fades away, the indicator pulses and next works again.
            EngineHost.Run(1f);
            Assert.False(_stopButton.enabled);
            Assert.Equal(0f, _stopImage.color.a, 3);
            Assert.True(Pulsates(2.5f));
            _carousel.GoToNextTimer();
            EngineHost.Run(0.7f);
            Assert.Equal(new[] { 50f, 150f, -150f, -50f }, Heights());
            Assert.Equal(new[] { false, false, false, true }, InView());
        }
    }
}
