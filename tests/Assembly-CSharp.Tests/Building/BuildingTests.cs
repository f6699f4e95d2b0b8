using System.Collections.Generic;
using System.Linq;
using LEGO.DBIX;
using LEGO.DBIX.UI;
using LEGO.DBIX.UI.EOP;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using Xunit;
using static AssemblyCSharp.Tests.Building.Chassis;

namespace AssemblyCSharp.Tests.Building
{
    /// <summary>Building a path step by step in the step view, from the Player's input.</summary>
    public class BuildingTests : EngineTest
    {
        private static AudioClip[] Heard() => AudioSource.Played.ToArray();

        private static void Host(string command)
        {
            Assert.True(global::Player.Program.Execute(command));
            EngineHost.Run(0.1f);
        }

        private static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-3f, expected + " != " + actual);

        private static Vector3 Focus => View.transform.position + View.transform.forward * View.FocusPointDistance;

        /// <summary>A new run of the app on the same saved data.</summary>
        private void Restart()
        {
            EngineHost.Reset();
            Application.persistentDataPath = PersistentPath;
            Open();
        }

        [Fact]
        public void NextAndBackShowEachStepsBricksSubBuildAndExplosionFromItsCameraWithItsSound()
        {
            Seed();
            Open();
            AudioSource.Played.Clear();
            Assert.Equal(new[] { "3001-0" }, Shown());

            // Step 1 turns the model a quarter round; its brick comes once the turn is over. While the
            // step changes the buttons take no press.
            Assert.True(UIInput.Click("nextStepButton"));
            Assert.False(UIInput.Click("nextStepButton"));
            EngineHost.Run(0.3f);
            Transform chassis = Brick("3001-0").transform;
            Vector3 turning = chassis.position;
            Assert.Equal(new[] { "3001-0" }, Shown());
            Assert.True(EngineHost.RunUntil(Idle, 5f));
            Assert.Equal(1, Bi.CurrentStep);
            Assert.Equal(new[] { "3001-0", "3003-1" }, Shown());
            Near(new Vector3(0f, 0f, 2f), chassis.position);
            Assert.Equal(270f, chassis.eulerAngles.y, 1);
            Assert.True(turning.z > 0f && turning.z < 2f, turning.ToString());
            Assert.Equal(1f, Slider);
            Assert.Equal(global::Player.Scenes.AudioData.stepForwardClip, Heard()[0]);

            // The Seat sub-build shows alone, seen along its LXFML camera's line through its focus
            // point, from further than the camera's distance so that its box fits.
            Click("nextStepButton");
            Assert.Equal(new[] { "3003-2" }, Shown());
            var info = Bi.CurrentBiStep.Camera;
            Vector3 lxfml = info.Transformation.Position.UnityValue.ToUnityVector3();
            Vector3 seatFocus = new Vector3(0f, 2f, 0f);
            Transform view = View.transform;
            Assert.True(Vector3.Angle(view.forward, seatFocus - lxfml) < 0.1f);
            Assert.True(Vector3.Angle(view.forward, seatFocus - view.position) < 0.1f);
            Assert.True(Vector3.Distance(view.position, seatFocus) > info.Distance * 2f);

            // Step 3 puts the seat on and lifts it off, swapped for its variant (design 3004).
            Click("nextStepButton");
            Assert.Equal(new[] { "3001-0", "3003-1", "3003-2" }, Shown());
            Transform part = Brick("3003-2").BrickParts.Values.Single();
            Transform explosion = GameObject.Find("Explosion_drop").transform;
            Assert.False(part.gameObject.activeSelf);
            Assert.Equal(0.8f, explosion.GetChild(0).Find("Shell").GetComponent<MeshFilter>().sharedMesh.bounds.size.z);
            Near(part.position + new Vector3(0f, 1.5f, 0f), explosion.GetChild(0).position);

            // The final step puts the part back; going back explodes it again, then shows the sub-build.
            Click("nextStepButton");
            Assert.True(part.gameObject.activeSelf);
            Assert.Equal(0, explosion.childCount);
            Click("prevStepButton");
            Assert.False(part.gameObject.activeSelf);
            Assert.Equal(1, explosion.childCount);
            Click("prevStepButton");
            Assert.Equal(new[] { "3003-2" }, Shown());
            Assert.Equal(2f, Slider);
            Assert.Equal(global::Player.Scenes.AudioData.stepBackClip, Heard().Last());
        }

        [Fact]
        public void TheSliderPreviewsAReachedStepAndReturnsToTheFurthestOnRelease()
        {
            Seed();
            Open();
            Click("nextStepButton");
            Click("nextStepButton");
            Click("nextStepButton");
            // A step back keeps the furthest step reached.
            Click("prevStepButton");
            var seen = new List<string>();
            Bi.OnPostStep += () => seen.Add(Bi.CurrentStep + ": " + string.Join(" ", Shown()));

            Assert.True(UIInput.Slide("StepsSlider", 1f));
            EngineHost.Run(0.5f);
            Assert.Equal(new[] { "1: 3001-0 3003-1", "3: 3001-0 3003-1 3003-2" }, seen);
            Assert.Equal(3f, Slider);
        }

        [Fact]
        public void OneFingerOrbitsTwoPanWithinTheModelAPinchZoomsBetweenLimitsAndADoubleTapResets()
        {
            Seed();
            Open();
            Transform view = View.transform;
            Vector3 start = view.position, focus = Focus;
            float distance = View.FocusPointDistance;

            // An inch across (160 pixels) turns the view 100 degrees round the focus point; on the
            // button strip along the bottom it does nothing.
            TouchKit.HostPan(new Vector2(160f, 0f), 1, new Vector2(960f, 100f));
            Near(start, view.position);
            Host("pan 160 0");
            Assert.Equal(distance, Vector3.Distance(view.position, focus), 3);
            Vector3 flat(Vector3 v) => new Vector3(v.x, 0f, v.z);
            Assert.Equal(100f, Vector3.Angle(flat(start - focus), flat(view.position - focus)), 1);

            // Two fingers move the view by a tenth of its distance an inch, but keep the focus point
            // within the model's bounds.
            Vector3 turned = view.position;
            Host("pan 80 0 2");
            Near(turned - view.right * distance * 0.05f, view.position);
            Host("pan 900 0 2");
            Bounds bounds = Bi.BoundsTracker.GetBounds(2f);
            Near(Focus, bounds.ClosestPoint(Focus));
            Assert.True(Vector3.Distance(bounds.ClosestPoint(Focus - view.right), Focus - view.right) > 0.5f);

            // Pinching in stops at the nearest distance, out at twice the distance that fits the step.
            Host("pinch 3");
            float nearest = View.FocusPointDistance;
            Host("pinch 3");
            Assert.Equal(nearest, View.FocusPointDistance);
            Assert.True(nearest < distance);
            Host("pinch 0.1");
            Host("pinch 0.1");
            Assert.Equal(2f * distance, View.FocusPointDistance, 3);

            // A double tap turns the view back to the step's over a second.
            Host("tap 960 600 2");
            EngineHost.Run(0.4f);
            Assert.NotEqual(start, view.position);
            EngineHost.Run(1f);
            Near(start, view.position);
            Assert.Equal(distance, View.FocusPointDistance);
        }

        [Fact]
        public void TheGhostSoundAndPartsListTogglesAreSavedAndTheNextPathRestoresThem()
        {
            Seed();
            Open();
            var audio = global::Player.Scenes.AudioData;
            Assert.Equal(audio.normal, AudioMixerSnapshot.Current);

            // Ghost view shows the bricks still to come in the ghost material.
            Click("GhostViewButton");
            Assert.Equal(new[] { "3001-0", "3003-1", "3003-2" }, Shown());
            Assert.EndsWith(Constants.MP_GHOST, Brick("3003-1").Renderers[0].sharedMaterial.name);
            Click("SoundButton");
            Assert.Equal(audio.silence, AudioMixerSnapshot.Current);

            // With the full-screen parts list on, the next step's brick waits until the list is closed.
            Click("AlwaysShowEOPButton");
            Assert.True(UIInput.Click("nextStepButton"));
            EngineHost.Run(2f);
            var eop = Object.FindObjectOfType<EopManager>();
            Assert.Equal(EopManager.EopState.FULLSCREEN, eop.State);
            Assert.False(Brick("3003-1").gameObject.activeSelf);
            Assert.True(UIInput.Click("NextButton"));
            EngineHost.Run(1f);
            Assert.Equal(EopManager.EopState.SMALL, eop.State);
            Assert.True(Brick("3003-1").gameObject.activeSelf);
            Assert.EndsWith(Constants.MP_GHOST, Brick("3003-2").Renderers[0].sharedMaterial.name);
            Assert.DoesNotContain(Constants.MP_GHOST, Brick("3003-1").Renderers[0].sharedMaterial.name);

            // The next run starts with the sound on; the path's restored choice turns it off.
            Restart();
            Assert.Equal(audio.silence, AudioMixerSnapshot.Current);
            Assert.EndsWith(Constants.MP_GHOST, Brick("3003-2").Renderers[0].sharedMaterial.name);
            Assert.True(Panel.alwaysShowEOPButton.IsOn());
            Assert.Equal(EopManager.EopState.FULLSCREEN, Object.FindObjectOfType<EopManager>().State);
        }

        [Fact]
        public void FinishingAPathCelebratesTracksItOnceAndChecksItsTile()
        {
            Seed();
            Open();
            Click("nextStepButton");
            Click("nextStepButton");
            Click("nextStepButton");
            GameObject confetti = GameObject.Find("Confetti").transform.Find("PathCompleteConfetti").gameObject;

            Assert.True(UIInput.Click("nextStepButton"));
            EngineHost.Run(1.5f);
            Assert.True(confetti.activeSelf);
            Assert.Null(GameObject.Find("PathCompleteButton"));
            EngineHost.Run(2.5f);
            Assert.False(confetti.activeSelf);
            Assert.NotNull(GameObject.Find("PathCompleteButton"));
            Click("prevStepButton");
            Click("nextStepButton");
            Assert.Single(Tracked, "dbix:buildcompletepath:10001:Car:Chassis");

            // Its button leaves for the path list, where the path's tile plays its completion.
            Assert.True(UIInput.Click("PathCompleteButton"));
            EngineHost.Run(3f);
            var tile = GameObject.Find("PathElement(Clone)").GetComponent<PathElement>();
            Assert.True(tile.PathCompleted);
            Assert.True(tile.GetComponent<Animator>().GetBool(Animator.StringToHash("JustCompleted")));
        }

        [Fact]
        public void TheReachedStepIsSavedPerSkuModelAndPathAndALaterRunResumesThere()
        {
            Seed();
            // Saved before: another path's step, and a model and a path the SKU no longer has.
            PlayerPrefs.SetString("DBIX_BIPROGRESS_SKU_10001", "{\"skuId\":\"10001\",\"submodelsProgressList\":["
                + "{\"submodelName\":\"House\",\"pathsProgressList\":[{\"pathName\":\"Walls\",\"savedStep\":2,\"totalSteps\":3},{\"pathName\":\"Door\",\"savedStep\":1}]},"
                + "{\"submodelName\":\"Boat\",\"pathsProgressList\":[{\"pathName\":\"Hull\",\"savedStep\":1}]}]}");
            Open();
            Click("nextStepButton");
            Click("nextStepButton");
            Click("prevStepButton");

            // Going back keeps the furthest step.
            var saved = PlayerPrefsSerializer.Load<SkuProgress>("DBIX_BIPROGRESS_SKU_10001");
            Assert.Equal(new[] { "House", "Car" }, saved.submodelsProgressList.Select(m => m.submodelName));
            Assert.Equal(new[] { "Walls:2/3", "Roof:0/1" }, saved.submodelsProgressList[0].pathsProgressList.Select(p => p.pathName + ":" + p.savedStep + "/" + p.totalSteps));
            Assert.Equal("Chassis:2/4", saved.submodelsProgressList[1].pathsProgressList.Select(p => p.pathName + ":" + p.savedStep + "/" + p.totalSteps).Single());

            Restart();
            Assert.Equal(2, Bi.CurrentStep);
            Assert.Equal(new[] { "3003-2" }, Shown());
            Assert.Equal(2f, Slider);
        }

        [Fact]
        public void BackFromTheStepViewReturnsToThePathList()
        {
            Seed();
            Open();
            Click("nextStepButton");

            Assert.True(UIInput.Click("exitBiButton"));
            EngineHost.Run(2f);
            Assert.Null(GameObject.Find("EMT_Space"));
            Assert.False(Panel.gameObject.activeInHierarchy);
            Assert.NotNull(GameObject.Find("ChoosePathUI"));
            Assert.NotNull(GameObject.Find("PathElement(Clone)"));
            Assert.True(UIInput.Click("PathElement(Clone)"));
            Assert.True(EngineHost.RunUntil(() => Panel.gameObject.activeInHierarchy && Idle(), 10f));
            Assert.Equal(1, Bi.CurrentStep);
        }
    }
}
