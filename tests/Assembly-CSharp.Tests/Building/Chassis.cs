using System.Collections.Generic;
using System.Linq;
using LEGO.DBIX;
using LEGO.DBIX.Model;
using LEGO.DBIX.UI;
using LEGO.DBIX.UI.EOP;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests.Building
{
    /// <summary>
    /// The step view of the sample SKU's Car model and its Chassis path (steps 0, 1, the Seat sub-build 2, the
    /// exploding step 3 and the final step 4), reached as the Player does: the preset, the model tile, the path tile.
    /// </summary>
    internal static class Chassis
    {
        public static BiPlayer Bi => DbixApplication.Instance.BiPlayer;
        public static StepPanelUI Panel => DbixApplication.Instance?.DbixUI?.StepPanelUI;
        public static StepCamera View => Object.FindObjectOfType<StepCamera>();
        public static List<string> Tracked { get; private set; }

        /// <summary>
        /// A user past the first-run tutorial, with the full-screen parts list off unless asked for.
        /// </summary>
        public static void Seed(bool fullScreenParts = false)
        {
            PlayerPrefsSerializer.Save(Onboarding.OnboardingProgress.featurePath, new Onboarding.OnboardingProgress { currentStep = 4 });
            var eop = new EOPSetting();
            eop.SetFeatureOn(fullScreenParts);
            PlayerPrefsSerializer.Save(eop.featurePath, eop);
        }

        /// <summary>Starts the tester, opens the SKU and the Car's path, and waits for its saved step.</summary>
        public static void Open()
        {
            global::Player.Scenes.Register();
            SceneManager.LoadScene("MainScene");
            EngineHost.Run(1f);
            // Testers of earlier runs in this process still listen to the tracking, each into its own list.
            var tracked = Tracked = new List<string>();
            Object.FindObjectOfType<LEGO.TesterDBIX>().TrackNavigationEvent = (state, data) => tracked.Add(state);
            Assert.True(GUIRecorder.Press("10001 House and Car"));
            Assert.True(EngineHost.RunUntil(() => GameObject.Find("SubmodelElement(Clone)") != null, 10f));
            EngineHost.Run(1f);
            Assert.True(UIInput.Click("SubmodelElement(Clone)#2"));
            Assert.True(EngineHost.RunUntil(() => GameObject.Find("PathElement(Clone)") != null, 5f));
            EngineHost.Run(1f);
            Assert.True(UIInput.Click("PathElement(Clone)"));
            Assert.True(EngineHost.RunUntil(() => Panel != null && Bi.TotalSteps > 0 && Idle(), 10f));
            EngineHost.Run(0.5f);
        }

        public static bool Idle() => Bi.CurrentStep == Bi.TargetStep && InputManager.Instance.LockedZone == InputManager.Zone.NONE;

        /// <summary>Clicks a step panel button and lets the step change finish.</summary>
        public static void Click(string button)
        {
            Assert.True(UIInput.Click(button), "nothing to click: " + button);
            Assert.True(EngineHost.RunUntil(Idle, 5f));
            EngineHost.Run(0.2f);
        }

        /// <summary>The names of the path's bricks that show.</summary>
        public static string[] Shown() => GameObject.Find("BI_Path").GetComponentsInChildren<StepBrick>().Select(b => b.name).ToArray();

        public static StepBrick Brick(string name) => GameObject.Find("BI_Path").GetComponentsInChildren<StepBrick>(true).First(b => b.name == name);

        public static float Slider => Object.FindObjectOfType<ClickSlider>().GetComponent<Slider>().value;
    }
}
