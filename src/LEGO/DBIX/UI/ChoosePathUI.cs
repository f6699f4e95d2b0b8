/*
 * Drives the screen where the user picks a submodel and then one of its paths, switching between
 * those two views inside one scroll view whose content parent holds both kinds of elements.
 * InitializeWithSku loads progress for the SKU and calls DisplaySubmodels, which shows the
 * submodel list when there are several submodels or goes straight to DisplayPaths for a single
 * one. Tapping a path element calls LoadBIPath, whose coroutine plays a preloading animation and
 * then hands the path to the BiPlayer. _state records the current view and decides what the back
 * button does. Element lists are created when first needed, reused while the same submodel stays
 * loaded, and destroyed in CleanUp when leaving for the parent app.
 */
using LEGO.DBIX.Model;
using LEGO.DBIX.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// CYP_Base supplies Awake and the InitializeWithSku and ReturnFromBI entry points that this
    /// class overrides.
    /// </summary>
    public class ChoosePathUI : CYP_Base
    {
        public delegate void BackButtonHandler();
        /// <summary>
        /// Raised only when back is pressed in PATH_VIEW, before returning to submodels or exiting;
        /// OnDestroy clears every subscriber.
        /// </summary>
        public event BackButtonHandler BackButtonEvent;

        [SerializeField] private Image backgroundImage;
        [SerializeField] private Button backButton;
        [SerializeField] private Button moreButton;
        [SerializeField] private MoreButtonsChoosePath moreButtonsChoosePath;
        [SerializeField] private GameObjectLink loadingScreenLink;
        [SerializeField] private ScrollViewController scrollViewController;
        [SerializeField] private RectTransform contentParentRect;
        [SerializeField] private PopupGUILink popupGUILink;
        [SerializeField] private ScrollViewContentsDeleteProgress scrollViewContentsDeleteProgress;
        [SerializeField] private Image loadPathImage;
        [SerializeField] private AnimationCurve loadingAnimationCurve;
        [SerializeField] private CameraBackground cameraBackground;
        [SerializeField] private GameObject particleCamera;
        [SerializeField] private ConfettiPainter confettiPainter;

        [Space]
        [Header("Prefabs")]
        [SerializeField] private SubmodelElement submodelElementPrefab;
        [SerializeField] private PathElement pathElementPrefab;
        [SerializeField] private FranchiseData franchiseDataHolder;

        /// <summary>
        /// Submodel whose paths were last requested for display; DisplaySubmodels clears it and
        /// cancelling a path load passes it back to DisplayPaths.
        /// </summary>
        private Submodel loadedSubmodel;
        /// <summary>
        /// While a path loads this holds the tapped path index (set in
        /// LoadBIPathCoroutine), and the back handler restores the path focus from it.
        /// DisplaySubmodels sets it to -1.
        /// </summary>
        private int loadingPathIndex = 0;
        private Coroutine loadBIPathCoroutine;
        private Coroutine showLoadAnimationCoroutine;
        private BiProgressTracker _biProgressTracker = null;
        private SkuDraft _skuDraft = null;
        private PathDraft _activePath = null;
        /// <summary>
        /// Set only after LoadSubModel succeeds; DisplayPaths compares against it to decide whether
        /// existing path elements can be reused, and LoadBIPathCoroutine reads its VXID.
        /// </summary>
        private Submodel _loadedSubmodel = null;
        /// <summary>
        /// Focus positions restored when returning to the submodel list or the path list;
        /// InitializeWithSku resets both to 0, and the path index is also reset whenever a
        /// different submodel's paths are built.
        /// </summary>
        private int _lastSelectedSubmodelIndex = 0;
        private int _lastSelectedPathIndex = 0;
        /// <summary>
        /// Current view; BackButtonPressed switches on it, and CheckShowDeleteProgressButton does
        /// nothing while it is PROGRESS_RESET_VIEW.
        /// </summary>
        private State _state = State.NONE;
        private List<SubmodelElement> submodelsElements;
        private List<PathElement> pathElements;

        public State CurrentState
        {
            get { return _state; }
        }

        public enum State
        {
            NONE,
            SUBMODEL_VIEW,
            PATH_VIEW,
            LOADING_PATH_VIEW,
            PROGRESS_RESET_VIEW
        }

        public void StopAnimations()
        {
            scrollViewController.StopAnimations();
        }

        protected override void Awake()
        {
            base.Awake();
            // When the scroll view finishes moving to an item, input is unlocked and the
            // delete-progress button is re-evaluated.
            scrollViewController.GotoItemDoneEvent += ScrollViewController_GotoItemDoneEvent;
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(BackButtonPressed);
            // Removing before adding keeps a single subscription on the static event if Awake runs
            // again; OnDestroy removes it.
            BiPlayer.BiLoadedWaitingEvent -= BiPlayer_BiLoadedWaitingEvent;
            BiPlayer.BiLoadedWaitingEvent += BiPlayer_BiLoadedWaitingEvent;
        }

        /// <summary>
        /// Once a loaded BI is waiting, the back button is hidden and every input zone is locked;
        /// ScrollViewController_GotoItemDoneEvent releases the locks again.
        /// </summary>
        private void BiPlayer_BiLoadedWaitingEvent()
        {
            backButton.gameObject.SetActive(false);
            InputManager.Instance.SetLockedZones(InputManager.Zone.ALL);
        }

        private void OnEnable()
        {
            if (cameraBackground != null)
                cameraBackground.enabled = false;

            // BackButtonPressed is registered with the app-wide back handler only while this
            // screen is enabled; OnDisable removes it again.
            DbixApplication.Instance.DbixUI.BackButtonHandler.AddBackButtonAction(BackButtonPressed);
            // Multi-touch stays off while this screen is shown and is turned back on in OnDisable.
            Input.multiTouchEnabled = false;
            backButton.gameObject.SetActive(true);
            // LoadBIPath drops the rate to 30 while a path loads; enabling the screen restores 60.
            Application.targetFrameRate = 60;
        }

        private void OnDisable()
        {
            if (cameraBackground != null)
                cameraBackground.enabled = true;

            DbixApplication.Instance.DbixUI.BackButtonHandler.RemoveBackButtonAction(BackButtonPressed);
            Input.multiTouchEnabled = true;
        }

        private void ScrollViewController_GotoItemDoneEvent()
        {
            CheckShowDeleteProgressButton();
            InputManager.Instance.SetLockedZones(InputManager.Zone.NONE);
        }

        /// <summary>
        /// Only path elements that are currently active and enabled get their checkmark button
        /// toggled.
        /// </summary>
        private void EnableCheckmarkButtons(bool enable)
        {
            if (pathElements != null)
                for (int i = 0; i < pathElements.Count; i++)
                    if (pathElements[i].isActiveAndEnabled)
                        pathElements[i].EnableCheckmarkButton(enable);
        }

        /// <summary>
        /// The delete-progress button is shown only when path elements exist, every one of them is
        /// active in the hierarchy and each reports PathCompleted. Example: with three paths and
        /// one incomplete, the button is hidden; in the submodel view the path elements are
        /// inactive, so it stays hidden there too.
        /// </summary>
        private void CheckShowDeleteProgressButton()
        {
            // During the reset view the button keeps whatever visibility the reset flow gave it.
            if (_state == State.PROGRESS_RESET_VIEW)
                return;

            if (pathElements == null)
            {
                moreButtonsChoosePath.ShowDeleteProgressButton(false);
                return;
            }    

            for (int i = 0; i < pathElements.Count; i++)
            {
                if (!pathElements[i].gameObject.activeInHierarchy || !pathElements[i].PathCompleted)
                {
                    moreButtonsChoosePath.ShowDeleteProgressButton(false);
                    return;
                }
            }
            
            moreButtonsChoosePath.ShowDeleteProgressButton(true);
        }

        public override void InitializeWithSku(SkuDraft skuDraft)
        {
            SetFranchiseColors();
            // Unsubscribing first prevents duplicate ExitingToParentApp handlers when the screen
            // is initialised for several SKUs.
            DbixApplication.Instance.OnExitToParentApp -= ExitingToParentApp;
            DbixApplication.Instance.OnExitToParentApp += ExitingToParentApp;
            scrollViewController.gameObject.SetActive(true);
            _state = State.NONE;
            _skuDraft = skuDraft;
            gameObject.SetActive(true);
            // Listeners are cleared first so repeated initialisation does not stack panel-open
            // handlers.
            moreButton.onClick.RemoveAllListeners();
            moreButton.onClick.AddListener(() => { ToggleMoreButtonsPanel(true); });
            _biProgressTracker = DbixApplication.Instance.BiProgressTracker;
            // Progress has to be loaded before DisplaySubmodels, because building the elements
            // reads submodel and path progress from the tracker.
            _biProgressTracker.LoadSkuProgress(_skuDraft);
            _lastSelectedSubmodelIndex = 0;
            _lastSelectedPathIndex = 0;
            DisplaySubmodels();
        }

        private void OnDestroy()
        {
            DbixApplication.Instance.OnExitToParentApp -= ExitingToParentApp;
            BiPlayer.BiLoadedWaitingEvent -= BiPlayer_BiLoadedWaitingEvent;
            BackButtonEvent = null;
        }

        private void ToggleMoreButtonsPanel(bool toggle = true)
        {
            moreButtonsChoosePath.ToggleOnOff(toggle);
        }

        public void SetFranchiseColors()
        {
            // Looks up a background texture named after the franchise and falls back to the
            // default texture when none is found.
            Texture2D backgroundTexture = Base.Assets.AssetCache.GetLazyLoadResourceEntity<Texture2D>("CYP/FranchiseBackgrounds/gfx_background_" + franchiseDataHolder.franchiseName);

            if (backgroundTexture == null)
            {
                backgroundTexture = Base.Assets.AssetCache.GetLazyLoadResourceEntity<Texture2D>("CYP/FranchiseBackgrounds/gfx_background_default");
            }

            // The sprite spans the whole texture with its pivot at the bottom-left, and Tiled mode
            // repeats it across the image.
            backgroundImage.sprite = Sprite.Create(backgroundTexture, new Rect(0.0f, 0.0f, backgroundTexture.width, backgroundTexture.height), Vector2.zero);
            backgroundImage.type = Image.Type.Tiled;

            confettiPainter.SetFranchiseColours(franchiseDataHolder.primaryColor, franchiseDataHolder.secondaryColor);
        }

        /// <summary>
        /// With a null entity only the background is shown and the loading screen is left as it is;
        /// the scroll view is hidden in either case.
        /// </summary>
        public void ShowLoading(Base.Entity entity)
        {
            gameObject.SetActive(true);
            backgroundImage.gameObject.SetActive(true);

            if (entity != null)
            {
                loadingScreenLink.gameObject.GetComponent<LoadingScreen>().ShowLoadingScreen(entity, false, false);
            }

            scrollViewController.gameObject.SetActive(false);
            CheckShowDeleteProgressButton();
        }

        private IEnumerator ShowLoadingCoroutine(Sprite pathSprite, Vector2 imageSize, Vector2 startPosition)
        {
            ShowLoading(null);
            // The started coroutine is stored so BackButtonPressed can stop the preload animation,
            // and yielding on it makes LoadBIPathCoroutine wait until the animation ends.
            yield return showLoadAnimationCoroutine = StartCoroutine(loadingScreenLink.gameObject.GetComponent<LoadingScreen>().ShowPreloadingAnimation(pathSprite, imageSize, startPosition));
        }

        /// <summary>
        /// Restores the scroll view and closes the loading screen; DisplayPaths passes false to
        /// keep the background, while the path-loaded callback passes true.
        /// </summary>
        public void HideLoading(bool hideBackground)
        {
            scrollViewController.gameObject.SetActive(true);
            loadingScreenLink.gameObject.GetComponent<LoadingScreen>().CloseLoadingScreen(false);

            if (hideBackground) {backgroundImage.gameObject.SetActive(false);}
        }

        public void StopLoadingScreenAnimation()
        {
            loadingScreenLink.gameObject.GetComponent<LoadingScreen>().HideKickOffAnimation();
        }

        /// <summary>
        /// Runs when the user comes back from a BI: reopens the path view, refreshes each path
        /// element's trashcan and progress, and refocuses the path that was loaded. pathElements
        /// must already exist here, because it is iterated without a null check.
        /// </summary>
        public override void ReturnFromBI()
        {
            _state = State.PATH_VIEW;
            gameObject.SetActive(true);
            backgroundImage.gameObject.SetActive(true);
            CheckShowDeleteProgressButton();

            for (int i = 0; i < pathElements.Count; i++)
            {
                pathElements[i].ShowTrashcanCleanup();
                pathElements[i].UpdateProgress();
            }

            scrollViewController.SetFocusedItem(_lastSelectedPathIndex, false);
        }

        /// <summary>
        /// Closes the more-buttons panel and enters the reset view, in which
        /// CheckShowDeleteProgressButton stops changing the delete button.
        /// </summary>
        public void EnterResetProgressView()
        {
            ToggleMoreButtonsPanel(false);
            _state = State.PROGRESS_RESET_VIEW;
        }

        public void ExitProgressResetView()
        {
            moreButtonsChoosePath.ShowDeleteProgressButton(false);
            _state = State.PATH_VIEW;
        }

        /// <summary>
        /// Chooses the view from the submodel count. With two or more submodels, the list is built
        /// once and afterwards only re-shown with the path elements hidden; with exactly one, its
        /// paths are shown directly. _skuDraft must contain at least one submodel.
        /// </summary>
        private void DisplaySubmodels()
        {
            loadedSubmodel = null;
            loadingPathIndex = -1;
            ToggleMoreButtonsPanel(false);

            if (_skuDraft.Submodels.Count > 1)
            {
                _state = State.SUBMODEL_VIEW;
                scrollViewController.gameObject.SetActive(true); // in case we came back fast during paths initialization
                if (submodelsElements == null)
                {
                    submodelsElements = new List<SubmodelElement>();
                    LoadSubmodels();
                }
                else
                {
                    // Un-hide submodels that are hidden
                    EnablePaths(false);
                    EnableSubmodels(true);
                }

                scrollViewController.SetFocusedItem(_lastSelectedSubmodelIndex, false);
            }
            else
            {
                DisplayPaths(_skuDraft.Submodels[0], 0);
            }
        }

        /// <summary>
        /// If this submodel is already the loaded one, its existing path elements are re-shown and
        /// the last path focus is kept. Otherwise the old elements are destroyed, new ones are
        /// built and focus resets to the first path. immediately is passed to SetFocusedItem, and
        /// cancelling a load passes true.
        /// </summary>
        private void DisplayPaths(Submodel submodel, int submodelIndex, bool immediately = false)
        {
            loadedSubmodel = submodel;
            ToggleMoreButtonsPanel(false);

            _lastSelectedSubmodelIndex = submodelIndex;
            _state = State.PATH_VIEW;

            // Reference comparison against the last submodel that loaded successfully.
            if (_loadedSubmodel == submodel)
            {
                EnableSubmodels(false);
                EnablePaths(true);
            }
            else
            {
                if (pathElements != null)
                {
                    for (int i = 0; i < pathElements.Count; i++)
                    {
                        Destroy(pathElements[i].gameObject);
                    }
                    pathElements.Clear();
                }
                else { pathElements = new List<PathElement>(); }

                EnableSubmodels(false);
                LoadSubmodelPaths(submodel);
                _lastSelectedPathIndex = 0;
                // Keeps the background while closing any loading screen left over from an earlier
                // load.
                HideLoading(false);
            }
            scrollViewController.SetFocusedItem(_lastSelectedPathIndex, immediately);
        }

        private void EnableSubmodels(bool enable)
        {
            if (submodelsElements != null)
            {
                for (int i = 0; i < submodelsElements.Count; i++)
                {
                    submodelsElements[i].gameObject.SetActive(enable);
                }
            }
        }

        private void EnablePaths(bool enable)
        {
            if (pathElements != null)
            {
                for (int i = 0; i < pathElements.Count; i++)
                {
                    pathElements[i].gameObject.SetActive(enable);
                }
            }
        }

        /// <summary>
        /// Plays a click, stops downloads and resets the trashcans on visible path elements. It
        /// then acts on _state: cancel a loading path, leave the app from the submodel list or
        /// NONE, step back from paths, or leave the reset view.
        /// </summary>
        private void BackButtonPressed()
        {
            DbixApplication.Instance.AudioManager.PlayGenericClickSound(); 
            Base.RequestOperator.Instance.StopDownloads();
            if (pathElements != null)
                for (int i = 0; i < pathElements.Count; i++)
                    if (pathElements[i].gameObject.activeInHierarchy)
                        pathElements[i].ShowTrashcanCleanup();

            switch (_state)
            {
                case State.LOADING_PATH_VIEW:
                    {
                        Application.targetFrameRate = 60;
                        // Return focus to the path being loaded. loadingPathIndex holds that
                        // path index here.
                        _lastSelectedPathIndex = loadingPathIndex;
                        DisplayPaths(loadedSubmodel, _lastSelectedSubmodelIndex, true);
                        // The returning path's main image stays hidden until the back-from-loading
                        // animation completes, and that animation's callback shows it again.
                        pathElements[_lastSelectedPathIndex].ShowMainImage(false);

                        // A non-null handle means the coroutine is still in its preload animation
                        // and has not reached LoadBI, so stopping both coroutines prevents the
                        // load from starting.
                        if (loadBIPathCoroutine != null)
                        {
                            StopCoroutine(loadBIPathCoroutine);
                            StopCoroutine(showLoadAnimationCoroutine);
                            loadBIPathCoroutine = null;
                        }

                        StartCoroutine(loadingScreenLink.gameObject.GetComponent<LoadingScreen>().ShowBackFromLoadingCoroutine(pathElements[_lastSelectedPathIndex].GetMainImagePos(), () => { pathElements[_lastSelectedPathIndex].ShowMainImage(true); }));
                        break;
                    }
                case State.SUBMODEL_VIEW:
                    {
                        loadingScreenLink.gameObject.GetComponent<LoadingScreen>().CloseLoadingScreen(true);

                        DbixApplication.Instance.ExitToParentApp();

                        break;
                    }
                case State.PATH_VIEW:

                    BackButtonEvent?.Invoke();

                    // With several submodels, back returns to the list; with a single one there is
                    // no list, so the app is exited.
                    if (_skuDraft.Submodels.Count > 1)
                    {
                        DisplaySubmodels();

                    }
                    else
                    {
                        loadingScreenLink.gameObject.GetComponent<LoadingScreen>().CloseLoadingScreen(true);

                        DbixApplication.Instance.ExitToParentApp();
                    }

                    break;

                case State.NONE:
                    loadingScreenLink.gameObject.GetComponent<LoadingScreen>().CloseLoadingScreen(true);

                    DbixApplication.Instance.ExitToParentApp();
                    break;

                case State.PROGRESS_RESET_VIEW:
                    // Plays the exit animation for the reset view and returns to the path view.
                    scrollViewContentsDeleteProgress.ExitProgressResetAnimation(scrollViewContentsDeleteProgress.BunchOutID);
                    CheckShowDeleteProgressButton();
                    _state = State.PATH_VIEW;
                    break;

            }
            // Re-evaluated after every branch, once the state change has been made.
            CheckShowDeleteProgressButton();
        }

        // Initialize Submodel elements
        private void LoadSubmodels()
        {
            // Each element receives its submodel, that submodel's progress, the franchise colours
            // and DisplayPaths as its callback; indexInList is its position in Submodels.
            for (int i = 0; i < _skuDraft.Submodels.Count; i++)
            {
                SubmodelElement newSubmodelElement = Instantiate(submodelElementPrefab, contentParentRect.transform, false);
                newSubmodelElement.Init(_skuDraft.Submodels[i], _biProgressTracker.GetSubmodelProgress(_skuDraft.Submodels[i]), contentParentRect, DisplayPaths, franchiseDataHolder.primaryColor, franchiseDataHolder.secondaryColor, particleCamera);
                newSubmodelElement.indexInList = i;
                submodelsElements.Add(newSubmodelElement);
                newSubmodelElement.gameObject.SetActive(true);
            }
        }

        private void LoadSubmodelPaths(Submodel submodel)
        {
            // If LoadSubModel fails, no path elements are created, _loadedSubmodel keeps its old
            // value, and a popup offers an exit to the parent app.
            if (DbixApplication.Instance.LoadSubModel(submodel))
            {
                _state = State.PATH_VIEW;
                _loadedSubmodel = submodel;

                for (int i = 0; i < submodel.Paths.Count; i++)
                {
                    PathElement newPathElement = Instantiate(pathElementPrefab, contentParentRect.transform, false);
                    newPathElement.Init(submodel.Paths[i], _biProgressTracker.GetPathProgress(submodel, submodel.Paths[i]), LoadBIPath, franchiseDataHolder.primaryColor, franchiseDataHolder.secondaryColor, particleCamera);
                    newPathElement.indexInList = i;
                    // Resetting one path's progress closes the more-buttons panel and rechecks
                    // whether all paths are complete.
                    newPathElement.ResetProgressEvent += delegate { ToggleMoreButtonsPanel(false); CheckShowDeleteProgressButton(); };
                    pathElements.Add(newPathElement);
                    newPathElement.gameObject.SetActive(true);
                }
            }
            else
            {
                Base.LEGOLogger.LogWarning("Error parsing the LXFML");

                popupGUILink.popupGUI.ShowPopUpPanel(Constants.LXFML_DATA_DAMAGED, false, null, () => { DbixApplication.Instance.ExitToParentApp(); }, null, null);
            }
        }

        /// <summary>
        /// Tap handler for path elements. It lowers the frame rate to 30 during loading, hides the
        /// particle camera, clears trashcans and starts the load coroutine, whose handle lets the
        /// back button cancel it.
        /// </summary>
        private void LoadBIPath(Submodel.Path path, PathProgress pathProgress, int pathIndex, Sprite pathSprite, Vector2 imageSize, Vector2 startPosition)
        {
            Application.targetFrameRate = 30;

            DbixApplication.Instance.AudioManager.PlayGenericClickSound();
            particleCamera.SetActive(false);

            for (int i = 0; i < pathElements.Count; i++)
                if (pathElements[i].gameObject.activeInHierarchy)
                    pathElements[i].ShowTrashcanCleanup();

            loadBIPathCoroutine = StartCoroutine(LoadBIPathCoroutine(path, pathProgress, pathIndex, pathSprite, imageSize, startPosition));
        }

        private IEnumerator LoadBIPathCoroutine(Submodel.Path path, PathProgress pathProgress, int pathIndex, Sprite pathSprite, Vector2 imageSize, Vector2 startPosition)
        {
            // The state and the tapped index are set before the preload animation, so pressing
            // back during the animation returns to this path.
            _state = State.LOADING_PATH_VIEW;
            loadingPathIndex = pathIndex;

            yield return StartCoroutine(ShowLoadingCoroutine(pathSprite, imageSize, startPosition));

            // _activePath is filled through the out parameter before SetLoadingEntity reads it.
            // The success callback switches to the step UI only when the path reports complete,
            // and an error shows a popup that returns to the path view through HideLoading and
            // ReturnFromBI.
            DbixApplication.Instance.BiPlayer.LoadBI(path.PathName, _loadedSubmodel.VXID, pathProgress, pathIndex,
                out _activePath, 
                () =>
                {
                    if (_activePath.IsComplete())
                    {
                        // Remembered so that ReturnFromBI refocuses this path.
                        _lastSelectedPathIndex = pathIndex;
                        DbixApplication.Instance.DbixUI.SetStepUIVisible(true);
                        gameObject.SetActive(false);
                        HideLoading(true);
                    }
                },
                (error, timed) => {
                    popupGUILink.popupGUI.ShowPopUpPanel(error, timed, () => { HideLoading(false); ReturnFromBI(); }, null, null, null);
                });

            loadingScreenLink.gameObject.GetComponent<LoadingScreen>().SetLoadingEntity(_activePath);

            // Clearing the handle tells BackButtonPressed the load has already reached the
            // BiPlayer, so it no longer stops the coroutines.
            loadBIPathCoroutine = null;
        }

        /// <summary>
        /// Runs on OnExitToParentApp: it drops the SKU references, destroys every element and hides
        /// the screen, so the next InitializeWithSku rebuilds both lists from scratch.
        /// </summary>
        private void ExitingToParentApp()
        {
            CleanUp();
            gameObject.SetActive(false);
        }

        private void CleanUp()
        {
            _loadedSubmodel = null;
            _skuDraft = null;
            
            if (submodelsElements != null)
            {
                for (int i = 0; i < submodelsElements.Count; i++)
                {
                    Destroy(submodelsElements[i].gameObject);
                }
                submodelsElements.Clear();
                submodelsElements = null;
            }
            
            if (pathElements != null) 
            { 
                for (int i = 0; i < pathElements.Count; i++) 
                {
                    Destroy(pathElements[i].gameObject); 
                } 
                pathElements.Clear();
                pathElements = null;
            }
            
        }
    }
}
