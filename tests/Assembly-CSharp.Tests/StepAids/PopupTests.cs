/*
 * Runs the tester screen's main scene and checks the popups shown when a SKU cannot reach the
 * network: their localized texts, their OK button leaving the player, and a second popup being
 * held back while one is up. Presses go through the recorded tester GUI, clicks through the UI
 * input helper, and what is on screen is read from the Player's screen dump.
 */
using System.Linq;
using LEGO.DBIX;
using LEGO.DBIX.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace AssemblyCSharp.Tests.StepAids
{
    public class PopupTests : EngineTest
    {
        /// <summary>
        /// The popup manager is reached through the link the Player's scenes keep, not by searching
        /// the scene.
        /// </summary>
        private static DBIXPopupGUI Popups => global::Player.Scenes.PopupGUILink.popupGUI;

        /// <summary>
        /// Show prints one object per line with indentation; each line is trimmed and must match
        /// the name exactly.
        /// </summary>
        private static bool OnScreen(string name) => global::Player.Program.Show().Split('\n').Any(l => l.Trim() == name);

        /// <summary>
        /// Single throws unless exactly one panel has that name, and the child must hold a
        /// TextMeshPro text.
        /// </summary>
        private static string Text(string panel, string child) => Popups.AllPopupPanels.Single(p => p.name == panel)
            .transform.Find(child).GetComponentInChildren<TextMeshProUGUI>().text;

        private static void Press(string button, float seconds)
        {
            Assert.True(GUIRecorder.Press(button));
            EngineHost.Run(seconds);
        }

        [Fact]
        public void WithoutInternetItsPopupShowsTheLocalizedTextAndItsOkLeavesWhileASecondPopupIsHeldBack()
        {
            global::Player.Scenes.Register();
            SceneManager.LoadScene("MainScene");
            EngineHost.Run(1f);
            // No backend can be reached, nor the internet then. The popups have the dbix_en-us texts
            // as soon as the language is loaded, before the player's screen is set up.
            foreach (string env in new[] { "WEBQA", "LIVE" })
            {
                Press(env, 0.1f);
                Press("10001 House and Car", 0.1f);
                // The popup comes up within five seconds; the extra half second lets it finish
                // sliding in before its OK is clicked.
                Assert.True(EngineHost.RunUntil(() => OnScreen(Constants.INTERNET_LOST_POPUP_NAME), 5f));
                EngineHost.Run(0.5f);
                Assert.Equal("No internet connection. Please connect and try again.", Text(Constants.INTERNET_LOST_POPUP_NAME, "TextBody"));
                Assert.True(UIInput.Click("OkButton"));
                EngineHost.Run(1f);
            }
            // These panels were never shown, yet they already hold their texts from the language
            // load.
            Assert.Equal("This building instruction could not be read.", Text(Constants.LXFML_DATA_DAMAGED, "TextBody"));
            Assert.Equal("Please update the app to build this set.", Text(Constants.UPGRADE_LEGO_LIFE, "TextBody"));

            Press("DEV", 0.1f);
            Press("10001 House and Car", 0.1f);
            Assert.True(EngineHost.RunUntil(() => OnScreen(Constants.INTERNET_LOST_POPUP_NAME), 5f));
            EngineHost.Run(0.5f);
            Assert.Equal("No internet connection. Please connect and try again.", Text(Constants.INTERNET_LOST_POPUP_NAME, "TextBody"));
            // The OK button's label is localized as well.
            Assert.Equal("OK", Text(Constants.INTERNET_LOST_POPUP_NAME, "OkButton"));

            // Another popup asked for meanwhile is not shown over it; its caller is released at once.
            bool released = false;
            // The callback fires even though the popup is not shown, so a caller waiting on it is
            // not left hanging.
            Popups.ShowPopUpPanel(Constants.LXFML_DATA_DAMAGED, true, () => released = true);
            EngineHost.Run(1f);
            Assert.True(released);
            Assert.False(OnScreen(Constants.LXFML_DATA_DAMAGED));

            // OK leaves the player for the tester; then a popup may show again.
            Assert.True(UIInput.Click("OkButton"));
            // A second lets the player's scenes unload before the checks.
            EngineHost.Run(1f);
            Assert.False(OnScreen(Constants.INTERNET_LOST_POPUP_NAME));
            Assert.False(SceneManager.GetSceneByName(LEGO.DBIX.Scenes.SCENE_DBIX_MAIN).IsValid());
            // The tester's SKU list is drawn again, which shows control is back with the tester.
            Assert.Contains("Button \"10001 House and Car\"", GUIRecorder.Controls);
            // With the earlier popup gone, a new one shows, and a null callback is accepted.
            Popups.ShowPopUpPanel(Constants.LXFML_DATA_DAMAGED, true, null);
            Assert.True(EngineHost.RunUntil(() => OnScreen(Constants.LXFML_DATA_DAMAGED), 2f));
        }
    }
}
