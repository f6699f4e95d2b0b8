using System.Linq;
using LEGO.DBIX.UI;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests.ChoosePath
{
    /// <summary>
    /// The path chooser of the sample SKU 10001 (House: Walls, Roof; Car: Chassis) as the Player opens it from
    /// the tester's MainScene, and what a test reads off its tiles.
    /// </summary>
    internal static class Chooser
    {
        /// <summary>Saved progress to start from: steps reached of each path's total; paths left out have none.</summary>
        public static void Save(params (string model, string path, int saved, int total)[] paths)
        {
            var models = new[] { ("House", new[] { "Walls", "Roof" }), ("Car", new[] { "Chassis" }) };
            var progress = new
            {
                skuId = "10001",
                submodelsProgressList = models.Select(m => new
                {
                    submodelName = m.Item1, playedCompletedAnimation = true,
                    pathsProgressList = m.Item2.Select(p =>
                    {
                        var saved = paths.FirstOrDefault(s => s.model == m.Item1 && s.path == p);
                        return new { pathName = p, savedStep = saved.saved, totalSteps = saved.path == null ? 1 : saved.total };
                    })
                }),
                openedBagsList = new int[0]
            };
            PlayerPrefs.SetString("DBIX_BIPROGRESS_SKU_10001", JsonConvert.SerializeObject(progress));
        }

        /// <summary>Starts the tester, opens the SKU and waits until its first tiles show.</summary>
        public static ChoosePathUI Open(string preset = "10001 House and Car")
        {
            Player.Scenes.Register();
            SceneManager.LoadScene("MainScene");
            EngineHost.Run(1f);
            Assert.True(GUIRecorder.Press(preset));
            Assert.True(EngineHost.RunUntil(() => Tiles<BaseElement>().Length > 0, 10f));
            EngineHost.Run(1f);
            return Object.FindObjectOfType<ChoosePathUI>();
        }

        public static void Click(string name, float seconds = 1.5f)
        {
            Assert.True(UIInput.Click(name), "nothing to click: " + name);
            EngineHost.Run(seconds);
        }

        /// <summary>The shown tiles of a kind, in their order on the scroll view (the order they were made).</summary>
        public static T[] Tiles<T>() where T : BaseElement =>
            EngineHost.AllObjects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).Where(t => t != null).ToArray();

        /// <summary>The tile that the scroll view has in its middle, -1 for none.</summary>
        public static int Focused()
        {
            var tiles = Tiles<BaseElement>();
            var content = (RectTransform)tiles[0].transform.parent;
            float middle = ((RectTransform)content.parent).rect.width / 2f;
            return System.Array.FindIndex(tiles, t => Mathf.Approximately(content.anchoredPosition.x + ((RectTransform)t.transform).anchoredPosition.x, middle));
        }

        /// <summary>A part of a tile, which the scene names after its field.</summary>
        public static T Part<T>(Component tile, string name) where T : Component =>
            tile.GetComponentsInChildren<T>(true).First(c => c.name == name);

        /// <summary>The width a tile's progress bar shows, in hundredths, 0 with the bar off.</summary>
        public static float Bar(Component tile) =>
            Part<Image>(tile, "progressImage").enabled ? Part<RectTransform>(tile, "maskRectTransform").sizeDelta.x : 0f;
    }
}
