using System.Collections.Generic;
using SpaceApp.FancyUIStuff;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests.Space
{
    public class ScreenEffectsTests : EngineTest
    {
        private static RectTransform NewRect(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        /// <summary>The texts the field shows frame by frame until it holds the whole text.</summary>
        private static List<string> Typed(Text field, string whole)
        {
            var seen = new List<string> { field.text };
            while (field.text != whole && seen.Count < 1000)
            {
                EngineHost.Frame();
                if (field.text != seen[seen.Count - 1]) seen.Add(field.text);
            }
            return seen;
        }

        [Fact]
        public void TheTypewriterTypesAndAClickShowsTheWholeText()
        {
            // The typewriter types one character at a time, scrolled to the bottom.
            new GameObject("Events").AddComponent<EventSystem>();
            var scroll = NewRect("Scroll").gameObject.AddComponent<ScrollRect>();
            scroll.verticalNormalizedPosition = 1f;
            var text = NewRect("Story", scroll.transform).gameObject.AddComponent<Text>();
            text.text = "Go!";
            text.gameObject.AddComponent<TypewriterBehaviour>();
            Assert.Equal(new[] { "G", "Go", "Go!" }, Typed(text, "Go!"));
            Assert.Equal(0f, scroll.verticalNormalizedPosition);
            Assert.Equal(22, text.fontSize);

            // Shown again it types again; a click shows the whole text at once.
            text.gameObject.SetActive(false);
            text.gameObject.SetActive(true);
            EngineHost.Frame();
            Assert.Equal("G", text.text);
            Input.SetMouse(new Vector3(10, 10, 0), 0, true);
            EngineHost.Frame();
            Input.SetMouse(new Vector3(10, 10, 0), 0, false);
            Assert.Equal("Go!", text.text);
            EngineHost.Run(1f);
            Assert.Equal("Go!", text.text);
        }
    }
}
