using LEGO.DBIX.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>
        /// The path chooser (choose your path): model and path tiles on a scroll view, the back and
        /// more buttons, and the reset of a model's progress.
        /// </summary>
        static void DBIX_CYP()
        {
            GameObject root = ScreenCanvas("ChoosePathUI", typeof(CanvasGroup));
            ChoosePathCanvasGroup.canvasGroup = Get<CanvasGroup>(root);

            GameObject background = Obj("Background", root.transform, typeof(Image));
            Add<GameObjectLinkSetter>(background, ("link", ChoosePathBackgroundLink));

            GameObject scrollView = Obj("ScrollView", root.transform);
            // The tiles go under the content, which holds nothing else.
            GameObject content = Obj("Content", Obj("Viewport", scrollView.transform).transform, typeof(HorizontalLayoutGroup), typeof(CanvasGroup), typeof(Animator));
            var contentsAnimator = Add<ScrollViewContentsAnimator>(content,
                ("scrollViewData", ScrollViewData), ("cg_Content", Get<CanvasGroup>(content)),
                ("loadingScreenLink", LoadingScreenLink), ("parentCanvas", Get<Canvas>(root)));
            // Beside the scroll view, not above its tiles: the chooser hides the controller's object
            // while a path loads, and the way back flies the path's picture onto its tile again.
            var scrollViewController = Add<ScrollViewController>(Obj("ScrollViewController", root.transform), ("contentsAnimator", contentsAnimator));
            var deleteProgress = Add<ScrollViewContentsDeleteProgress>(content, ("animator", Get<Animator>(content)),
                ("progressDeleteAnimator", Add<ProgressDeleteAnimator>(Obj("ProgressDeleteAnimator", root.transform, typeof(Animator)))),
                ("trashcan", Add<TrashcanController>(Above(Obj("Trashcan", root.transform)))));

            GameObject moreButtons = Obj("MoreButtons", root.transform, typeof(Animator));
            GameObject info = Obj("InfoPanel", moreButtons.transform);
            info.SetActive(false);
            Add<InformationPanel>(info, ("choosePathBackground", ChoosePathBackgroundLink),
                ("backButton", Get<Button>(Obj("InfoCloseButton", info.transform, typeof(Image), typeof(Button)))));
            // Shown only while every path of the model is complete.
            ToggleButton delete = Toggle("DeleteButton", moreButtons.transform, false);
            delete.gameObject.SetActive(false);
            var moreButtonsChoosePath = Add<MoreButtonsChoosePath>(moreButtons,
                ("moreButtonImage", Obj("MoreButtonImage", moreButtons.transform, typeof(Image))),
                ("infoButton", Toggle("InfoButton", moreButtons.transform, false)), ("infoPanel", info),
                ("deleteButton", delete), ("deleteProgressAnimator", deleteProgress));

            var choosePath = Add<ChoosePathUI>(root,
                ("chooseYourPathLink", ChooseYourPathLink), ("backgroundImage", Get<Image>(background)),
                ("moreButtonsChoosePath", moreButtonsChoosePath), ("loadingScreenLink", LoadingScreenLink),
                ("scrollViewController", scrollViewController), ("contentParentRect", (RectTransform)content.transform),
                ("popupGUILink", PopupGUILink), ("scrollViewContentsDeleteProgress", deleteProgress),
                ("confettiPainter", Add<ConfettiPainter>(Obj("Confetti", root.transform))),
                ("submodelElementPrefab", Get<SubmodelElement>(SubmodelElementPrefab)), ("pathElementPrefab", Get<PathElement>(PathElementPrefab)),
                ("franchiseDataHolder", FranchiseData));
            Set(deleteProgress, ("choosePathUI", choosePath));
            Set(moreButtonsChoosePath, ("choosePathUI", choosePath));
        }

        /// <summary>
        /// A model's tile: cover, progress bar of its paths, checkmark. Inactive, so that a copy is
        /// set up (Init) before it wakes.
        /// </summary>
        static GameObject SubmodelElementPrefab => _submodelElementPrefab ??= MakeSubmodelElementPrefab();
        private static GameObject _submodelElementPrefab;

        static GameObject MakeSubmodelElementPrefab()
        {
            GameObject tile = Tile("SubmodelElement");
            tile.AddComponent<Button>();
            tile.AddComponent<Animator>();
            Add<SubmodelElement>(tile, ("progressSlider", ProgressBar(tile.transform)));
            return tile;
        }

        /// <summary>
        /// A path's tile: cover, progress bar, and a checkmark that drags to its trashcan to reset
        /// the path. Inactive, so that a copy is set up (Init) before it wakes.
        /// </summary>
        static GameObject PathElementPrefab => _pathElementPrefab ??= MakePathElementPrefab();
        private static GameObject _pathElementPrefab;

        static GameObject MakePathElementPrefab()
        {
            GameObject tile = Tile("PathElement");
            tile.AddComponent<Button>();
            tile.AddComponent<Animator>();
            tile.AddComponent<CheckMarkDragController>();
            GameObject checkMark = Obj("CheckMark", tile.transform);
            GameObject checkMarkButton = Obj("CheckMarkButton", checkMark.transform, typeof(Image), typeof(Button));
            Add<PathElement>(tile,
                ("progressSlider", ProgressBar(tile.transform)), ("checkMark", checkMark), ("checkMarkButton", Get<Button>(checkMarkButton)),
                ("trashcan", Add<TrashcanController>(Above(Obj("Trashcan", tile.transform)))),
                ("pathName", Get<TextMeshProUGUI>(Obj("PathName", tile.transform, typeof(TextMeshProUGUI)))));
            return tile;
        }

        /// <summary>
        /// An inactive tile with a box as large as it, that knocks the loading screen's image away.
        /// </summary>
        static GameObject Tile(string name)
        {
            GameObject tile = EngineHost.Prefab(name, false);
            ((RectTransform)tile.transform).sizeDelta = new Vector2(400f, 600f);
            tile.AddComponent<Image>();
            tile.AddComponent<BoxCollider2D>().size = new Vector2(400f, 600f);
            return tile;
        }

        /// <summary>
        /// Puts a trashcan above the tiles, where a checkmark is dragged to.
        /// </summary>
        static GameObject Above(GameObject trashcan)
        {
            trashcan.transform.localPosition = new Vector3(0f, 400f, 0f);
            return trashcan;
        }

        /// <summary>
        /// A tile's progress bar, filling in fifths of its width.
        /// </summary>
        static ProgressBar ProgressBar(Transform parent)
        {
            return Add<ProgressBar>(Obj("ProgressBar", parent), ("stumpsPositions", new[] { 0f, 20f, 40f, 60f, 80f, 100f }));
        }
    }
}
