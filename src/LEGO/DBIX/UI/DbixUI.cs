using UnityEngine;
using UnityEngine.UI;
using System;
using LEGO.DBIX.UI.EOP;
using LEGO.DBIX.Model;
using LEGO.Base.Assets;

namespace LEGO.DBIX.UI
{
    public class DbixUI : MonoBehaviour
    {
        [SerializeField]
        private GameObjectLink loadingScreenLink = null;
        [SerializeField]
        private BackButtonHandler backButtonHandler = null;
        [SerializeField]
        private ChooseYourPathLink chooseYourPathLink = null;
        [SerializeField]
        private StepPanelUILink stepPanelUILink = null;
        [SerializeField]
        private EopManager eopManager = null;
        [SerializeField]
        private PopupGUILink popupGUILink = null;

        [SerializeField]
        private FranchiseData franchiseDataHolder = null;

        private StepPanelUI stepPanelUI = null;
        private RectTransform bottomPanel = null;
        private RectTransform topRightPanel = null;
        private Image rotateIcon = null;
        private Image shooterIcon = null;
        private Image stickerIcon = null;

        // all franchise settings are saved here. The others are used as stored data.
        [Serializable]
        public class Franchise
        {
            public string franchiseName;
            public Color32 primaryColor;
            public Color32 secondaryColor;
            public Color32 EOPBackgroundColor;
            public string backgroundTextureName;
        }
        [SerializeField]
        private Franchise[] franchizeColorInformation;

        private Franchise currentFranchise;

        /// <summary>
        /// Accessor for franchise info to other classes
        /// </summary>
        public Franchise FranchiseInfo { get { return currentFranchise; } }
        public Vector2 BottomAreaSize { get { return bottomPanel.rect.size; } }
        public Vector2 BottomAreaPosition { get { return new Vector2(bottomPanel.position.x, bottomPanel.position.y); } }
        public Vector2 TopRightAreaSize { get { return topRightPanel.rect.size; } }
        public StepPanelUI StepPanelUI { get { return stepPanelUI; } }
        public DBIXPopupGUI PopupUI { get { return popupGUILink.popupGUI; } }
        public BackButtonHandler BackButtonHandler { get { return backButtonHandler; } }

        private SkuDraft _skuDraft = null;

        /// <summary>
        /// Setup the DbixUI - instantiating the StepPanelUI, etc
        /// </summary>
        public void Setup()
        {
            // Landscape autorotation is enabled only outside standalone mode. In standalone mode
            // the Screen settings are left as they were.
            if (!LEGO.Base.LEGOApplication.StandaloneMode)
            {
                Screen.autorotateToLandscapeRight = true;
                Screen.autorotateToLandscapeLeft = true;
            }
            // The cached panels and icons below are taken from the link after the prefab is
            // instantiated. Until Setup has run, the area accessors and icon setters meet null
            // fields.
            Instantiate(DbixApplication.Instance.DbixAppConfig.StepPanelUIPrefab, transform);
            stepPanelUI = stepPanelUILink.stepPanelUI;
            bottomPanel = stepPanelUI.BottomPanel;
            topRightPanel = stepPanelUI.TopRightPanel;
            rotateIcon = stepPanelUI.RotateIcon;
            shooterIcon = stepPanelUI.ShooterIcon;
            stickerIcon = stepPanelUI.StickerIcon;
            stepPanelUI.Setup(eopManager);
            popupGUILink.popupGUI.LocalizePanels("GUI/");
        }

        /// <summary>
        /// Sets visibility of a rotation on the rotate icon
        /// </summary>
        /// <param name="visible">Show or hide the icon</param>
        public void SetRotationIcon(bool visible)
        {
            rotateIcon.gameObject.SetActive(visible);
        }

        public void SetNewSkuDraft(SkuDraft draft)
        {
            // Stored for OnFinishLoadingSKU, so a draft must be set before loading finishes or
            // null is passed on.
            _skuDraft = draft;
            Show();
        }

        /// <summary>
        /// Set the the UI visible
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Show the loading screen
        /// </summary>
        public void ShowLoading(Base.Entity entity)
        {
            // A null entity is ignored and no loading screen is shown.
            if (entity != null) {
                loadingScreenLink.gameObject.GetComponent<LoadingScreen>().ShowLoadingScreen(entity, false, false);
            }
        }

        /// <summary>
        /// Hide the loading screen
        /// </summary>
        public void HideLoading(bool force = false)
        {
            loadingScreenLink.gameObject.GetComponent<LoadingScreen>().CloseLoadingScreen(force);
        }

        /// <summary>
        /// Initialize choose your path when the SIU receives a new SKU
        /// </summary>
        public void OnFinishLoadingSKU()
        {
            if (chooseYourPathLink.chooseYourPath != null)
            {
                chooseYourPathLink.chooseYourPath.InitializeWithSku(_skuDraft);
            }
        }

        /// <summary>
        /// Set the franchise color based on the franchise name
        /// </summary>
        /// <param name="franchise"></param>
        public void SetFranchise(string franchise)
        {
            // set no color as standard.
            Franchise newFranchise = new Franchise { franchiseName = "None",
                primaryColor = Color.red, secondaryColor = Color.blue, EOPBackgroundColor = Color.black};

            // Matching is a case-insensitive substring test and the first hit wins, so array order
            // matters. For example, "Star Wars Collection" picks an entry named "star wars" over
            // any later entry that would also match.
            for (int i = 0; i < franchizeColorInformation.Length; i++)
            {
                // A null franchise argument throws here.
                if (franchise.ToLowerInvariant().Contains(franchizeColorInformation[i].franchiseName.ToLowerInvariant()))
                {
                    newFranchise = franchizeColorInformation[i];
                    break;
                }
            }

            // Franchise is a class, so this holds the configured array element itself, not a copy.
            // Changes made through FranchiseInfo alter the serialized entry.
            currentFranchise = newFranchise;

            // Copies every field into the shared data holder, so readers of that holder see the
            // same franchise as FranchiseInfo.
            franchiseDataHolder.franchiseName = newFranchise.franchiseName;
            franchiseDataHolder.primaryColor = newFranchise.primaryColor;
            franchiseDataHolder.secondaryColor = newFranchise.secondaryColor;
            franchiseDataHolder.EOPBackgroundColor = newFranchise.EOPBackgroundColor;
            franchiseDataHolder.backgroundTextureName = newFranchise.backgroundTextureName;

            if (DbixApplication.Instance.DbixAppConfig.HasChooseYourPath)
            {
                string textureName = LEGO.Base.LEGOApplication.Active.AppName + "/FranchiseBackgrounds/" + franchiseDataHolder.backgroundTextureName;
                loadingScreenLink.gameObject.GetComponent<LoadingScreen>().SetLoadingBackgroundImage(AssetCache.GetLazyLoadResourceEntity<Texture2D>(textureName));
            }

            // Runs after the loading background is set and regardless of HasChooseYourPath.
            stepPanelUI.SetFranchiseColors(newFranchise);
        }

        /// <summary>
        /// Go back from BI (LFA mode) to The merry-go-round UI
        /// </summary>
        public void ReturnToPaths()
        {
            if (chooseYourPathLink.chooseYourPath != null)
            {
                chooseYourPathLink.chooseYourPath.ReturnFromBI();
            }
            // The step UI is hidden even when no path chooser is linked.
            SetStepUIVisible(false);
        }

        /// <summary>
        /// Set the visibility of the StepUI panels
        /// </summary>
        /// <param name="visible"></param>
        public void SetStepUIVisible(bool visible)
        {
            stepPanelUI.gameObject.SetActive(visible);
        }

        /// <summary>
        /// Set the visibility of the shooter icon
        /// </summary>
        /// <param name="show"></param>
        public void ShowShooterIcon(bool show)
        {
            shooterIcon.gameObject.SetActive(show);
        }

        /// <summary>
        /// Set the visibility of the sticker icon
        /// </summary>
        /// <param name="show"></param>
        public void ShowStickerIcon(bool show)
        {
            stickerIcon.gameObject.SetActive(show);
        }
    }
}
