using LEGO.DBIX;
using LEGO.DBIX.UI.EOP;
using UnityEngine;
using Xunit;
using static AssemblyCSharp.Tests.StepAids.StepView;

namespace AssemblyCSharp.Tests.StepAids
{
    public class OnboardingTests : EngineTest
    {
        private static Onboarding Tutorial => Object.FindObjectOfType<Onboarding>();

        private static int Saved() => PlayerPrefsSerializer.Load<Onboarding.OnboardingProgress>(Onboarding.OnboardingProgress.featurePath).currentStep;

        private static float Distance => Object.FindObjectOfType<StepCamera>().FocusPointDistance;

        /// <summary>Does a step's gesture both ways and takes its OK.</summary>
        private static void Teach(string there, string back, int step)
        {
            Host(there);
            Host(back, 2f);
            Assert.Equal(step, Saved());
            Click("PathCompleteButton", 1.5f);
        }

        [Fact]
        public void AFirstRunTeachesTheGesturesInTurnHoldingTheOthersAndSavesThatItIsDone()
        {
            OpenPath();
            // Opening the bag brings up the full-screen parts list, and with it the tutorial's first step.
            Host("tap 960 540", 2f);
            Assert.NotNull(Tutorial);
            Assert.Equal(EopManager.EopState.FULLSCREEN, Eop.State);
            Assert.False(Tutorial.TapAllowed() || Tutorial.DragHorizontallyAllowed() || Tutorial.PinchAllowed());

            // 0: Next closes the list; 1: a sideways swipe, while a pinch does not zoom.
            Click("NextButton", 1.5f);
            Assert.Equal(1, Saved());
            Assert.True(Tutorial.DragHorizontallyAllowed() && !Tutorial.DragVerticallyAllowed());
            float distance = Distance;
            Host("pinch 2.6");
            Assert.Equal(distance, Distance);
            Teach("pan 500 0", "pan -500 0", 2);
            // 2: an upward and downward swipe; 3: a pinch out and in.
            Assert.True(Tutorial.DragVerticallyAllowed() && !Tutorial.DragHorizontallyAllowed());
            Teach("pan 0 500", "pan 0 -500", 3);
            Assert.True(Tutorial.PinchAllowed());
            Host("pinch 2.6");
            Assert.NotEqual(distance, Distance);
            Teach("pinch 0.2", "pinch 0.2", 4);

            // Done: the tutorial goes, the step's controls and the more-menu show, all gestures work.
            Assert.Null(Tutorial);
            Assert.True(Shows("nextStepButton") && Shows("GhostViewButton"));
            Assert.Equal(4, Saved());

            // A later run does not start it again: over the full-screen list every gesture is free,
            // and the tutorial's object goes with the list.
            EngineHost.Reset();
            Application.persistentDataPath = PersistentPath;
            OpenPath();
            Assert.Equal(EopManager.EopState.FULLSCREEN, Eop.State);
            Assert.True(Tutorial.TapAllowed() && Tutorial.DragHorizontallyAllowed() && Tutorial.DragVerticallyAllowed() && Tutorial.PinchAllowed());
            Click("NextButton", 1f);
            Assert.Null(Tutorial);
            Assert.Equal(4, Saved());
        }
    }
}
