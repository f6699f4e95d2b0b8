using System.Linq;
using LEGO.DBIX;
using TMPro;
using UnityEngine;
using Xunit;
using static AssemblyCSharp.Tests.StepAids.StepView;

namespace AssemblyCSharp.Tests.StepAids
{
    public class BagTests : EngineTest
    {
        [Fact]
        public void ABagShowsItsNumberAndContentsBeforeItsFirstStepAndOnceOpenedNotAgain()
        {
            SkipOnboarding();
            OpenPath();

            // Walls' first brick is in bag 1: its screen comes before the step, the step's buttons wait.
            Assert.True(Panel.ShowingBag);
            Assert.True(Shows("BagOpen"));
            Assert.False(Shows("nextStepButton"));
            Assert.Equal(LEGO.DBIX.UI.EOP.EopManager.EopState.HIDDEN, Eop.State);
            Assert.Equal("1", GameObject.Find("BagNumber").GetComponentInChildren<TextMeshPro>().text);
            Assert.NotNull(GameObject.Find("BagModel").GetComponent<SkinnedMeshRenderer>().sharedMaterial.mainTexture);
            // Two of its three bricks are red (21), one white (1): the pieces seen through it follow.
            Assert.Equal(new[] { "21_shinyPlastic", "21_shinyPlastic", "1_mattePlastic" },
                Enumerable.Range(1, 3).Select(i => GameObject.Find("BagBrick" + i).GetComponent<MeshRenderer>().sharedMaterial.name));

            // A touch opens it, then the step shows.
            Host("tap 960 540", 2f);
            Assert.False(Panel.ShowingBag || Shows("BagOpen"));
            Assert.True(Shows("nextStepButton"));
            Assert.True(DbixApplication.Instance.BiProgressTracker.IsBagOpened(1));

            // A later run remembers it.
            EngineHost.Reset();
            Application.persistentDataPath = PersistentPath;
            OpenPath();
            Assert.False(Panel.ShowingBag || Shows("BagOpen"));
            Assert.True(Shows("nextStepButton"));
        }
    }
}
