/*
 * Drives the path chooser through clicks and drags in the running scene and checks what it shows.
 * The cases are model tiles with covers, progress bars and franchise colours; the paths of a
 * chosen model; loading a path and resuming at its saved step; going back during a load; a broken
 * recipe; and resetting progress. Progress is saved before the chooser opens, and SavedSteps reads
 * it back from PlayerPrefs to check resets. Open, Click, Tiles, Part, Bar and Focused come from
 * Chooser.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LEGO;
using LEGO.Base.Assets;
using LEGO.DBIX;
using LEGO.DBIX.Model;
using LEGO.DBIX.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static AssemblyCSharp.Tests.ChoosePath.Chooser;

namespace AssemblyCSharp.Tests.ChoosePath
{
    /// <summary>The jobs of the path chooser (DBIX_CYP), run from the tester's scene as the Player loads it.</summary>
    public class ChoosePathTests : EngineTest
    {
        private static readonly int Complete = Animator.StringToHash("Complete");

        /// <summary>
        /// Clears Application.dataPath after each test so that a path set during one test doesn't
        /// carry into the next, then runs the engine teardown.
        /// </summary>
        public override void Dispose()
        {
            Application.dataPath = null;
            base.Dispose();
        }

        /// <summary>
        /// Flattens the saved steps of every path of every model of SKU 10001, in saved order. With
        /// House's Walls and Roof and Car's Chassis, that gives three numbers.
        /// </summary>
        private static int[] SavedSteps() => PlayerPrefsSerializer.Load<SkuProgress>("DBIX_BIPROGRESS_SKU_10001")
            .submodelsProgressList.SelectMany(m => m.pathsProgressList).Select(p => p.savedStep).ToArray();

        /// <summary>The popup panel has come up and finished sliding in, so its button takes clicks.</summary>
        private static bool PopupShows(string panel)
        {
            // Polls for up to five seconds for the panel name on its own indented line of the
            // program's text dump. It then runs half a second more for the slide-in, even when the
            // panel never appeared.
            bool shown = EngineHost.RunUntil(() => Player.Program.Show().Contains("  " + panel + "\n"), 5f);
            EngineHost.Run(0.5f);
            return shown;
        }

        [Fact]
        public void TheModelsShowTheirCoversSavedProgressAndTheFranchiseLook()
        {
            // The third value of each tuple is the saved step, as SavedSteps reads it back later.
            Save(("House", "Walls", 3, 3), ("Car", "Chassis", 2, 2));
            ChoosePathUI chooser = Open();

            SubmodelElement[] models = Tiles<SubmodelElement>();
            Assert.Equal(ChoosePathUI.State.SUBMODEL_VIEW, chooser.CurrentState);
            Assert.Equal(2, models.Length);
            for (int i = 0; i < models.Length; i++)
                Assert.Same(DbixApplication.Instance.SkuDraft.Submodels[i].CoverAsset.Texture, Part<Image>(models[i], "mainImage").sprite.texture);
            // One of House's two paths is done: half the bar, which fills in fifths. Car's one path is done.
            Assert.Equal(new[] { 40f, 100f }, models.Select(Bar));
            // Only the finished model sets its animator's Complete flag.
            Assert.False(models[0].GetComponent<Animator>().GetBool(Complete));
            Assert.True(models[1].GetComponent<Animator>().GetBool(Complete));
            Assert.Equal("city", Player.Scenes.FranchiseData.franchiseName);
            Assert.Equal((Color)Player.Scenes.FranchiseData.primaryColor, Part<Image>(models[0], "frameImage").color);
            Assert.Equal((Color)Player.Scenes.FranchiseData.secondaryColor, Part<Image>(models[0], "sliderBackgroundImage").color);
            Assert.Equal("gfx_background_city", Part<Image>(chooser, "Background").sprite.name);
        }

        [Fact]
        public void AModelShowsItsPathsAndBackFocusesTheModelAgain()
        {
            Save(("House", "Walls", 1, 3), ("Car", "Chassis", 2, 2));
            ChoosePathUI chooser = Open();

            // #2 picks the second tile, Car, which becomes the current submodel and loads its
            // building instruction.
            Click("SubmodelElement(Clone)#2");
            Submodel car = DbixApplication.Instance.SkuDraft.Submodels[1];
            Assert.Same(car, DbixApplication.Instance.Submodel);
            Assert.Equal("Car", DbixApplication.Instance.BuildingInstruction.Name);
            Assert.Empty(Tiles<SubmodelElement>());
            PathElement chassis = Assert.Single(Tiles<PathElement>());
            Assert.Same(car.Paths[0].CoverAsset.Texture, Part<Image>(chassis, "mainImage").sprite.texture);
            Assert.Equal(100f, Bar(chassis));
            Assert.True(chassis.GetComponent<Animator>().GetBool(Complete));

            Click("backButton");
            Assert.Equal(ChoosePathUI.State.SUBMODEL_VIEW, chooser.CurrentState);
            // Back returns to the model list with the model just left, index 1, in focus.
            Assert.Equal(1, Focused());

            Click("SubmodelElement(Clone)");
            PathElement[] paths = Tiles<PathElement>();
            Assert.Equal(new[] { "Walls", "Roof" }, paths.Select(p => p.SubmodelPath.PathName));
            // Walls saved at step 1 shows 20, one fifth of the bar. Roof, with nothing saved,
            // shows 0.
            Assert.Equal(new[] { 20f, 0f }, paths.Select(Bar));
            Assert.False(paths[0].GetComponent<Animator>().GetBool(Complete));
        }

        [Fact]
        public void APathLoadsBehindThePreloadingAnimationAndResumesAtItsSavedStep()
        {
            Save(("House", "Walls", 2, 3));
            ChoosePathUI chooser = Open();
            var actions = new List<string>();
            // Records each state sent through TrackActionEvent, to check that the resumed step
            // view is reported.
            Object.FindObjectOfType<TesterDBIX>().TrackActionEvent = (state, data) => actions.Add(state);
            Click("SubmodelElement(Clone)");
            PathElement walls = Tiles<PathElement>()[0];

            Click("PathElement(Clone)", 0.3f);
            LoadingScreen loading = DbixApplication.Instance.loadingScreen;
            // After the click, the chooser is in its loading state with the loading screen up,
            // showing the tile's own cover sprite and a progress slider.
            Assert.Equal(ChoosePathUI.State.LOADING_PATH_VIEW, chooser.CurrentState);
            Assert.True(loading.gameObject.activeSelf);
            Assert.Same(Part<Image>(walls, "mainImage").sprite, Part<Image>(loading, "loadPathImage").sprite);
            Assert.True(Part<Transform>(loading, "progressSlider").gameObject.activeSelf);

            // Loading ends when the chooser hides itself, and up to ten seconds are allowed for
            // it.
            Assert.True(EngineHost.RunUntil(() => !chooser.gameObject.activeSelf, 10f));
            BiPlayer player = DbixApplication.Instance.BiPlayer;
            Assert.Equal("Walls", player.CurrentPath);
            // The player resumes at step 2, the step saved for Walls.
            Assert.Equal(2, player.CurrentStep);
            Assert.Contains("dbix:stepviewresume", actions);
            Assert.False(loading.gameObject.activeSelf);
            // Each brick with its geometry; the decorated one with its decoration too.
            Assert.Equal(new[] { "brick-0", "brick-1", "brick-2" }, player.PathBricks.Select(b => b.Brick.PersistentId));
            var assets = player.PathBricks.Select(b => b.BrickDraft.GetAllSubEntities()).ToArray();
            Assert.All(assets, a => Assert.True(a.OfType<BrickGeometryAsset>().Single().IsComplete()));
            // Only the third brick, the decorated one, has a decoration asset among its
            // sub-entities.
            Assert.True(assets[2].OfType<CompoundDecorationAsset>().Single().IsComplete());
        }

        [Fact]
        public void BackWhileAPathLoadsFocusesItsTileThenItsModel()
        {
            ChoosePathUI chooser = Open();
            Click("SubmodelElement(Clone)");
            Click("PathElement(Clone)#2", 0.3f);

            Click("backButton", 1.5f);
            // Back during the load returns to the path list with the clicked second tile, index 1,
            // in focus and its cover shown again.
            Assert.Equal(ChoosePathUI.State.PATH_VIEW, chooser.CurrentState);
            Assert.Equal(1, Focused());
            Assert.True(Part<Image>(Tiles<PathElement>()[1], "mainImage").gameObject.activeSelf);
            Assert.False(DbixApplication.Instance.loadingScreen.gameObject.activeSelf);

            // Back again: House, the model of those paths, is in focus, not the model at the path's index.
            Click("backButton");
            Assert.Equal(ChoosePathUI.State.SUBMODEL_VIEW, chooser.CurrentState);
            Assert.Equal(0, Focused());
        }

        [Fact]
        public void APathThatTheBuildingInstructionLacksEndsInTheBrokenDataPopup()
        {
            string data = UseAssetsCopy();
            string recipe = Path.Combine(data, "OfflineFiles", "SKUs", "10001", "10001.xml");
            // The recipe in the folder that UseAssetsCopy returns is rewritten so the Roof path is
            // named Garden, and the chooser lists a path the building instruction lacks.
            File.WriteAllText(recipe, File.ReadAllText(recipe).Replace("\"Roof\"", "\"Garden\""));
            ChoosePathUI chooser = Open();
            Click("SubmodelElement(Clone)");

            Click("PathElement(Clone)#2");
            // Choosing that path brings up the damaged-data popup. OK returns to the path list
            // with both tiles and no loading screen.
            Assert.True(PopupShows(Constants.LXFML_DATA_DAMAGED));
            Click("OkButton");
            Assert.Equal(ChoosePathUI.State.PATH_VIEW, chooser.CurrentState);
            Assert.Equal(2, Tiles<PathElement>().Length);
            Assert.False(DbixApplication.Instance.loadingScreen.gameObject.activeSelf);
        }

        [Fact]
        public void ACompletedPathIsResetOnItsTrashcanAndTheMoreButtonsResetAllOfAModel()
        {
            Save(("House", "Walls", 3, 3), ("House", "Roof", 2, 2), ("Car", "Chassis", 2, 2));
            ChoosePathUI chooser = Open();
            Click("SubmodelElement(Clone)");

            Click("moreButton");
            // The more button switches its image to the open-menu sprite.
            Assert.Equal("menuOpenSprite", Part<Image>(chooser, "MoreButtonImage").sprite.name);
            Click("InfoButton");
            // The info panel shows the SKU with the model index, 0 for House.
            Assert.Equal("10001-0", Part<TextMeshProUGUI>(chooser, "skuText").text);
            Click("InfoCloseButton");
            Assert.False(Part<InformationPanel>(chooser, "InfoPanel").gameObject.activeSelf);

            // Every path of House is done, so the more-buttons offer to delete them all: the tiles
            // gather and the bunch's checkmark goes to the trashcan.
            Click("DeleteButton");
            Assert.Equal(ChoosePathUI.State.PROGRESS_RESET_VIEW, chooser.CurrentState);
            Vector3 trashcan = chooser.transform.Find("Trashcan").position;
            Assert.True(UIInput.Drag("PathElement(Clone)", trashcan.x, trashcan.y));
            EngineHost.Run(1f);
            Assert.Equal(ChoosePathUI.State.PATH_VIEW, chooser.CurrentState);
            // Both House bars drop to 0 and their saved steps become 0, while Car keeps 2.
            Assert.Equal(new[] { 0f, 0f }, Tiles<PathElement>().Select(Bar));
            Assert.Equal(new[] { 0, 0, 2 }, SavedSteps());

            Click("backButton");
            Click("SubmodelElement(Clone)#2");
            Click("InfoButton");
            Assert.Equal("10001-1", Part<TextMeshProUGUI>(chooser, "skuText").text);
            Click("InfoCloseButton");
            PathElement chassis = Tiles<PathElement>()[0];
            // A finished tile's checkmark brings up its own trashcan. Dropping the tile there
            // resets only Chassis and sets the tile's ResetProgress flag, leaving every saved step
            // at 0.
            Click("CheckMarkButton");
            trashcan = Part<TrashcanController>(chassis, "Trashcan").transform.position;
            Assert.True(UIInput.Drag("PathElement(Clone)", trashcan.x, trashcan.y));
            EngineHost.Run(0.5f);
            Assert.True(chassis.GetComponent<Animator>().GetBool(Animator.StringToHash("ResetProgress")));
            Assert.Equal(new[] { 0, 0, 0 }, SavedSteps());
        }
    }
}
