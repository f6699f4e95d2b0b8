using System.Linq;
using LEGO.DBIX;
using LEGO.DBIX.UI;
using LEGO.DBIX.UI.EOP;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace AssemblyCSharp.Tests.StepAids
{
    /// <summary>
    /// Reaches the step view of the sample SKU as a user does: the tester's preset, the House
    /// model's tile, then a path's tile (1 Walls, 2 Roof).
    /// </summary>
    public static class StepView
    {
        public static BiPlayer Bi => DbixApplication.Instance.BiPlayer;
        public static StepPanelUI Panel => DbixApplication.Instance.DbixUI.StepPanelUI;
        public static EopManager Eop => Panel.EopManager;

        /// <summary>
        /// A user who finished the first-run tutorial before.
        /// </summary>
        public static void SkipOnboarding()
        {
            PlayerPrefsSerializer.Save(Onboarding.OnboardingProgress.featurePath, new Onboarding.OnboardingProgress { currentStep = 4 });
        }

        public static void OpenPath(int tile = 1)
        {
            global::Player.Scenes.Register();
            SceneManager.LoadScene("MainScene");
            EngineHost.Run(1f);
            Assert.True(GUIRecorder.Press("10001 House and Car"));
            Assert.True(EngineHost.RunUntil(() => Shows("SubmodelElement(Clone)"), 10f));
            EngineHost.Run(1f);
            Click("SubmodelElement(Clone)", 1f);
            Click("PathElement(Clone)#" + tile);
            Assert.True(EngineHost.RunUntil(() => Bi != null && Bi.CurrentStep == 0 && Panel.gameObject.activeInHierarchy, 10f));
            EngineHost.Run(0.5f);
        }

        public static void Click(string name, float seconds = 0.5f)
        {
            Assert.True(UIInput.Click(name), "nothing to click: " + name);
            EngineHost.Run(seconds);
        }

        /// <summary>
        /// A host command, e.g. "tap 960 540" or "pan 300 0", and time for what it starts.
        /// </summary>
        public static void Host(string command, float seconds = 0.5f)
        {
            Assert.True(global::Player.Program.Execute(command));
            EngineHost.Run(seconds);
        }

        public static bool Shows(string name) => EngineHost.AllObjects.Any(o => o.name == name && o.activeInHierarchy);

        /// <summary>
        /// The entries of the parts list, as their count labels read, and whether each is a sticker
        /// with its sheet's number label behind it.
        /// </summary>
        public static string[] Entries() => EngineHost.AllObjects.Where(o => o.activeInHierarchy)
            .Select(o => o.GetComponent<StepBrickEop>()).Where(e => e != null).Select(e => e.CounterText.text + " " + e.StepBrick.Brick.Design.Id + (e.eopStickerLayer != null ? " sticker" : ""))
            .OrderBy(e => e).ToArray();
    }
}
