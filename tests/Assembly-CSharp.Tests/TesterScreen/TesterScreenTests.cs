/*
 * Runs the tester screen's scene as the Player loads it and checks what its controls do: setting
 * the backend, token and switches, starting SKUs, and coming back after the building player
 * leaves, on success or on failure. Each test calls Start, which loads the scene and keeps the
 * tester component in _tester for later checks. Presses and typing go through the recorded GUI,
 * whose drawn controls Shows reads back. Screen state is judged by loaded scenes, active tile
 * clones and the Player's screen dump. Dispose resets the static values these tests set, so later
 * tests do not see them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LEGO;
using LEGO.Base;
using LEGO.Base.Assets;
using LEGO.DBIX;
using LEGO.DBIX.Model;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace AssemblyCSharp.Tests.TesterScreen
{
    /// <summary>The jobs of the tester screen, run from its scene as the Player loads it.</summary>
    public class TesterScreenTests : EngineTest
    {
        /// <summary>
        /// The clear-cache GUID found in the shipped offline configuration; the tests compare the
        /// stored PlayerPrefs value against it and replace it in the hosted test.
        /// </summary>
        private const string ConfigGuid = "6f1c2e0a9b8d4c7e8a1b2c3d4e5f6a7b";
        /// <summary>
        /// Set by Start; the tests read it after Start has run.
        /// </summary>
        private TesterDBIX _tester;

        private void Start(string scene = "MainScene")
        {
            Player.Scenes.Register();
            SceneManager.LoadScene(scene);
            // One second lets the scene's objects start before the tester is looked up.
            EngineHost.Run(1f);
            _tester = UnityEngine.Object.FindObjectOfType<TesterDBIX>();
        }

        public override void Dispose()
        {
            // AuthToken and dataPath are static, so they are reset here for the tests that follow.
            LEGOApplication.AuthToken = null;
            Application.dataPath = null;
            base.Dispose();
        }

        private static void Press(string label)
        {
            // Press fails the test when no button carries the label, so pressing a control also
            // checks that it exists.
            Assert.True(GUIRecorder.Press(label), "no button " + label);
            EngineHost.Run(0.1f);
        }

        /// <summary>
        /// Controls hold each drawn control as text such as Button "label" or Label "text", and the
        /// match is exact.
        /// </summary>
        private static bool Shows(string control) => GUIRecorder.Controls.Contains(control);

        private static bool Loaded(string scene) => SceneManager.GetSceneByName(scene).IsValid();

        /// <summary>
        /// Spawned tiles are named after their prefab with "(Clone)", and only active ones count.
        /// </summary>
        private static int Tiles(string name) => EngineHost.AllObjects.Count(o => o.name == name + "(Clone)" && o.activeInHierarchy);

        private static bool OnScreen(string name) => Player.Program.Show().Split('\n').Any(l => l.Trim() == name);

        /// <summary>
        /// The popup panel has come up and finished sliding in, so its button takes clicks.
        /// </summary>
        private static bool PopupShows(string panel)
        {
            // The wait ends as soon as the panel is listed; the half second after it lets the
            // slide-in finish.
            bool shown = EngineHost.RunUntil(() => OnScreen(panel), 5f);
            EngineHost.Run(0.5f);
            return shown;
        }

        /// <summary>The popup shows its text with no tiles behind it, and its OK leaves the player for the tester.</summary>
        private void PopupWhoseOkLeaves(string panel, string text, string tile)
        {
            Assert.True(PopupShows(panel));
            Assert.Contains("TextBody text=\"" + text + "\"", Player.Program.Show());
            // No tiles behind the popup shows the player never got as far as building its screen.
            Assert.Equal(0, Tiles(tile));
            Assert.True(UIInput.Click("OkButton"));
            // OK must take the player all the way back to the tester, as BackAtTester checks.
            Assert.True(EngineHost.RunUntil(BackAtTester, 5f));
        }

        /// <summary>
        /// Back means both player scenes unloaded, the tester enabled with its loading screen
        /// hidden, and the SKU list drawn again.
        /// </summary>
        private bool BackAtTester() => !Loaded(LEGO.DBIX.Scenes.SCENE_DBIX_MAIN) && !Loaded(LEGO.DBIX.Scenes.SCENE_DBIX_CYP)
            && _tester.enabled && !_tester.loadingScreenGo.activeSelf && Shows("Button \"10001 House and Car\"");

        [Fact]
        public void TheScreensControlsDoWhatTheySay()
        {
            Start();
            foreach (var (button, env) in new[] { ("DEV", BackendEnv.DEV), ("WEBQA", BackendEnv.QA), ("LIVE", BackendEnv.LIVE), ("OFFLINE", BackendEnv.OFFLINE) })
            {
                Press(button);
                // Each button sets the environment and the label reports the new value.
                Assert.Equal(env, _tester.Environment);
                Assert.True(Shows("Label \"Environment -> " + env + "\""));
            }
            Assert.True(GUIRecorder.Type("Authentication Token", "token-1"));
            EngineHost.Run(0.1f);
            Assert.Equal("token-1", LEGOApplication.AuthToken);
            // The typed token is used at once as the x-api-key header of asset requests.
            Assert.Equal("token-1", AssetProvider.GetAuthHeader()["x-api-key"]);

            Press("Revisions Enabled");
            // A button's label names the current state, and pressing it flips that state; the
            // second press of each pair restores it.
            Assert.False(AssetProvider.UseBrickRevisions);
            Press("Revisions Disabled");
            Press("Interrupt on fail");
            Assert.False(DbixApplication.InterruptProgressOnFail);
            Press("Disable interrupt on fail");
            Assert.True(AssetProvider.UseBrickRevisions && DbixApplication.InterruptProgressOnFail);

            PlayerPrefs.SetString("saved", "1");
            Press("Clear any saved user data");
            // Clearing saved user data deletes the PlayerPrefs keys.
            Assert.False(PlayerPrefs.HasKey("saved"));
            string cached = Path.Combine(Caching.currentCacheForWriting.path, "bundle");
            File.WriteAllText(cached, "");
            Press("Clear Cache");
            // Clearing the cache deletes files in the cache currently written to.
            Assert.False(File.Exists(cached));
            // Every franchise button and Random must exist, since Press fails on a missing label.
            foreach (var franchise in Enum.GetNames(typeof(TesterDBIX.SkuListing.Franchise)).Append("Random"))
                Press(franchise);

            // With an empty SKU field nothing starts.
            Press("Start with custom SKU");
            EngineHost.Run(1f);
            // The tester stays enabled and no player scene loads, because the SKU field is empty.
            Assert.True(_tester.enabled);
            Assert.False(Loaded(LEGO.DBIX.Scenes.SCENE_DBIX_MAIN));

            // <- goes to the platform's entry scene.
            Press("<-");
            // The entry scene replaces the tester's scene, so no tester is left.
            Assert.True(Loaded("EntryPoint_Standalone"));
            Assert.Null(UnityEngine.Object.FindObjectOfType<TesterDBIX>());
        }

        [Fact]
        public void WithTheIntegrationHubTheTesterShowsOnceTheHubHandsItsConfigurationOver()
        {
            // In the integration hub scene the tester is enabled once the hub hands over its
            // configuration, and a SKU opens as it does from the main scene.
            Start(LEGO.DBIX.Scenes.SCENE_INTEGRATION_HUB);
            Assert.True(_tester.enabled);
            Assert.NotNull(GameObject.Find("ABBridge"));
            Press("10002 Car");
            // SKU 10002 opens to a single path tile.
            Assert.True(EngineHost.RunUntil(() => Tiles("PathElement") == 1, 10f));
        }

        [Fact]
        public void ACustomSkuIsCheckedFirstAndTheCheckFailureShowsForTwoSeconds()
        {
            Start();
            Press("DEV");
            // SKU 12345 on DEV has no local files, so the check has to go out to the network.
            Assert.True(GUIRecorder.Type("Custom SKU Nr.", "12345"));
            EngineHost.Run(0.1f);
            Press("Start with custom SKU");
            // No backend is reachable, nor the internet the code checks for then.
            const string error = "Label \"The internet just vanished… can you check?\"";
            // The error is drawn as a label within five seconds, and no player scene loads.
            Assert.True(EngineHost.RunUntil(() => Shows(error), 5f));
            Assert.True(_tester.enabled);
            Assert.False(Loaded(LEGO.DBIX.Scenes.SCENE_DBIX_MAIN));
            // 1.5 seconds after the error appears it is still drawn; 0.7 more, 2.2 in all, and the
            // label is blank, so it lasts about two seconds.
            EngineHost.Run(1.5f);
            Assert.True(Shows(error));
            EngineHost.Run(0.7f);
            Assert.True(Shows("Label \"\""));
        }

        [Fact]
        public void OpeningASkuLoadsItsDataBehindTheLoadingScreenUntilItsModelsShow()
        {
            Start();
            // A clear-cache GUID other than the stored one clears the bundle cache.
            PlayerPrefs.SetString("DBIXLastClearCacheGUID", "older");
            string cached = Path.Combine(Caching.currentCacheForWriting.path, "bundle");
            // A file in the cache that should be gone once the GUIDs differ.
            File.WriteAllText(cached, "");
            SkuDraft loaded = null;
            // The handler keeps the draft so its contents can be checked after loading.
            DbixApplication.Instance.OnSkuDraftLoaded += draft => loaded = draft;

            Press("10001 House and Car");
            // The loading screen comes up with the press, before any data arrives.
            Assert.True(_tester.loadingScreenGo.activeSelf);
            Assert.True(EngineHost.RunUntil(() => loaded != null, 5f));
            Assert.Equal(1f, loaded.Progress());
            Assert.Equal(new[] { "House", "Car" }, loaded.Submodels.Select(m => m.Name));
            Assert.Equal(new[] { "Walls", "Roof" }, loaded.Submodels[0].Paths.Select(p => p.PathName));
            // Once the cache is cleared, the configuration's GUID is stored, so the next start
            // with the same GUID leaves the cache alone.
            Assert.Equal(ConfigGuid, PlayerPrefs.GetString("DBIXLastClearCacheGUID"));
            Assert.False(File.Exists(cached));
            // The sticker's orientation delta comes from the shipped sticker rotations list.
            Assert.Equal(90f, DbixApplication.Instance.GetStickerDiecutOrientationDelta("10001_AB12CD_5001", "1"));

            // The loading screen stays until the model tiles show.
            Assert.True(EngineHost.RunUntil(() => !_tester.loadingScreenGo.activeSelf, 5f));
            Assert.Equal(2, Tiles("SubmodelElement"));
            // The franchise for 10001 is read from its data.
            Assert.Equal("city", Player.Scenes.FranchiseData.franchiseName);
        }

        [Fact]
        public void ASkuListedForANewerAppVersionIsBlockedWithTheUpgradePopup()
        {
            Start();
            // The shipped list names 10003 at 9.0, above this app's version.
            Press("10003 Car for a newer app");
            // The listing blocks the SKU before the player's screen is built.
            PopupWhoseOkLeaves("UpgradeLEGOLifePanel", "Please update the app to build this set.", "SubmodelElement");
        }

        [Fact]
        public void TrackingAndAuthenticatedRequestsGoThroughTheTester()
        {
            Start();
            var states = new List<string>();
            var actions = new List<string>();
            // The hooks replace the tester's tracking, so each navigation state and action is
            // recorded as text.
            _tester.TrackNavigationEvent = (state, data) => states.Add(state);
            _tester.TrackActionEvent = (state, data) => actions.Add(state + " " + string.Join(",", data.Select(p => p.Key + "=" + p.Value)));
            string sent = null;
            var perform = _tester.PerformRequest;
            // The old delegate is kept and called, so the request is still made while its method
            // and URL are recorded.
            _tester.PerformRequest = (guid, url, type, data) => { sent = type + " " + url; perform(guid, url, type, data); };

            Press("10001 House and Car");
            Assert.True(EngineHost.RunUntil(() => Tiles("SubmodelElement") == 2, 10f));
            // Opening the SKU reports navigation for it, and choosing a model reports that model.
            Assert.Contains("dbix:10001", states);
            Assert.True(UIInput.Click("SubmodelElement(Clone)"));
            EngineHost.Run(0.5f);
            Assert.Contains("dbix:modelselection:10001:House", states);
            // As the step panel reports leaving a step.
            Tracking.Instance.TrackCustomExitStep("10001", "House", "Walls", 2);
            // The action is written as its state followed by the data pairs as key=value joined by
            // commas.
            Assert.Equal(new[] { "dbix:stepviewclosed productNumber=10001,modelName=House,pathName=Walls,stepNumber=2" }, actions);

            // The reply's text may hold the separator '|' of the reply itself.
            string recipe = Path.Combine(Directory.CreateDirectory(PersistentPath).FullName, "10001.xml");
            // The recipe's model name gets a '|', the character the reply itself uses as a
            // separator.
            File.WriteAllText(recipe, File.ReadAllText(TestPaths.Sku("10001.xml")).Replace("\"House\"", "\"House|Home\""));
            // With addAuthInfo set, the asset's request goes through the tester's PerformRequest.
            var asset = new XmlAsset(new AssetArgs { baseUrl = new Uri(PersistentPath + "/").AbsoluteUri, ID = "10001.xml", addAuthInfo = true });
            EntityStatus result = EntityStatus.None;
            RequestOperator.Instance.ScheduleSingle(asset, (status, entity) => result = status);
            Assert.True(EngineHost.RunUntil(() => result != EntityStatus.None, 5f));
            Assert.Equal(EntityStatus.Complete, result);
            Assert.Equal("GET " + new Uri(recipe).AbsoluteUri, sent);
            // The whole text comes back unchanged, including the '|' in the model name.
            Assert.Equal(File.ReadAllText(recipe), asset.XmlText);
        }

        [Fact]
        public void AHostedPlayerUsesTheConfigurationAndExceptionListTheHostSupplies()
        {
            Start();
            string rotations = new Uri(Path.Combine(TestPaths.Assets, "Resources", "LoadOnStartup", "sticker_rotations.xml")).AbsoluteUri;
            // The shipped offline configuration with its GUID replaced, and its rotations entry
            // replaced by a file URI, so both can be seen coming from the host.
            string config = File.ReadAllText(Path.Combine(TestPaths.Assets, "Resources", "LoadOnStartup", "DBIXConfigurationOFFLINE.xml"))
                .Replace(ConfigGuid, "hostguid").Replace(">sticker_rotations<", ">" + rotations + "<");
            var host = new DBIXManager(Player.Scenes.TesterSettings);
            host.Init(_tester.loadingScreenGo);
            host.GetDBIXConfigurationXmlEvent += () => config;
            // The host's exception list names SKU 10002 at 9.0, above this app's version.
            host.GetDBIXSKUExceptionXmlEvent += () => "<configuration><customvalues><xDBIX_10002>9.0</xDBIX_10002></customvalues></configuration>";
            // Both statics switch the player to hosted mode with offline SKU files; finally
            // switches them back even on failure.
            LEGOApplication.StandaloneMode = false;
            DbixAssetProvider.ForceOfflineSKUAssets = true;
            try
            {
                // LoadDbix runs once LoadSku calls back, whatever success it reports.
                host.LoadSku(new DBIXManager.DBIXArgs { SkuId = "10002", Environment = BackendEnv.DEV, Locale = "en-US", Franchise = "default" },
                    success => host.LoadDbix(null));
                // The upgrade popup comes from the host's exception list, not from the shipped
                // one.
                Assert.True(PopupShows("UpgradeLEGOLifePanel"));
                Assert.Equal("hostguid", PlayerPrefs.GetString("DBIXLastClearCacheGUID"));
                // The rotations are read from the URL the host's configuration gives.
                Assert.Equal(90f, DbixApplication.Instance.GetStickerDiecutOrientationDelta("10001_AB12CD_5001", "1"));
            }
            finally
            {
                LEGOApplication.StandaloneMode = true;
                DbixAssetProvider.ForceOfflineSKUAssets = false;
            }
        }

        [Fact]
        public void LeavingThePlayerUnloadsItsScenesAndShowsTheTesterAgain()
        {
            Start();
            Press("10001 House and Car");
            Assert.True(EngineHost.RunUntil(() => Tiles("SubmodelElement") == 2, 10f));

            // Back on the models leaves the player.
            Assert.True(UIInput.Click("backButton"));
            // Back on the model list leaves the player and returns to the tester.
            Assert.True(EngineHost.RunUntil(BackAtTester, 5f));

            Press("10002 Car");
            // A second SKU opens normally after leaving, so leaving left nothing behind.
            Assert.True(EngineHost.RunUntil(() => Tiles("PathElement") == 1, 10f));
        }

        [Fact]
        public void AMissingOrDamagedSkuRecipeWaitsOnTheLoadingScreenWhoseBackButtonLeaves()
        {
            Start();
            // A listing with no files behind it; the short run lets the tester draw its button.
            _tester.skuList.Add(new TesterDBIX.SkuListing { name = "99999", id = "99999" });
            EngineHost.Run(0.1f);
            WaitsOnTheLoadingScreenWhoseBackButtonLeaves("99999");

            // From streaming assets, where it is not either, the SKU's load fails.
            _tester.Environment = BackendEnv.OFFLINE_STREAMING;
            // With the environment set to streaming assets the load fails the same way; the
            // environment is put back to OFFLINE afterwards.
            WaitsOnTheLoadingScreenWhoseBackButtonLeaves("99999");
            _tester.Environment = BackendEnv.OFFLINE;

            // The write goes into a copy of Assets, so the shipped recipe is not changed; the XML
            // is cut off mid-tag.
            string sku = Path.Combine(UseAssetsCopy(), "OfflineFiles", "SKUs", "10001");
            File.WriteAllText(Path.Combine(sku, "10001.xml"), "<sku><models><model name=");
            WaitsOnTheLoadingScreenWhoseBackButtonLeaves("10001 House and Car");
        }

        /// <summary>The preset opens the loading screen but not the player's scenes; the screen's back button leaves.</summary>
        private void WaitsOnTheLoadingScreenWhoseBackButtonLeaves(string preset)
        {
            Press(preset);
            // Two seconds is long enough for a load that could start to have started.
            EngineHost.Run(2f);
            Assert.True(OnScreen("LoadingScreen"));
            Assert.False(Loaded(LEGO.DBIX.Scenes.SCENE_DBIX_MAIN));
            // The loading screen's back button is the only way out here.
            Assert.True(UIInput.Click("backButton"));
            Assert.True(EngineHost.RunUntil(BackAtTester, 5f));
        }

        [Fact]
        public void ADamagedBuildingInstructionShowsItsPopupWhoseOkButtonLeaves()
        {
            Start();
            string sku = Path.Combine(UseAssetsCopy(), "OfflineFiles", "SKUs", "10002");
            // The LXFML ends just after opening its Bricks element, so it cannot be parsed.
            File.WriteAllText(Path.Combine(sku, "car.lxfml"), "<LXFML versionMajor=\"5\" versionMinor=\"4\"><Bricks>");

            Press("10002 Car");
            // The car shows no path tiles; the damaged-data popup's OK leaves for the tester.
            PopupWhoseOkLeaves("BrokenLXFMLDataPanel", "This building instruction could not be read.", "PathElement");
        }
    }
}
