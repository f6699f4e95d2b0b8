/*
 * Runs the embedding app from its splash scene in the engine host and checks its jobs: handing the
 * channel tab's SKU to the building player and taking control back, typing mission titles, the
 * network-error screen, the settings and parental gate, and opening a web page through the Java
 * bridge. Start brings every test to the same point, the space app scene with the splash gone.
 * Most checks find objects by name, so renaming a scene object breaks them. One test runs the
 * Player as a separate process to set the locale it starts under.
 */
using System.Diagnostics;
using System.Linq;
using LEGO.Core.Localization;
using LEGO.DBIX;
using SmartWebBrowser;
using SpaceApp;
using SpaceApp.Models;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests.Space
{
    /// <summary>The embedding app's jobs, run from its scene as the Player loads it.</summary>
    public class EmbeddingAppTests : EngineTest
    {
        /// <summary>The app's start: the splash fades its image in and opens the launcher after its five seconds.</summary>
        internal static void Start()
        {
            // Scenes are registered before LoadScene, so SceneManager can find them by name.
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.Scenes.SplashScene);
            EngineHost.Run(2f);
            // Two seconds in, the splash image's alpha has reached 1, to three decimal places.
            Assert.Equal(1f, GameObject.Find("SplashImage").GetComponent<Image>().color.a, 3);
            EngineHost.Run(3f);
            // At five seconds the launcher is not yet loaded; one more second later it is the
            // active scene, so the switch falls within that window.
            Assert.False(Loaded(Player.Scenes.SpaceAppScene));
            EngineHost.Run(1f);
            Assert.Equal(Player.Scenes.SpaceAppScene, SceneManager.GetActiveScene().name);
            Assert.False(Shown("SplashCanvas"));
        }

        private static void Click(string name)
        {
            // Click returns false when nothing by that name took the click; the message names the
            // control that was not there.
            Assert.True(UIInput.Click(name), "nothing to click: " + name);
            // Half a second lets tab switches and panel animations finish before the next check.
            EngineHost.Run(0.5f);
        }

        /// <summary>
        /// GameObject.Find finds only active objects, so this reports whether the object is shown,
        /// not whether it exists.
        /// </summary>
        private static bool Shown(string name) => GameObject.Find(name) != null;

        /// <summary>
        /// A scene name gives a valid scene only while that scene is loaded.
        /// </summary>
        private static bool Loaded(string scene) => SceneManager.GetSceneByName(scene).IsValid();

        [Fact]
        public void TheLEGOChannelTabLaunchesThePlayerForTheSkuAndGetsItBackOnExit()
        {
            Start();
            var communicator = DBiXCommunicator.Instance;
            // The cast assumes the root's tracking service records events; its Events hold them as
            // plain strings.
            var tracking = (LegoRoot.RecordingTracking)LegoRoot.Instance.trackingService;
            Assert.Equal(TabType.Missions, TabSwitcher.Instance.currentTab);

            // From another tab the request is ignored.
            communicator.StartDBiX("10001");
            // A second is long enough for a load to have begun had the request been accepted.
            EngineHost.Run(1f);
            Assert.False(Loaded(LEGO.DBIX.Scenes.SCENE_DBIX_MAIN));
            // The communicator stays enabled, so it goes on listening for requests.
            Assert.True(communicator.enabled);

            Click("LEGOChannelTabButton");
            // The tab's carousel lays its SKU buttons out side by side.
            Assert.Equal(new Vector2(50, 100), ((RectTransform)GameObject.Find("Sku10001").transform).anchoredPosition);
            // The container's width is the carousel's layout of its buttons, matched as an exact
            // value.
            Assert.Equal(300f, ((RectTransform)GameObject.Find("SkuButtons").transform).sizeDelta.x);
            Click("Sku10001");
            // The communicator is turned off while the player runs and turned back on when control
            // returns.
            Assert.False(communicator.enabled);
            // Loading the SKU's data takes longer than a frame or two, so the wait is for the two
            // model tiles, up to 30 seconds.
            Assert.True(EngineHost.RunUntil(() => EngineHost.AllObjects.Count(o => o.name == "SubmodelElement(Clone)" && o.activeInHierarchy) == 2, 30f));
            Assert.True(Shown("ChoosePathUI"));
            // The phone app's SKU comes from its streaming assets.
            Assert.Equal(LEGO.Base.BackendEnv.OFFLINE_STREAMING, DbixApplication.Instance.Provider._environment);
            // Contains compares the whole event string, so the trailing space is part of the
            // expected value.
            Assert.Contains("navigation dbix:10001 ", tracking.Events);

            DbixApplication.Instance.ExitToParentApp();
            // Both conditions must hold together: the player scene unloaded and the communicator
            // listening again.
            Assert.True(EngineHost.RunUntil(() => !Loaded(LEGO.DBIX.Scenes.SCENE_DBIX_MAIN) && communicator.enabled, 10f));
            Assert.False(Loaded(LEGO.DBIX.Scenes.SCENE_DBIX_CYP));
            // Control comes back to the tab the SKU was opened from, with no loading screen left
            // behind.
            Assert.Equal(TabType.LEGOChannel, TabSwitcher.Instance.currentTab);
            Assert.True(Shown("LEGOChannelTab"));
            Assert.False(Shown("LoadingScreen"));
        }

        [Fact]
        public void TheMissionsTabLoadsTheShippedMissionsAndTypesTheReadyOnesTitle()
        {
            Start();
            // Only the first mission's tile comes up.
            Assert.True(EngineHost.RunUntil(() => Shown("Mission0"), 5f));
            Assert.False(Shown("Mission1"));
            // No media player answers here: the video ends as a failed one.
            Assert.Equal(new[] { "" }, MissionDataHolder.GetMission(0).videos);

            // The title types out in its scroll view, scrolled to the bottom; a click shows it whole.
            var title = GameObject.Find("Mission0/Title").GetComponent<Text>();
            var scroll = title.GetComponentInParent<ScrollRect>();
            // The scroll view is set to the top first, so the later 0 shows that typing moved it
            // to the bottom.
            scroll.verticalNormalizedPosition = 1f;
            EngineHost.Run(0.5f);
            Assert.StartsWith("To", title.text);
            // Half a second in, the title is only partly typed.
            Assert.NotEqual("To the Moon", title.text);
            Assert.Equal(0f, scroll.verticalNormalizedPosition);
            // A press and a release with a frame between them count as one click, which completes
            // the title at once.
            Input.SetMouse(new Vector3(10, 10, 0), 0, true);
            EngineHost.Frame();
            Input.SetMouse(new Vector3(10, 10, 0), 0, false);
            Assert.Equal("To the Moon", title.text);
            // Shown again, it types again.
            Click("LEGOChannelTabButton");
            Click("MissionsTabButton");
            // Switching tabs and back restarts the typing from the start.
            Assert.NotEqual("To the Moon", title.text);
            Assert.True(EngineHost.RunUntil(() => title.text == "To the Moon", 5f));
        }

        [Fact]
        public void AnInternetWarningShowsTheNetworkErrorScreen()
        {
            Start();
            Assert.False(Shown("NetworkError"));

            // The device's message that the network is gone, as the Player delivers it.
            Assert.True(Player.Program.Execute("send DBiXCommunicator ShowInternetWarning"));
            // The warning is shown after a short delay, hence the half second before checking.
            EngineHost.Run(0.5f);

            Assert.True(Shown("NetworkError"));
            Click("CloseNetworkError");
            Assert.False(Shown("NetworkError"));
        }

        [Fact]
        public void SettingsGateTheAdultPanelAskBeforeDeletingAndOpenTheLegalTexts()
        {
            // IsChina is static across tests, so it is saved here and restored in finally even
            // when an assertion fails.
            bool china = LocalizationManager.Instance.IsChina;
            try
            {
                // Settings runs as outside China, where the delete-progress button is present.
                LocalizationManager.Instance.IsChina = false;
                Settings();
            }
            finally
            {
                LocalizationManager.Instance.IsChina = china;
            }
        }

        /// <summary>The Player's output for a session, run as a program under the given locale.</summary>
        private string RunPlayer(string locale, string session)
        {
            // Both streams are redirected: the session script goes in on stdin and the screen
            // dumps come back on stdout.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            // The Player assembly is run through the dotnet host, starting from the splash scene.
            start.ArgumentList.Add(typeof(Player.Program).Assembly.Location);
            start.ArgumentList.Add(Player.Scenes.SplashScene);
            // LC_ALL sets the locale the Player starts under, which decides the region the
            // settings panel follows.
            start.Environment["LC_ALL"] = locale;
            // The Player saves its data under this test's own folder, so it does not mix with
            // other runs.
            start.Environment["PLAYER_SAVE_DIR"] = PersistentPath;
            using var player = Process.Start(start);
            player.StandardInput.Write(session);
            // Closing stdin tells the Player the script has ended after its last command.
            player.StandardInput.Close();
            // The output is read to the end before WaitForExit; waiting first could block for good
            // once the Player fills the pipe's buffer.
            string output = player.StandardOutput.ReadToEnd();
            player.WaitForExit();
            return output;
        }

        [Fact]
        public void TheRegionFollowsTheLocaleAndInChinaTheResetButtonIsHidden()
        {
            // The script waits out the splash's five seconds, passes the parental gate as a
            // parent, dumps the screen with show, and quits.
            const string session = "wait 5\nclick SettingsTabButton\nclick Adults\nclick AnswerAsParent\nshow\nquit\n";
            string china = RunPlayer("zh_CN.UTF-8", session);
            Assert.Contains("AdultSettings", china);
            // Under the Chinese locale the adult settings open but hold no delete-progress button;
            // under US English they do.
            Assert.DoesNotContain("DeleteProgress", china);
            Assert.Contains("DeleteProgress", RunPlayer("en_US.UTF-8", session));
        }

        private static void Settings()
        {
            Start();
            Click("SettingsTabButton");
            Assert.True(Shown("MainSettings"));
            Assert.False(Shown("AdultSettings"));
            Assert.False(Shown("ConfirmDelete"));

            // Clearing the played list first lets Single see only the sounds from this click.
            AudioSource.Played.Clear();
            Click("Adults");
            Assert.Equal("buttonClick", Assert.Single(AudioSource.Played).name);
            Assert.True(Shown("ParentalGate"));
            Click("AnswerAsChild");
            // The child's answer closes the gate without opening the adult settings.
            Assert.False(Shown("ParentalGate"));
            Assert.False(Shown("AdultSettings"));
            Click("Adults");
            Click("AnswerAsParent");
            Assert.True(Shown("AdultSettings"));

            // A saved flag, so the delete can be seen to remove it.
            PlayerPrefs.SetString("mission_0_done", "1");
            Click("DeleteProgress");
            Assert.True(Shown("ConfirmDelete"));
            // Opening the confirmation removes nothing; only the yes button clears the flag.
            Assert.True(PlayerPrefs.HasKey("mission_0_done"));
            Click("ConfirmDeleteYes");
            Assert.False(Shown("ConfirmDelete"));
            Assert.False(PlayerPrefs.HasKey("mission_0_done"));

            // The legal texts are the settings window's policy panel.
            Click("LegalTexts");
            // The path shows the legal texts are the policy panel under the settings window, not a
            // copy of it.
            Assert.True(Shown("SettingsWindow/PolicyPanel"));
            Click("ClosePolicy");
            Assert.False(Shown("PolicyPanel"));

            // Leaving and coming back shows the main panel only.
            Click("MissionsTabButton");
            Click("SettingsTabButton");
            // Coming back to the tab does not keep the adult settings open.
            Assert.False(Shown("AdultSettings"));
        }

        [Fact]
        public void TheWebBrowserOpensTheUrlInACustomTabThroughTheJavaBridge()
        {
            // The Java bridge records every call in one static list, so it is cleared before the
            // one call under test.
            AndroidJavaObject.Calls.Clear();
            WebBrowser.Open("https://example.com/terms");

            // Equal compares the recorded calls in order: the current activity, a custom-tabs
            // intent built, the URL parsed into a Uri, and launchUrl given the activity and that
            // Uri.
            Assert.Equal(new[]
            {
                "class com.unity3d.player.UnityPlayer",
                "com.unity3d.player.UnityPlayer.GetStatic currentActivity",
                "new android.support.customtabs.CustomTabsIntent$Builder()",
                "android.support.customtabs.CustomTabsIntent$Builder.build()",
                "class android.net.Uri",
                "android.net.Uri.parse(https://example.com/terms)",
                "android.support.customtabs.CustomTabsIntent$Builder.build.launchUrl(com.unity3d.player.UnityPlayer.currentActivity, android.net.Uri.parse)",
            }, AndroidJavaObject.Calls);
        }
    }
}
