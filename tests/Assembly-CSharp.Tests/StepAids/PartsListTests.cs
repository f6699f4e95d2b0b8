using System.IO;
using System.Linq;
using LEGO.DBIX.UI.EOP;
using TMPro;
using UnityEngine;
using Xunit;
using static AssemblyCSharp.Tests.StepAids.StepView;

namespace AssemblyCSharp.Tests.StepAids
{
    public class PartsListTests : EngineTest
    {
        public override void Dispose()
        {
            Application.dataPath = null;
            base.Dispose();
        }

        private static Camera View => Eop.GetComponent<Camera>();

        private static StepBrickEop Part(string design) => EngineHost.AllObjects.Select(o => o.GetComponent<StepBrickEop>())
            .First(e => e != null && e.StepBrick.Brick.Design.Id.ToString() == design);

        [Fact]
        public void EachStepListsItsPartsWhoseFullScreenListShowsAPartThatTurnsAndResets()
        {
            SkipOnboarding();
            OpenPath();
            // After the bag, the first step's list opens full screen on its one part.
            Host("tap 960 540", 2f);
            Assert.Equal(new[] { "1x 3001" }, Entries());
            Assert.Equal(EopManager.EopState.FULLSCREEN, Eop.State);
            Assert.Equal(new Rect(0f, 0f, 1f, 1f), View.rect);
            Transform part = Part("3001").transform;
            Vector3 facing = part.forward;

            // A swipe on it turns it; Next closes the list and turns it back.
            Host("pan 300 0");
            Assert.True(Vector3.Angle(facing, part.forward) > 45f);
            Click("NextButton", 1f);
            Assert.Equal(EopManager.EopState.SMALL, Eop.State);
            Assert.True(View.rect.width < 0.5f);
            Assert.True(Vector3.Angle(facing, part.forward) < 0.1f);
            // The small panel's button opens and closes it; so does the device's back key.
            Click("EopButton", 1f);
            Assert.Equal(EopManager.EopState.FULLSCREEN, Eop.State);
            Click("EopButton", 1f);
            Assert.Equal(EopManager.EopState.SMALL, Eop.State);
            Click("EopButton", 1f);
            Host("key Escape", 1f);
            Assert.Equal(EopManager.EopState.SMALL, Eop.State);

            // Step 2 shows its part as the built sub-build.
            Click("nextStepButton", 2f);
            Assert.Equal(new[] { "1x 3001" }, Entries());
            Assert.True(Shows("EopMinibuid"));

            // Roof: the sticker lies on its sheet's layer with its number; its second step has no list.
            Click("NextButton", 1f);
            Click("exitBiButton", 2f);
            Click("PathElement(Clone)#2");
            Assert.True(EngineHost.RunUntil(() => Bi.CurrentPath == "Roof" && Panel.gameObject.activeInHierarchy, 10f));
            EngineHost.Run(1f);
            Assert.Equal(new[] { "1x 90001 sticker" }, Entries());
            Assert.Equal("1", Part("90001").eopStickerLayer.GetComponentInChildren<TextMeshPro>().text);
            Click("NextButton", 1f);
            Click("nextStepButton", 2f);
            Assert.Equal(EopManager.EopState.HIDDEN, Eop.State);
            Assert.Empty(Entries());

            // 10002's path starts on a step with no list: with the full-screen list on, Next still goes on.
            Click("exitBiButton", 2f);
            Click("backButton", 1f);
            Click("backButton", 2f);
            Assert.True(GUIRecorder.Press("10002 Car"));
            Assert.True(EngineHost.RunUntil(() => Shows("PathElement(Clone)"), 10f));
            EngineHost.Run(1f);
            Click("PathElement(Clone)");
            Assert.True(EngineHost.RunUntil(() => Bi.CurrentPath == "Chassis" && Panel.gameObject.activeInHierarchy, 10f));
            EngineHost.Run(1f);
            Assert.Equal(EopManager.EopState.HIDDEN, Eop.State);
            Click("nextStepButton", 2f);
            Assert.Equal(1, Bi.CurrentStep);
        }

        /// <summary>
        /// The sample with a first step of three bricks: two alike and one of another design.
        /// </summary>
        private void UseSampleWithABiggerFirstStep()
        {
            string data = UseAssetsCopy();
            string house = Path.Combine(data, "OfflineFiles", "SKUs", "10001", "house.lxfml");
            File.WriteAllText(house, File.ReadAllText(house)
                .Replace("</Bricks>", Brick(5, 3001) + Brick(6, 3003) + "</Bricks>")
                .Replace("<In brickRef=\"0\"/>", "<In brickRef=\"0\"/><In brickRef=\"5\"/><In brickRef=\"6\"/>"));
        }

        private static string Brick(int id, int design) => $"<Brick refID=\"{id}\" designID=\"{design}\" uuid=\"brick-{id}\" itemNos=\"{design}21\">"
            + $"<Part refID=\"{id + 1}\" designID=\"{design}\" materials=\"21:0\"><Bone refID=\"{id + 1}\" position=\"0,{id},0\" rotation=\"0,0,0,1\"/></Part></Brick>";

        [Fact]
        public void LikePartsShareAnEntryWithTheirCountAndATappedPartShowsAloneUntilClosed()
        {
            UseSampleWithABiggerFirstStep();
            SkipOnboarding();
            OpenPath();
            Host("tap 960 540", 2f);
            Assert.Equal(new[] { "1x 3003", "2x 3001" }, Entries());

            Transform part = Part("3003").transform;
            Vector3 facing = part.forward;
            Vector3 at = View.WorldToScreenPoint(part.position);
            Host($"tap {(int)at.x} {(int)at.y}", 1f);
            Assert.Equal(new[] { "1x 3003" }, Entries());
            Host("pan 300 0");
            Assert.True(Vector3.Angle(facing, part.forward) > 45f);

            Click("closeSingleViewButton", 1f);
            Assert.Equal(new[] { "1x 3003", "2x 3001" }, Entries());
            Assert.True(Vector3.Angle(facing, part.forward) < 0.1f);
            Assert.Equal(EopManager.EopState.FULLSCREEN, Eop.State);
        }
    }
}
