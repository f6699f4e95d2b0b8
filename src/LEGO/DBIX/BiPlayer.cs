/*
 * Plays a building path as a sequence of steps on a Unity scene that holds one StepBrick object
 * per brick, parented under an "EMT_Space" root. Init stores the camera and waits for the first
 * submodel-loaded event to get the SKU draft. LoadBI then schedules the path download, and
 * OnLoadedBICoroutine builds the bricks, sub-builds and explosion roots before sliding to the
 * saved step. Each step change goes through SlideToStep (instant) or GoToStep (a coroutine that
 * can animate). Both are bracketed by PreStepBuildingAdjustments and PostStepBuildingAdjustments,
 * which fill the added and removed step lists, set and clear _processStepRunning, and commit the
 * target as current. Visibility is changed per brick, per step explosion and per enclosing
 * sub-build (through the nested BiSubBuild), while the EMT space carries each step's model
 * transformation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LEGO.DBILib;
using LEGO.DBIX.Model;
using LEGO.Base;
using LEGO.Base.Assets;
using LEGO.DBIX.Storage;
using LEGO.DBIX.UI;


namespace LEGO.DBIX
{
    /// <summary>
    /// Derives from MonoBehaviour because step changes and loading run as coroutines through
    /// StartCoroutine.
    /// </summary>
    public class BiPlayer : MonoBehaviour
    {
        /// <summary>
        /// While true, EnableBricks shows nothing; FullScreenEopEnded clears it and shows the
        /// pending added bricks. SlideToStep resets it to false at its start, but GoToStep does
        /// not.
        /// </summary>
        public bool WaitForFullscreenEopToEnd { get; set; } = false;

        public delegate void BiLoadedEvent();

        /// <summary>
        /// Raised once per load, after steps, bricks, sub-builds and bounds exist but before the
        /// first SlideToStep.
        /// </summary>
        public event BiLoadedEvent OnBiLoaded;

        public delegate void PreStepEvent();

        /// <summary>
        /// Raised from PreStepBuildingAdjustments after the target step and upside-down flag are
        /// set, before the added and removed step lists are rebuilt.
        /// </summary>
        public event PreStepEvent OnPreStep;

        public delegate void PostStepEvent();

        /// <summary>
        /// Raised after the target has been committed as the current step and before any
        /// confirmation.
        /// </summary>
        public event PostStepEvent OnPostStep;

        public delegate void StepConfirmedEvent();

        /// <summary>
        /// Raised by ConfirmStep, at the end of a step change unless noConfirm is set, and after a
        /// same-step camera re-animation.
        /// </summary>
        public event StepConfirmedEvent OnStepConfirmed;

        public delegate void BiLoadedWaitingHandler();

        /// <summary>
        /// Static, so it reaches listeners on any instance; raised at the very start of the load
        /// coroutine, before its fixed delay.
        /// </summary>
        public static event BiLoadedWaitingHandler BiLoadedWaitingEvent;


        public GhostingManager GhostingManager
        {
            get => _ghostingManager;
        }

        public BoundsTracker BoundsTracker
        {
            get => _boundsTracker;
        }

        public List<StepBrick> PathBricks
        {
            get => _allPathStepBricks;
        }

        public bool SteppedForward
        {
            get => _steppedForward;
        }

        public int CurrentStep
        {
            get => _currentStep;
        }

        public string CurrentPath
        {
            get => _currentPath;
        }

        public int CurrentPathIndex
        {
            get => _currentPathIndex;
        }

        public int TargetStep
        {
            get => _targetStep;
        }

        public int TotalSteps
        {
            get => _totalSteps;
        }

        public bool IsFirstStep
        {
            get => _currentStep == 0;
        }

        /// <summary>
        /// _totalSteps includes the step appended by AddFinalStep, so with 10 steps from data there
        /// are 11 in total and this is true at step 10, the appended one.
        /// </summary>
        public bool IsLastStep
        {
            get => _currentStep == _totalSteps - 1;
        }

        public bool IsModelUpsideDown
        {
            get => _isModelUpsideDown;
        }

        public bool WasPathCompletedBefore
        {
            get => _wasPathCompletedBefore;
        }

        public Step CurrentBiStep
        {
            get => _currentBiStep;
        }

        public Step TargetBiStep
        {
            get => _targetBiStep;
        }

        /// <summary>
        /// Looks the step's parent sub-build up in _biSubBuilds, which CreateSubBuilds fills from
        /// every step's sub-builds plus the path itself. It needs _currentBiStep to be set, which
        /// the load coroutine does before any step change.
        /// </summary>
        public BiSubBuild CurrentSubBuild
        {
            get => _biSubBuilds[_currentBiStep.Parent];
        }

        /// <summary>
        /// Uses _targetBiStep, which is only set by PreStepBuildingAdjustments, so it reads the
        /// previous target until a step change starts.
        /// </summary>
        public BiSubBuild TargetSubBuild
        {
            get => _biSubBuilds[_targetBiStep.Parent];
        }

        public PathProgress CurrentBiPathProgress
        {
            get => _currentBiPathProgress;
        }

        /// <summary>
        /// TweenEMTTransform divides the move distance by this to get a speed, then clamps the
        /// speed to the two bounds below. For distance 40 the speed is 50 and the tween takes 0.8
        /// s; for 0.4 the speed clamps to 1 and the tween takes 0.4 s; for 400 it clamps to 200 and
        /// takes 2 s.
        /// </summary>
        protected const float TARGET_EMT_TRANSFORM_TIME = 0.8f;
        protected const float MIN_EMT_TRANSFORM_SPEED = 1f;
        protected const float MAX_EMT_TRANSFORM_SPEED = 200f;

        private SkuDraft _skuDraft;
        private PathDraft _pathDraft;
        /// <summary>
        /// Completion callback from LoadBI; PostStepBuildingAdjustments invokes it once after the
        /// first step is reached and then clears it.
        /// </summary>
        private Action _biLoadedAction;

        private StepCamera _stepCamera;
        private GameObject _bricksRoot;

        /// <summary>
        /// Root whose transform carries the step's model transformation; _bricksRoot and every
        /// explosion root are its children, so moving it moves the whole model.
        /// </summary>
        private GameObject _emtSpace;

        /// <summary>
        /// Set by ProcessSteps: true only when the target index is greater than the current one.
        /// </summary>
        private bool _steppedForward;
        private int _currentStep;
        private int _targetStep;
        private int _totalSteps;
        private string _currentPath;
        private int _currentPathIndex;
        private PathProgress _currentBiPathProgress;
        private bool _wasPathCompletedBefore;

        private Step _currentBiStep;
        private Step _targetBiStep;
        /// <summary>
        /// Holds the inverse of the last applied step matrix (identity before the first step).
        /// ApplyEMTTransformation multiplies by it first to undo the old step before applying the
        /// target matrix.
        /// </summary>
        private Matrix4x4 _currentStepEMT;
        private Matrix4x4 _targetStepEMT;

        private GhostingManager _ghostingManager = null;
        private GlowController _glowController = null;

        private BoundsTracker _boundsTracker = null;

        private List<Step> _stepsList;
        private List<Brick> _bricksList;

        /// <summary>
        /// Maps each data brick to its scene StepBrick. Only bricks whose draft was found in
        /// BrickStore get an entry.
        /// </summary>
        private Dictionary<Brick, StepBrick> _bricksMap;
        private List<StepBrick> _allPathStepBricks;

        /// <summary>
        /// Filled by ProcessSteps for the step change in progress. At most one of the two lists is
        /// non-empty at a time.
        /// </summary>
        private List<Step> _addedSteps;
        private List<Step> _removedSteps;

        /// <summary>
        /// Reused result list of GetBricksInStep and the step it was built for; the list is
        /// refilled in place when a different step is asked for.
        /// </summary>
        private List<StepBrick> _newStepBricks;
        private Step _newStepBricksCachedStep = null;

        private Dictionary<SubBuild, BiSubBuild> _biSubBuilds;
        /// <summary>
        /// Sub-builds currently hidden by ProcessSubBuilds or ToggleSubBuild, so they can be
        /// re-enabled when the target sub-build changes.
        /// </summary>
        private Dictionary<SubBuild, BiSubBuild> _disabledBiSubBuilds;

        /// <summary>
        /// Set for the whole span from PreStepBuildingAdjustments to PostStepBuildingAdjustments;
        /// GoToStep returns false while it is set.
        /// </summary>
        private bool _processStepRunning;
        /// <summary>
        /// Part-to-transform lookup over all path bricks; when two bricks report the same Part, the
        /// first one added keeps it.
        /// </summary>
        private Dictionary<Part, Transform> _parts;
        private Dictionary<Explode, Transform> _explosionRoots;                
        /// <summary>
        /// True from the end of loading until the first PostStepBuildingAdjustments. It gates the
        /// load callback and skips the previous-step jump in ProcessNextStep.
        /// </summary>
        private bool _initialStep;

        private bool _isModelUpsideDown;

        /// <summary>
        /// Must run before LoadBI: it creates the brick maps and ghosting manager and takes the
        /// GlowController from the camera's object. Removing the handler before adding it keeps a
        /// single subscription if Init is called again.
        /// </summary>
        public void Init(StepCamera stepCamera)
        {
            _stepCamera = stepCamera;

            _bricksMap = new Dictionary<Brick, StepBrick>();
            _allPathStepBricks = new List<StepBrick>();

            _ghostingManager = new GhostingManager(this);
            _glowController = _stepCamera.GetComponent<GlowController>();

            DbixApplication.Instance.OnSubmodelLoaded -= OnSubmodelLoaded;
            DbixApplication.Instance.OnSubmodelLoaded += OnSubmodelLoaded;
        }

        /// <summary>
        /// Unsubscribes itself, so only the first submodel load after Init is handled. The SKU
        /// draft stored here is read by LoadBI and the tracking calls, so a submodel must load
        /// before a path does.
        /// </summary>
        private void OnSubmodelLoaded(Submodel submodel)
        {
            DbixApplication.Instance.OnSubmodelLoaded -= OnSubmodelLoaded;

            _skuDraft = DbixApplication.Instance.SkuDraft;

            Tracking.Instance.TrackStateModelPathSelectionScreen(_skuDraft.SkuId, submodel.Name);
        }

        /// <summary>
        /// Starts loading one path: resets the camera pose, finds the named sub-build, then
        /// schedules its PathDraft. Success continues in OnLoadedBi, and onComplete runs after the
        /// first step is shown. A missing sub-build calls onFail with false as the second argument,
        /// while download failures pass true.
        /// </summary>
        public void LoadBI(string pathName, string modelVXNumber, PathProgress pathProgress, int pathIndex,
            out PathDraft outBiDraft, Action onComplete, Action<string, bool> onFail)
        {
            _biLoadedAction = onComplete;

            _stepCamera.transform.position = Vector3.zero;
            _stepCamera.transform.rotation = Quaternion.identity;

            SubBuild pathSubBuild = DbixApplication.Instance.BuildingInstruction.RootSubBuild.GetSubBuildWithName(pathName);
            // The draft is built before the null check because an out parameter must be assigned
            // before any return, including the early failure one.
            _pathDraft = new PathDraft(pathSubBuild, _skuDraft.SkuId, modelVXNumber);
            outBiDraft = _pathDraft;

            if (pathSubBuild == null)
            {
                LEGOLogger.LogWarning("Problem loading steps for current subbuild : {0}", pathName);
                onFail?.Invoke(Constants.LXFML_DATA_DAMAGED, false);
                return;
            }

            _currentPath = pathName;
            _currentPathIndex = pathIndex;

            // The callback runs when the scheduled draft finishes. Only a Complete status
            // proceeds. A failed caller picks a popup name: the internet-lost popup when the
            // failure is a network one and the device reports no connection, otherwise the generic
            // damaged-data one.
            RequestOperator.Instance.ScheduleSingle(_pathDraft, (status, caller) =>
            {
                if (status == EntityStatus.Complete)
                {
                    // Progress is stored only on success, before OnLoadedBi, because the load
                    // coroutine reads its SavedStep and Completed values.
                    _currentBiPathProgress = pathProgress;

                    OnLoadedBi();
                    Resources.UnloadUnusedAssets();

                    Tracking.Instance.TrackStateFirstStep(_skuDraft.SkuId, pathSubBuild.Parent.Name, pathName);
                }
                else
                    if (caller.IsFailed())
                {
                    if (caller.IsFailedNetwork() && !LEGOApplication.HasInternetConnection())
                    {
                        onFail?.Invoke(Constants.INTERNET_LOST_POPUP_NAME, true);
                        Tracking.Instance.TrackStateMissingInternetConnection(_skuDraft.SkuId, pathSubBuild.Parent.Name);
                    }
                    else
                    {
                        //Generic popup
                        onFail?.Invoke(Constants.LXFML_DATA_DAMAGED, true);
                        Tracking.Instance.TrackCustomMissingAsset(_skuDraft.SkuId, pathSubBuild.Parent.Name, pathName);
                        Tracking.Instance.TrackCustomWrongAssetData(_skuDraft.SkuId, pathSubBuild.Parent.Name, pathName);
                    }

                    LEGOLogger.LogWarning("Couldn't download brick data for BI");
                }                
            }, 1);
        }

        private void OnLoadedBi()
        {
            // Loading continues as a coroutine so it can wait for waitFinishLoadingTime before
            // building the scene.
            StartCoroutine(OnLoadedBICoroutine());
        }
        /// <summary>
        /// Delay in seconds between raising BiLoadedWaitingEvent and building the path.
        /// </summary>
        float waitFinishLoadingTime = 0.5f;
        /// <summary>
        /// The order matters. AddFinalStep runs before _totalSteps is read so the count includes
        /// the appended step. CreatePath runs before CreateSubBuilds because BiSubBuild searches
        /// PathBricks. CreateExplosionsRoots runs after CreatePath because it parents roots to
        /// _emtSpace.
        /// </summary>
        private IEnumerator OnLoadedBICoroutine()
        {
            BiLoadedWaitingEvent?.Invoke();
            yield return new WaitForSeconds(waitFinishLoadingTime);
            // Keeps the screen awake while a path is open; UnloadBI restores the system setting.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            _stepsList = _pathDraft.PathBI.GetSubBuildSteps();

            AddFinalStep();

            _bricksList = _pathDraft.AllPathBricks;

            _totalSteps = _stepsList.Count;

            CreatePath();
            CreateSubBuilds();

            CreateExplosionsRoots();

            _addedSteps = new List<Step>();
            _removedSteps = new List<Step>();
            _newStepBricks = new List<StepBrick>();

            _newStepBricksCachedStep = null;

            // Starting at -1 makes any target of 0 or more a forward step. For a saved step of 3,
            // ProcessForwardStep adds steps 0 to 3, so all their bricks are shown.
            _currentStep = -1;
            // Gives CurrentSubBuild and RevertStepExplosions a step to work from before the first
            // step change.
            _currentBiStep = _stepsList[0];
            // With both matrices at identity, the first ApplyEMTTransformation applies only the
            // target step's matrix.
            _currentStepEMT = Matrix4x4.identity;
            _targetStepEMT = Matrix4x4.identity;

            _targetStep = _currentBiPathProgress.SavedStep;

            // The stored total leaves out the appended final step, so 11 player steps are saved as
            // 10.
            _currentBiPathProgress.TotalSteps = _totalSteps - 1;
            _wasPathCompletedBefore = _currentBiPathProgress.Completed;

            // Created after the bricks exist; the camera is initialized with it before the first
            // step places the camera.
            _boundsTracker = new BoundsTracker(this);
            _stepCamera.Initialize(_boundsTracker);

            _glowController.Init(this, _stepCamera);

            _initialStep = true;

            OnBiLoaded?.Invoke();

            // The first step is shown instantly with confirmation and field-of-view change;
            // SlideToStep clamps the saved step into range.
            SlideToStep(_targetStep, false, true);

            Tracking.Instance.ResetOneTimeFlags();

            // Resume tracking is sent only when the saved step is not the first one.
            if (_targetStep != 0)
            {
                Tracking.Instance.TrackCustomResumeBuilding(_skuDraft.SkuId, DbixApplication.Instance.Submodel.Name,
                    CurrentPath, _targetStep);
            }
        }

        /// <summary>
        /// Appends a synthetic step after the path's last step. It copies the last step's parent,
        /// camera, model transformation and camera-fitting data, with the next chronological index.
        /// Its explosions are copied from the step that contains the path's sub-build. The copies
        /// are new Explode objects, so CreateExplosionsRoots, which keys roots by instance, gives
        /// each its own root.
        /// </summary>
        private void AddFinalStep()
        {
            // Requires the path to have at least one step.
            Step lastStep = _stepsList[_stepsList.Count - 1];
            Step playerParent = _pathDraft.PathBI.Parent;

            Step finalStep = new Step();

            finalStep.Parent = lastStep.Parent;
            finalStep.ChronologicalIndex = lastStep.ChronologicalIndex + 1;
            finalStep.Camera = lastStep.Camera;
            finalStep.ModelTransformation = lastStep.ModelTransformation;
            finalStep.InBricksCameraFitting = lastStep.InBricksCameraFitting;
            finalStep.VisibleElementsCameraFitting = lastStep.VisibleElementsCameraFitting;
            finalStep.SubBuildElementsCameraFitting = lastStep.SubBuildElementsCameraFitting;

            foreach (Explode explosion in playerParent.Explosions)
            {
                Explode expl = new Explode();
                expl.Parent = explosion.Parent;
                expl.Name = explosion.Name;
                expl.RigTransformation = explosion.RigTransformation;
                expl.ExplodedTransformation = explosion.ExplodedTransformation;
                expl.ExplodedParts = explosion.ExplodedParts;
                expl.Arrows = explosion.Arrows;

                finalStep.Explosions.Add(expl);
            }

            _stepsList.Add(finalStep);
        }

        /// <summary>
        /// Maps each original part object to the variant object replacing it; ApplyStepExplosions
        /// fills it and UndoVarianting restores the originals and empties it.
        /// </summary>
        Dictionary<GameObject, GameObject> variantMapping = new Dictionary<GameObject, GameObject>();

        /// <summary>
        /// Builds the scene for the path: EMT_Space holds BI_Path, which gets one hidden StepBrick
        /// object per brick found in BrickStore. Then every brick's parts are gathered into _parts.
        /// </summary>
        private void CreatePath()
        {
            _stepCamera.SetActive(true);

            _bricksRoot = new GameObject("BI_Path");
            _emtSpace = new GameObject("EMT_Space");

            _bricksRoot.transform.SetParent(_emtSpace.transform, true);

            int i = 0;
            
            foreach (Brick brick in _bricksList)
            {
                BrickDraft brickDraft = null;
                // A brick with no cached draft gets no object and no _bricksMap entry; it is only
                // logged.
                if (BrickStore.GetBrickDraft(brick.ResourceTag(), out brickDraft))
                {
                    // The counter only advances for created objects, so bricks 3001, (missing),
                    // 3001 are named "3001-0" and "3001-1".
                    GameObject go = new GameObject($"{brick.Design.Id.ToString()}-{i}");
                    i++;

                    StepBrick playerBrick = go.AddComponent<StepBrick>();
                    try
                    {
                        // An exception from the bag search is caught and ignored, leaving Bag
                        // unset for that brick.
                        playerBrick.Bag = GetBagForBrick(brick);
                    }
                    catch(Exception e) { }

                    _allPathStepBricks.Add(playerBrick);
                    _bricksMap.Add(brick, playerBrick);
                    
                    playerBrick.Setup(brickDraft, brick, true);
                    
                    playerBrick.transform.parent = _bricksRoot.transform;
                    // Every brick starts hidden; EnableBricks and the sub-build logic reveal them
                    // as steps are reached.
                    playerBrick.ToggleVisible(false);
                }
                else
                {
                    LEGOLogger.LogWarning("Could not locate brick draft '{0}' in cache. This should never happen", brick.Design.Id.ToString());
                }
            }

            _parts = new Dictionary<Part, Transform>();
            foreach (StepBrick stepBrick in _allPathStepBricks)
            {
                foreach(KeyValuePair<Part, Transform> entry in stepBrick.BrickParts)
                {
                    // When the same Part appears in more than one brick, the first brick's
                    // transform is kept.
                    if(!_parts.ContainsKey(entry.Key))
                        _parts.Add(entry.Key, entry.Value);
                }
            }
        }

        /// <summary>
        /// Creates one BiSubBuild per sub-build referenced by any step, plus one for the path
        /// itself with no parent step. Dictionary.Add requires each sub-build to appear under only
        /// one step.
        /// </summary>
        private void CreateSubBuilds()
        {
            _biSubBuilds = new Dictionary<SubBuild, BiSubBuild>();
            _disabledBiSubBuilds = new Dictionary<SubBuild, BiSubBuild>();

            foreach (Step step in _stepsList)
            {
                if (step.SubBuilds != null)
                    foreach (SubBuild subBuild in step.SubBuilds)
                    {
                        BiSubBuild biSubBuild = new BiSubBuild(this, step, subBuild);
                        _biSubBuilds.Add(subBuild, biSubBuild);
                    }
            }
            BiSubBuild rootBiSubBuild = new BiSubBuild(this, null, _pathDraft.PathBI);
            _biSubBuilds.Add(_pathDraft.PathBI, rootBiSubBuild);
            
            // Initialize runs in a second pass because it looks up each entry's parent in
            // _biSubBuilds, which must already be complete.
            foreach (BiSubBuild biSubBuild in _biSubBuilds.Values)
            {
                biSubBuild.Initialize();
            }
        }

        /// <summary>
        /// Linear search over all bags of the building instruction; returns the first bag whose
        /// bricks contain this brick, or null.
        /// </summary>
        private Bag GetBagForBrick(Brick brick)
        {
            foreach (Bag bag in DbixApplication.Instance.BuildingInstruction.Bags.Values)
            {
                if (bag.Elements.Bricks.Contains(brick))
                {
                    return bag;
                }
            }
            return null;
        }

        /// <summary>
        /// Indexes the bag dictionary directly, so the bag number must be a key there.
        /// </summary>
        public Elements GetBricksForBag(uint bag)
        {
            return DbixApplication.Instance.BuildingInstruction.Bags[bag].Elements;
        }

        /// <summary>
        /// GoToStep clamps, so at the last step this targets the same step and only re-animates the
        /// camera. With 11 steps at step 10, 11 clamps to 10.
        /// </summary>
        public void NextStep()
        {
            GoToStep(_currentStep + 1);
        }

        public void PrevStep()
        {
            GoToStep(_currentStep - 1);
        }

        /// <summary>
        /// Switches steps instantly, with no coroutine and no _processStepRunning check. Forward,
        /// sub-build hiding runs after ToggleBricks, so enclosing sub-builds stay hidden even if
        /// added steps showed their bricks. Backward, sub-builds are re-enabled before
        /// ToggleBricks, so bricks of removed steps are hidden last. In both, explosions are
        /// reverted before the target's are applied.
        /// </summary>
        public void SlideToStep(int nextStep, bool noConfirm, bool changeFov = true)
        {
            // For 11 steps, 15 becomes 10 and -3 becomes 0.
            _targetStep = Mathf.Clamp(nextStep, 0, _totalSteps - 1);

            PreStepBuildingAdjustments();

            // Reset here so the EnableBricks calls below show the added bricks.
            WaitForFullscreenEopToEnd = false;

            if (_steppedForward)
            {
                RevertStepExplosions();
                ApplyStepExplosions();
                ToggleBricks();
                ProcessSubBuilds(true);

                // The stored inverse undoes the old step's matrix, then the target's matrix is
                // applied to the EMT space.
                ApplyEMTTransformation(_currentStepEMT, _targetStepEMT);
                _stepCamera.PlaceBiCamera(_targetBiStep.Camera, _targetBiStep, true, changeFov);
            }
            else
            {
                RevertStepExplosions();
                ProcessSubBuilds(true);
                ToggleBricks();
                ApplyStepExplosions();

                ApplyEMTTransformation(_currentStepEMT, _targetStepEMT);
                _stepCamera.PlaceBiCamera(_targetBiStep.Camera, _targetBiStep, true, changeFov);
            }

            PostStepBuildingAdjustments(noConfirm);
        }

        /// <summary>
        /// Refuses to start while a step change is running and returns false; otherwise returns
        /// true, even when nothing was started. A new step records progress, saving when
        /// SetReachedStep reports a change, and runs ProcessNextStep. The same step only re-runs
        /// the camera move, unless noCameraAnimation is set.
        /// </summary>
        public bool GoToStep(int nextStep, bool noCameraAnimation = false, bool noProgress = false, bool noConfirm = false)
        {
            // Clamped before the busy check; 11 steps with nextStep 12 gives 10.
            nextStep = Mathf.Clamp(nextStep, 0, _totalSteps - 1);

            if (_processStepRunning)
                return false;

            if (nextStep != _currentStep)
            {
                _targetStep = nextStep;

                if (!noProgress && _currentBiPathProgress.SetReachedStep(_targetStep))
                    DbixApplication.Instance.BiProgressTracker.SaveSkuProgress();

                StartCoroutine(ProcessNextStep(noCameraAnimation, noConfirm));
            }
            else if (!noCameraAnimation)
            {
                // After a completed step change _targetBiStep equals _currentBiStep, so this
                // re-animates the camera to the current step.
                StartCoroutine(AnimatedStepMove());
            }

            return true;
        }

        /// <summary>
        /// Locks all input zones while the camera animates to the target step, then confirms the
        /// step and unlocks. _processStepRunning is not set here.
        /// </summary>
        protected IEnumerator AnimatedStepMove()
        {
            InputManager.Instance.SetLockedZones(InputManager.Zone.ALL);
            yield return StartCoroutine(_stepCamera.SetBiCamera(_targetBiStep.Camera, _targetBiStep, false, true));
            ConfirmStep();
            InputManager.Instance.SetLockedZones(InputManager.Zone.NONE);
        }

        /// <summary>
        /// Animated step change. Crossing into another sub-build turns animation off unless
        /// ProcessNextStep finds a previous step in the target sub-build outside the initial step.
        /// In that case the model and camera first jump to that step, and animation stays on only
        /// if camera or EMT would still move. Input is locked around the visual change.
        /// </summary>
        IEnumerator ProcessNextStep(bool noAnimation, bool noConfirm)
        {
            PreStepBuildingAdjustments();

            // Compares the sub-build of the still-current step with that of the target set in
            // PreStepBuildingAdjustments.
            bool diffSubBuild = CurrentSubBuild != TargetSubBuild;
            noAnimation = noAnimation || diffSubBuild;

            if (_steppedForward)
            {
                Step prevStep = null;

                RevertStepExplosions();
                ApplyStepExplosions();

                if (diffSubBuild)
                {
                    // The latest step of the target sub-build that comes before the target, used
                    // as an instant starting pose.
                    prevStep = TargetSubBuild.GetPreviousStep(_targetBiStep);
                    if (prevStep != null && !_initialStep)
                    {
                        ApplyEMTTransformation(_currentStepEMT, prevStep.ModelTransformation.ToTRSMatrix4x4());
                        _stepCamera.PlaceBiCamera(prevStep.Camera, prevStep, true, true);
                        // Stored as the inverse so the following ApplyEMTTransformation or
                        // TweenEMTTransform undoes this step's matrix rather than the old current
                        // one.
                        _currentStepEMT = prevStep.ModelTransformation.ToTRSMatrix4x4().inverse;
                        // avoid camera flip animation if there is no camera movement or EMT transformation
                        bool cameraWillMove = _stepCamera.WillMove(_targetBiStep.Camera, prevStep.Camera);
                        bool EMTWillMove = prevStep.ModelTransformation.ToTRSMatrix4x4() != _targetStepEMT;
                        noAnimation = !(cameraWillMove || EMTWillMove);
                    }
                }

                InputManager.Instance.SetLockedZones(InputManager.Zone.ALL);

                if (noAnimation)
                {                    
                    ToggleBricks();
                    ProcessSubBuilds(noAnimation);
                    ApplyEMTTransformation(_currentStepEMT, _targetStepEMT);

                    yield return StartCoroutine(_stepCamera.SetBiCamera(_targetBiStep.Camera, _targetBiStep, noAnimation, true));
                }
                else
                {
                    // Enables the sub-build that holds prevStep and force-hides the current
                    // sub-build's bricks that come before the target, recording it in
                    // _disabledBiSubBuilds.
                    if (prevStep != null)
                    {
                        ToggleSubBuild(prevStep.Parent, false, false);
                        ToggleSubBuild(_currentBiStep.Parent, true, false);
                    }

                    // During the camera move the EMT space rides as a child of the camera, so the
                    // model keeps its on-screen pose. Its earlier world pose is saved for
                    // TweenEMTTransform to compute where it should end up.
                    Transform originalParent = _emtSpace.transform.parent;
                    Vector3 originalPos = _emtSpace.transform.position;
                    Quaternion originalRot = _emtSpace.transform.rotation;
                    _emtSpace.transform.parent = _stepCamera.transform;

                    yield return StartCoroutine(_stepCamera.SetBiCamera(_targetBiStep.Camera, _targetBiStep, true, true));

                    // Assigning Transform.parent keeps the world pose, so the model stays where
                    // the camera carried it until the tween starts.
                    _emtSpace.transform.parent = originalParent;

                    yield return TweenEMTTransform(originalPos, originalRot);

                    // Brick and sub-build visibility changes only after the tween, so the move
                    // runs with the old step's bricks.
                    ProcessSubBuilds(noAnimation);
                    ToggleBricks();
                }

                InputManager.Instance.SetLockedZones(InputManager.Zone.NONE);
            }
            else
            {
                // Backward: explosions and sub-builds are updated and removed bricks hidden before
                // the camera moves, so the model animates in its reduced state.
                RevertStepExplosions();
                ApplyStepExplosions();
                ProcessSubBuilds(noAnimation);
                DisableBricks();

                InputManager.Instance.SetLockedZones(InputManager.Zone.ALL);

                if (noAnimation)
                {
                    ApplyEMTTransformation(_currentStepEMT, _targetStepEMT);
                    yield return StartCoroutine(_stepCamera.SetBiCamera(_targetBiStep.Camera, _targetBiStep, noAnimation, true));
                }
                else
                {
                    Transform originalParent = _emtSpace.transform.parent;
                    Vector3 originalPos = _emtSpace.transform.position;
                    Quaternion originalRot = _emtSpace.transform.rotation;
                    _emtSpace.transform.parent = _stepCamera.transform;

                    yield return StartCoroutine(_stepCamera.SetBiCamera(_targetBiStep.Camera, _targetBiStep, true, true));

                    _emtSpace.transform.parent = originalParent;

                    yield return TweenEMTTransform(originalPos, originalRot);

                }

                EnableBricks();

                InputManager.Instance.SetLockedZones(InputManager.Zone.NONE);
            }

            PostStepBuildingAdjustments(noConfirm);
        }

        /// <summary>
        /// Starts a step change: it marks the change as running, resolves the target Step, computes
        /// the upside-down flag using the direction, and notifies listeners. It then fills the
        /// added and removed lists and computes the target matrix. It must run while _currentStep
        /// still holds the old index.
        /// </summary>
        private void PreStepBuildingAdjustments()
        {
            _processStepRunning = true;

            try
            {
                // Any exception while indexing falls back to the first step.
                _targetBiStep = _stepsList[_targetStep];
            }
            catch (System.Exception e)
            {
                _targetBiStep = _stepsList[0];
            }

            _isModelUpsideDown = IsStepUpsideDown(_targetBiStep, _currentStep < _targetStep);

            OnPreStep?.Invoke();

            DbixApplication.Instance.DbixUI.SetRotationIcon(_isModelUpsideDown);

            ProcessSteps();

            // The target matrix is kept non-inverted; PostStepBuildingAdjustments stores its
            // inverse as the current one.
            _targetStepEMT = _targetBiStep.ModelTransformation.ToTRSMatrix4x4();
        }

        /// <summary>
        /// Commits the target as current, with the inverse matrix so the next change can undo it.
        /// On the first step it also runs the load callback once, then raises events.
        /// </summary>
        private void PostStepBuildingAdjustments(bool noConfirm)
        {
            _currentStep = _targetStep;
            _currentBiStep = _targetBiStep;
            _currentStepEMT = _targetStepEMT.inverse;

            if (_initialStep)
            {
                _biLoadedAction?.Invoke();
                _biLoadedAction = null;
                _initialStep = false;
            }

            OnPostStep?.Invoke();

            if (!noConfirm)
            {
                ConfirmStep();
            }

            // Cleared last, so GoToStep accepts a new request only after all listeners have run.
            _processStepRunning = false;
        }

        /// <summary>
        /// Acts only when the target sub-build differs from the current one. It re-enables every
        /// previously hidden sub-build, then hides each ancestor of the target sub-build (not the
        /// target itself) without force. For a target C inside B inside A, B and A are hidden and
        /// recorded.
        /// </summary>
        private void ProcessSubBuilds(bool noAnimation)
        {
            BiSubBuild targetBiSubBuild = TargetSubBuild;
            if (targetBiSubBuild != CurrentSubBuild)
            {
                foreach (SubBuild key in _disabledBiSubBuilds.Keys)
                {
                    _disabledBiSubBuilds[key].EnableSubBuild();
                }
                _disabledBiSubBuilds.Clear();

                List<SubBuild> subBuilds = new List<SubBuild>();
                for (BiSubBuild parentBiSubBuild = targetBiSubBuild.parentSubBuild; parentBiSubBuild != null; parentBiSubBuild = parentBiSubBuild.parentSubBuild)
                {
                    subBuilds.Add(parentBiSubBuild.subBuild);
                }

                foreach (SubBuild subBuild in subBuilds)
                {
                    _biSubBuilds[subBuild].DisableSubBuild(false);
                    _disabledBiSubBuilds.Add(subBuild, _biSubBuilds[subBuild]);
                }
            }
        }

        /// <summary>
        /// With disabled true, force-hides this sub-build and, if recursive, its ancestors,
        /// recording each. With disabled false, recursive re-enables everything recorded; otherwise
        /// only this one is re-enabled and unrecorded.
        /// </summary>
        private void ToggleSubBuild(SubBuild subbuild, bool disabled, bool recursive)
        {
            if (disabled)
            {
                if (recursive)
                {
                    List<SubBuild> subBuilds = new List<SubBuild>();
                    for (BiSubBuild parentBiSubBuild = _biSubBuilds[subbuild].parentSubBuild; parentBiSubBuild != null; parentBiSubBuild = parentBiSubBuild.parentSubBuild)
                    {
                        subBuilds.Add(parentBiSubBuild.subBuild);
                    }

                    foreach (SubBuild subBuild in subBuilds)
                    {
                        _biSubBuilds[subBuild].DisableSubBuild(true);
                        _disabledBiSubBuilds.Add(subBuild, _biSubBuilds[subBuild]);
                    }
                }

                _biSubBuilds[subbuild].DisableSubBuild(true);
                _disabledBiSubBuilds.Add(subbuild, _biSubBuilds[subbuild]);
            }
            else
            {
                if (recursive)
                {
                    foreach (SubBuild key in _disabledBiSubBuilds.Keys)
                    {
                        _disabledBiSubBuilds[key].EnableSubBuild();
                    }
                    _disabledBiSubBuilds.Clear();
                }
                else
                {
                    _biSubBuilds[subbuild].EnableSubBuild();
                    _disabledBiSubBuilds.Remove(subbuild);
                }
            }
        }

        /// <summary>
        /// Moves the EMT space from the old step's frame to the new one by applying the stored
        /// inverse, then the target matrix, to its world pose. With an old translation (0,5,0) and
        /// a target (2,0,0), the position (0,5,0) goes to (0,0,0) and then to (2,0,0). Rotations
        /// are left-multiplied in the same order.
        /// </summary>
        private void ApplyEMTTransformation(Matrix4x4 currentStepEMT, Matrix4x4 targetStepEMT)
        {
            Vector3 EMTSpacePosition = _emtSpace.transform.position;
            Quaternion EMTSpaceRotation = _emtSpace.transform.rotation;

            // transform from world to EMT space
            EMTSpacePosition = currentStepEMT.MultiplyPoint3x4(EMTSpacePosition);
            EMTSpaceRotation = currentStepEMT.rotation * EMTSpaceRotation;

            // transform from EMT to next EMT space
            EMTSpaceRotation = targetStepEMT.rotation * EMTSpaceRotation;
            EMTSpacePosition = targetStepEMT.MultiplyPoint3x4(EMTSpacePosition);

            _emtSpace.transform.rotation = EMTSpaceRotation;
            _emtSpace.transform.position = EMTSpacePosition;
        }

        /// <summary>
        /// Returns the first direct child active in the hierarchy, or null when none is.
        /// </summary>
        private Transform GetFirstActiveChild(Transform parent)
        {
            foreach (Transform child in parent)
            {
                if (child.gameObject.activeInHierarchy)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Animates the EMT space to where an instant switch would put it, starting from the pose
        /// saved before the camera move. A visible brick serves as pivot: every brick and explosion
        /// root is reparented under it and the pivot is interpolated, so the model moves rigidly.
        /// Without an active brick, the EMT space jumps to the target pose with no animation.
        /// </summary>
        private IEnumerator TweenEMTTransform(Vector3 originalPos, Quaternion originalRot)
        {
            Vector3 originalEMTPosition = _emtSpace.transform.position;
            Quaternion originalEMTRotation = _emtSpace.transform.rotation;

            List<Transform> children = new List<Transform>();

            // EMT-space local transform as it should be (based on current steps and instant step switching)
            Vector3 targetPosition = originalPos;
            Quaternion targetRotation = originalRot;

            // transform from world to EMT space
            targetPosition = _currentStepEMT.MultiplyPoint3x4(targetPosition);
            targetRotation = _currentStepEMT.rotation * targetRotation;

            // transform from EMT to next EMT space
            targetPosition = _targetStepEMT.MultiplyPoint3x4(targetPosition);
            targetRotation = _targetStepEMT.rotation * targetRotation;


            bool posEqual = _emtSpace.transform.position == targetPosition;
            // Exact comparisons, so tiny float differences still lead to a tween.
            bool rotEqual = _emtSpace.transform.rotation.eulerAngles == targetRotation.eulerAngles;

            if (posEqual && rotEqual)
            {
                yield break;
            }

            // Speed comes from distance, so rotation-only changes give distance 0, speed 1 and
            // tween time 0, which skips the interpolation loop.
            float speed = Mathf.Clamp((targetPosition - _emtSpace.transform.position).magnitude / TARGET_EMT_TRANSFORM_TIME, MIN_EMT_TRANSFORM_SPEED, MAX_EMT_TRANSFORM_SPEED);
            float tweenTime = (targetPosition - _emtSpace.transform.position).magnitude / speed;

            Vector3 targetEMTPosition = targetPosition;
            Quaternion targetEMTRotation = targetRotation;

            // The EMT space is placed at its target first so the pivot's world pose there can be
            // read as the interpolation end.
            _emtSpace.transform.rotation = targetRotation;
            _emtSpace.transform.position = targetPosition;

            Transform firstActive = GetFirstActiveChild(_bricksRoot.transform);

            if (firstActive != null)
            {
                DbixApplication.Instance.AudioManager.ToggleOnTurn(true);
                
                // transform from world to inverse local transform
                targetPosition = firstActive.position;
                targetRotation = firstActive.rotation;

                _emtSpace.transform.position = originalEMTPosition;
                _emtSpace.transform.rotation = originalEMTRotation;

                // store children to a temp list
                foreach (Transform child in _bricksRoot.transform)
                {
                    children.Add(child);
                }

                // reparent children
                foreach (Transform child in children)
                {
                    child.SetParent(firstActive);
                }

                foreach (Transform child in _explosionRoots.Values)
                {
                    child.SetParent(firstActive);
                }

                float time = 0f;

                Quaternion startLerpRotation = firstActive.transform.rotation;
                Vector3 startLerpPosition = firstActive.transform.position;

                // Interpolates by elapsed time over tweenTime, one step per frame; a 0.8 s tween
                // at 60 frames per second takes about 48 frames before the final snap.
                while (time < tweenTime)
                {
                    firstActive.transform.rotation = Quaternion.Lerp(startLerpRotation, targetRotation, Mathf.Clamp01(time / tweenTime));
                    firstActive.transform.position = Vector3.Lerp(startLerpPosition, targetPosition, Mathf.Clamp01(time / tweenTime));
                    time += Time.deltaTime;
                    yield return 0;
                }

                // Because the pivot's target pose was read with the EMT space at its target, these
                // assignments and the pivot snap below leave the pivot at its original local pose.
                _emtSpace.transform.position = targetEMTPosition;
                _emtSpace.transform.rotation = targetEMTRotation;

                // reset transform
                firstActive.transform.position = targetPosition;
                firstActive.transform.rotation = targetRotation;

                // reparent children
                foreach (Transform child in children)
                {
                    // SetParent keeps world poses, so bricks and explosion roots stay where the
                    // tween left them.
                    child.SetParent(_bricksRoot.transform);
                }

                foreach (Transform child in _explosionRoots.Values)
                {
                    child.SetParent(_bricksRoot.transform);
                }

                DbixApplication.Instance.AudioManager.ToggleOnTurn(false);
            }

        }

        private void ConfirmStep()
        {
            OnStepConfirmed?.Invoke();
        }

        /// <summary>
        /// Fills the added or removed step lists from the index difference. A current 2 and target
        /// 5 adds 3, 4 and 5; a current 5 and target 2 removes 5, 4 and 3. An equal target counts
        /// as backward and removes nothing.
        /// </summary>
        private void ProcessSteps()
        {
            int diff = _targetStep - _currentStep;

            _steppedForward = diff > 0;

            _addedSteps.Clear();
            _removedSteps.Clear();

            if (_steppedForward)
            {
                ProcessForwardStep();
            }
            else
            {
                ProcessBackwardStep();
            }
        }

        private void ProcessForwardStep()
        {
            for (int i = _currentStep + 1; i <= _targetStep; i++)
            {
                _addedSteps.Add(_stepsList[i]);
            }
        }

        private void ProcessBackwardStep()
        {
            for (int i = _currentStep; i > _targetStep; i--)
            {
                _removedSteps.Add(_stepsList[i]);
            }
        }

        /// <summary>
        /// Collects the StepBricks of every step whose chronological index is at or below the given
        /// step's, scanning the whole step list.
        /// </summary>
        private List<StepBrick> GetActiveBricksForStep(Step step)
        {
            List<StepBrick> steppedBricks = new List<StepBrick>();

            foreach (Step scanStep in _stepsList)
            {
                if (scanStep.ChronologicalIndex <= step.ChronologicalIndex)
                {
                    foreach (InBrick bi in scanStep.InBricks)
                    {
                        steppedBricks.Add(_bricksMap[bi.Brick]);
                    }
                }
            }

            return steppedBricks;
        }

        /// <summary>
        /// Creates one root per explosion of every step under the EMT space. Each root is placed in
        /// world space at the explosion's rig pose, and Dictionary.Add needs each Explode instance
        /// to appear only once.
        /// </summary>
        private void CreateExplosionsRoots()
        {
            _explosionRoots = new Dictionary<Explode, Transform>();

            foreach (Step step in _stepsList)
            {
                foreach (Explode explode in step.Explosions)
                {
                    GameObject root = new GameObject("Explosion_" + explode.Name);

                    root.transform.SetParent(_emtSpace.transform, true);

                    root.transform.position = explode.RigTransformation.Position.UnityValue.ToUnityVector3();
                    root.transform.rotation = explode.RigTransformation.Rotation.UnityValue.ToUnityQuaternion();

                    _explosionRoots.Add(explode, root.transform);
                }
            }
        }

        /// <summary>
        /// For each explosion of the target step, ApplyStepExplosions attaches its parts to the
        /// explosion root while keeping their world poses. It then moves the root from its rig pose
        /// to the exploded pose and reparents each part entry in _parts back to its recorded
        /// parent. The parts thus keep the offset the root moved by; a root moving from local z 0
        /// to 3 shifts them 3 units.
        /// </summary>
        private void ApplyStepExplosions()
        {
            foreach (Explode explosion in _targetBiStep.Explosions)
            {
                Dictionary<Part, Transform> parents = new Dictionary<Part, Transform>();
                Transform explosionRoot = _explosionRoots[explosion];

                foreach (ExplodedPart explodedPart in explosion.ExplodedParts)
                {
                    if (_parts.ContainsKey(explodedPart.Part))
                    {
                        var part = _parts[explodedPart.Part].gameObject;

                        // A non-zero variant id swaps the part for a variant built from the
                        // explosion draft's geometry, and the variant is the object attached to
                        // the root.
                        if (explodedPart.Variant.Id != 0)
                        {
                            var variantAsset = _pathDraft.ExplosionDraft.GetBundleAssetWithID(explodedPart.Variant.Id.ToString()) as BrickGeometryAsset;
                            GameObject go = variantAsset.FbxGeom;
                            GameObject varPart = CreateVariantPart(explodedPart.Part, go);
                            ReplacePartWithVariant(part, varPart);
                            variantMapping[part] = varPart; // map for undoing varianting                                
                            part = varPart;
                        }

                        parents.Add(explodedPart.Part, part.transform.parent);

                        part.transform.SetParent(explosionRoot, true);
                    }
                }

                explosionRoot.localRotation = explosion.ExplodedTransformation.Rotation.UnityValue.ToUnityQuaternion();
                explosionRoot.localPosition = explosion.ExplodedTransformation.Position.UnityValue.ToUnityVector3();

                foreach (ExplodedPart explodedPart in explosion.ExplodedParts)
                {
                    if (_parts.ContainsKey(explodedPart.Part))
                    {
                        _parts[explodedPart.Part].SetParent(parents[explodedPart.Part], true);
                    }
                }
            }
        }

        /// <summary>
        /// Undoes the explosions applied when the current step was reached. RevertStepExplosions
        /// attaches the parts to each root, moves the root back to its rig pose in local space,
        /// then restores the parents, so the parts shift back by the same offset. It runs before
        /// ApplyStepExplosions so new offsets start from the rest pose.
        /// </summary>
        private void RevertStepExplosions()
        {
            foreach (Explode explosion in _currentBiStep.Explosions)
            {
                Dictionary<Part, Transform> parents = new Dictionary<Part, Transform>();
                Transform explosionRoot = _explosionRoots[explosion];

                foreach (ExplodedPart explodedPart in explosion.ExplodedParts)
                {
                    if (_parts.ContainsKey(explodedPart.Part))
                    {
                        parents.Add(explodedPart.Part, _parts[explodedPart.Part].parent);
                        _parts[explodedPart.Part].SetParent(explosionRoot, true);
                    }
                }

                explosionRoot.localPosition = explosion.RigTransformation.Position.UnityValue.ToUnityVector3();
                explosionRoot.localRotation = explosion.RigTransformation.Rotation.UnityValue.ToUnityQuaternion();

                foreach (ExplodedPart explodedPart in explosion.ExplodedParts)
                {
                    if (_parts.ContainsKey(explodedPart.Part))
                    {
                        _parts[explodedPart.Part].SetParent(parents[explodedPart.Part], true);
                    }
                }

                // Runs inside the loop; after the first call variantMapping is empty, so later
                // calls do nothing.
                UndoVarianting();
            }
        }

        /// <summary>
        /// Restores each original part: it is activated, given the variant's pose, and its
        /// StepBrick's renderers are rebuilt; the variant is destroyed. Object.Destroy takes effect
        /// later in the frame, so the variant is detached first to take it out of the brick's
        /// hierarchy before RebuildRenderers runs.
        /// </summary>
        private void UndoVarianting()
        {
            foreach (KeyValuePair<GameObject, GameObject> variantPart in variantMapping)
            {
                GameObject originalPart = variantPart.Key;
                GameObject variant = variantPart.Value;
                // avoid not found exception by re-activating object to search in its parent
                // it will be set to inactive in further iterations if should be
                originalPart.SetActive(true);

                CopyPartTransformation(variant.transform, originalPart.transform);
                variant.transform.SetParent(null);
                UnityEngine.Object.Destroy(variant);

                StepBrick playerBrick = originalPart.GetComponentInParent<StepBrick>();

                if (playerBrick != null)
                {
                    playerBrick.RebuildRenderers();
                }
                else
                {
                    if (!originalPart.activeInHierarchy)
                        Debug.Log("[Varianting] original parent is inactive");
                    else
                        Debug.Log("[Varianting] something wierd happened");
                }
            }

            variantMapping.Clear();
        }

        /// <summary>
        /// Gives the variant the original's pose and hides the original, so only the variant
        /// renders and is moved by the explosion.
        /// </summary>
        private void ReplacePartWithVariant(GameObject original, GameObject variant)
        {
            CopyPartTransformation(original.transform, variant.transform);

            variant.transform.SetParent(original.transform.parent, true); // keep it under original parent to apppend explosion transform to it
            original.SetActive(false);

            // The parent is activated for the rebuild so the new variant's renderers are picked
            // up, and its own previous active flag is then restored.
            bool active = variant.transform.parent.gameObject.activeSelf;
            variant.transform.parent.gameObject.SetActive(true);

            variant.GetComponentInParent<StepBrick>().RebuildRenderers();
            variant.transform.parent.gameObject.SetActive(active);
        }

        /// <summary>
        /// Copies world position and rotation, but not scale. An object with a child named
        /// Constants.SKELETON_NAME is posed through that child's first child; other objects are
        /// posed through themselves. Either side can use either form.
        /// </summary>
        private void CopyPartTransformation(Transform from, Transform to)
        {
            Transform fromSkeleton = from.Find(Constants.SKELETON_NAME);
            Transform toSkeleton = to.Find(Constants.SKELETON_NAME);

            if (fromSkeleton == null)
            {
                fromSkeleton = from;
            }
            else
            {
                fromSkeleton = fromSkeleton.GetChild(0);
            }

            if (toSkeleton == null)
            {
                toSkeleton = to;
            }
            else
            {
                toSkeleton = toSkeleton.GetChild(0);
            }

            toSkeleton.transform.position = fromSkeleton.transform.position;
            toSkeleton.transform.rotation = fromSkeleton.transform.rotation;
        }

        /// <summary>
        /// Finds the first StepBrick whose parts include this Part and has it build a variant part
        /// from the prefab. ApplyStepExplosions only calls this for parts in _parts, which comes
        /// from those same BrickParts, so a brick is found.
        /// </summary>
        private GameObject CreateVariantPart(Part part, GameObject prefab)
        {
            StepBrick parentBrick = null;

            foreach (StepBrick stepBrick in _bricksMap.Values)
            {
                if (stepBrick.BrickParts.ContainsKey(part))
                {
                    parentBrick = stepBrick;
                    break;
                }
            }

            string brickPartId = parentBrick.Brick.GetBrickPartInstanceID(part, true);

            return parentBrick.CreatePart(part, brickPartId, prefab);
        }

        /// <summary>
        /// After ProcessSteps at most one of the step lists is non-empty, so this either shows
        /// added bricks or hides removed ones.
        /// </summary>
        private void ToggleBricks()
        {
            EnableBricks();
            DisableBricks();
        }

        private void DisableBricks()
        {
            foreach (Step removedStep in _removedSteps)
            {
                foreach (InBrick inBrick in removedStep.InBricks)
                {
                    _bricksMap[inBrick.Brick].ToggleVisible(false);
                }
            }
        }

        /// <summary>
        /// Skipped entirely while waiting for the fullscreen EOP. FullScreenEopEnded reruns it
        /// later with the same _addedSteps, which keep the last change's list until the next
        /// ProcessSteps.
        /// </summary>
        private void EnableBricks()
        {
            if (!WaitForFullscreenEopToEnd)
            {
                foreach (Step addedStep in _addedSteps)
                {
                    foreach (InBrick inBrick in addedStep.InBricks)
                    {
                        _bricksMap[inBrick.Brick].ToggleVisible(true);
                    }
                }
            }
        }

        public void FullScreenEopEnded()
        {
            if (WaitForFullscreenEopToEnd)
            {
                WaitForFullscreenEopToEnd = false;
                EnableBricks();
            }
        }

        /// <summary>
        /// List.Find returns null when no step has that index, for example before the first or
        /// after the last step.
        /// </summary>
        private Step GetStepByChronologicalIndex(int index)
        {
            return _pathDraft.PathBI.ChronologicalSteps.Find(x => x.ChronologicalIndex == index);
        }

        /// <summary>
        /// True when the step's rotation differs from its chronological neighbour's by more than
        /// the camera's angle threshold on any axis. The neighbour is the previous step going
        /// forward and the next going backward. If the neighbour sits one sub-build level deeper,
        /// the comparison uses the step that placed that sub-build (backward) or the step just
        /// before the target's first sub-build (forward). Any other sub-build change gives false.
        /// </summary>
        private bool IsStepUpsideDown(Step step, bool forward)
        {
            int idx = forward ? step.ChronologicalIndex - 1 : step.ChronologicalIndex + 1;
            Step prevStep = GetStepByChronologicalIndex(idx);

            if (prevStep == null)
            {
                return false;
            }

            Transformation prevStepTransformation = prevStep.ModelTransformation;
            Transformation currentStepTransformation = step.ModelTransformation;

            // The neighbour is in another sub-build; only a sub-build nested directly inside the
            // step's own sub-build is handled.
            if (prevStep.Parent != step.Parent)
            {
                Step prevStepSubBuildParent = prevStep.Parent.Parent;
                if (prevStepSubBuildParent.Parent == step.Parent)
                {
                    if (!forward)
                    {
                        prevStepTransformation = prevStepSubBuildParent.ModelTransformation;
                    }
                    else
                    {
                        if (step.SubBuilds.Count <= 0)
                        {
                            return false;
                        }

                        // Uses the step just before the first step of the step's first sub-build,
                        // the pose shown before that sub-build was built.
                        Step prevTargetSubBuild = GetStepByChronologicalIndex(step.SubBuilds[0].Steps[0].ChronologicalIndex - 1);

                        if (prevTargetSubBuild == null)
                        {
                            return false;
                        }

                        prevStepTransformation = prevTargetSubBuild.ModelTransformation;
                    }
                }
                else
                {
                    return false;
                }
            }

            Quaternion prevStepQuaternion = prevStepTransformation.Rotation.UnityValue.ToUnityQuaternion();
            Quaternion currentStepQuarternion = currentStepTransformation.Rotation.UnityValue.ToUnityQuaternion();

            // The Euler difference is taken per axis as the shortest angle, so 359° against 1° reads
            // as 2°.
            Vector3 prevAngles = prevStepQuaternion.eulerAngles, currentAngles = currentStepQuarternion.eulerAngles;
            Vector3 angleDifference = new Vector3(Mathf.DeltaAngle(currentAngles.x, prevAngles.x),
                                                  Mathf.DeltaAngle(currentAngles.y, prevAngles.y),
                                                  Mathf.DeltaAngle(currentAngles.z, prevAngles.z));

            // For rotations only about y of 10° and 100°, the difference is 90°, giving true if
            // AngleThreshold.y were 45.
            if (Mathf.Abs(angleDifference.x) > _stepCamera.AngleThreshold.x ||
                Mathf.Abs(angleDifference.y) > _stepCamera.AngleThreshold.y ||
                Mathf.Abs(angleDifference.z) > _stepCamera.AngleThreshold.z)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the StepBricks placed in the given step, or the current step when none is given.
        /// The result is one shared list refilled when a different step is asked for, so a held
        /// reference changes on later calls. The cache is keyed by step instance.
        /// </summary>
        public List<StepBrick> GetBricksInStep(Step step = null)
        {
            if (step == null)
            {
                step = _currentBiStep;
            }

            if (step == _newStepBricksCachedStep)
            {
                return _newStepBricks;
            }

            _newStepBricksCachedStep = step;

            _newStepBricks.Clear();

            foreach (InBrick inBrick in step.InBricks)
            {
                _newStepBricks.Add(_bricksMap[inBrick.Brick]);
            }

            return _newStepBricks;
        }

        /// <summary>
        /// Builds a new list of StepBricks for all bricks of the step's sub-builds, defaulting to
        /// the current step; every brick must be in _bricksMap.
        /// </summary>
        public List<StepBrick> GetBricksInStepSubbuilds(Step step = null)
        {
            if (step == null)
            {
                step = _currentBiStep;
            }

            List<StepBrick> stepBricks = new List<StepBrick>();
            foreach (SubBuild subbuild in step.SubBuilds)
            {
                var bricks = subbuild.GetSubBuildBricks();

                foreach (Brick brick in bricks)
                {
                    stepBricks.Add(_bricksMap[brick]);
                }
            }

            return stepBricks;
        }

        /// <summary>
        /// Hides or shows the whole path at once by toggling the BI_Path root, together with the
        /// glow outline.
        /// </summary>
        public void ToggleVisibility(bool visible)
        {
            _bricksRoot.SetActive(visible);

            ToggleOutline(visible);
        }

        public void ToggleOutline(bool visible)
        {
            _glowController.ToggleVisible(visible);
        }

        /// <summary>
        /// True only on step 0 when the application-wide SpecialFirstStep flag is set.
        /// </summary>
        public bool IsSpecialFirstStep()
        {
            return DbixApplication.SpecialFirstStep && _currentStep == 0;
        }

        /// <summary>
        /// Tears down a loaded path. Variants are undone before the EMT space is destroyed so
        /// originals are restored while they still exist. Destroying the EMT space removes bricks
        /// and explosion roots with it, and the caches are emptied only when the app config asks
        /// for cleanup on exit.
        /// </summary>
        public void UnloadBI()
        {
            UndoVarianting();

            Screen.sleepTimeout = SleepTimeout.SystemSetting;

            _currentPath = null;
            Destroy(_emtSpace);
            _stepsList.Clear();
            _bricksList.Clear();

            _bricksMap.Clear();
            _allPathStepBricks.Clear();
            variantMapping.Clear();

            // Gesture handling is switched off on the camera.
            _stepCamera.RegisterGestures(false);

            if (DbixApplication.Instance.DbixAppConfig.CleanupOnExit)
            {
                _pathDraft.UnloadResources();

                BrickStore.ClearStore();

                AssetCache.ClearCache();
                Resources.UnloadUnusedAssets();
            }
        }

        /// <summary>
        /// Editor gizmo drawing the bounds tracker's box in yellow, restoring the previous gizmo
        /// colour afterwards.
        /// </summary>
        void OnDrawGizmos()
        {
            if (_boundsTracker != null)
            {
                var oldColor = Gizmos.color;

                Gizmos.color = Color.yellow;

                Bounds bounds = _boundsTracker.GetBounds(0f, false);
                Gizmos.DrawWireCube(bounds.center, bounds.size);

                Gizmos.color = oldColor;
            }
        }

        /// <summary>
        /// Step-player view of one sub-build: its steps, its StepBricks, its parent step and parent
        /// BiSubBuild, and the bricks it last hid. Hiding and showing are relative to the player's
        /// current target step.
        /// </summary>
        public class BiSubBuild
        {
            BiPlayer biPlayer;

            /// <summary>
            /// This sub-build's bricks matched to path StepBricks by reference; bricks with no
            /// StepBrick are left out.
            /// </summary>
            public List<StepBrick> stepBricks;
            public List<Step> steps;

            public SubBuild subBuild;

            /// <summary>
            /// Step that contains this sub-build; null for the path's own entry.
            /// </summary>
            public Step parentStep;

            /// <summary>
            /// Set by Initialize; stays null for the path's own entry, which ends the ancestor
            /// walks in ProcessSubBuilds.
            /// </summary>
            public BiSubBuild parentSubBuild;

            /// <summary>
            /// Bricks hidden by the last DisableSubBuild; EnableSubBuild removes those it shows
            /// again.
            /// </summary>
            List<StepBrick> disabledBricks;
            public bool disabled = false;

            /// <summary>
            /// Requires CreatePath to have run, since bricks are matched against PathBricks; each
            /// match is a linear search over all path bricks.
            /// </summary>
            public BiSubBuild(BiPlayer biPlayer, Step parentS, SubBuild subB)
            {
                this.biPlayer = biPlayer;
                subBuild = subB;
                parentStep = parentS;

                stepBricks = new List<StepBrick>();
                disabledBricks = new List<StepBrick>();
                steps = subBuild.GetSubBuildSteps();

                var bricks = subBuild.GetSubBuildBricks();

                foreach (Brick brick in bricks)
                {
                    foreach (StepBrick stepBrick in biPlayer.PathBricks)
                    {
                        if (stepBrick.Brick == brick)
                        {
                            stepBricks.Add(stepBrick);
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// For nested sub-builds, the parent is the sub-build owning the step that holds this
            /// one, which must already be a key in _biSubBuilds.
            /// </summary>
            public void Initialize()
            {
                SubBuild mainBI = biPlayer._pathDraft.PathBI;
                if (subBuild != mainBI)
                {
                    parentSubBuild = biPlayer._biSubBuilds[subBuild.Parent.Parent];
                }
            }

            /// <summary>
            /// Hides bricks and records them. With force, these are the sub-build's own bricks
            /// placed before the target step. Without it, they are bricks of the sub-build one
            /// level above, taken from subBuild.Parent.Parent, placed before the target sub-build's
            /// first step.
            /// </summary>
            public void DisableSubBuild(bool force)
            {
                disabled = true;
                disabledBricks.Clear();

                disabledBricks = force ? GetActiveBricksInCurrentSubBuild() : GetBricksBeforeSubBuild();

                foreach (StepBrick stepBrick in disabledBricks)
                {
                    stepBrick.ToggleVisible(false);
                }
            }

            /// <summary>
            /// Shows bricks from this sub-build's steps whose chronological index is at or below
            /// the target step's, dropping them from disabledBricks. The break only ends the brick
            /// search for that in-brick, so later steps are still checked.
            /// </summary>
            public void EnableSubBuild()
            {
                disabled = false;

                List<StepBrick> bricksToRemove = new List<StepBrick>();
                foreach (Step step in steps)
                {
                    foreach (InBrick inBrick in step.InBricks)
                    {
                        foreach (StepBrick stepBrick in biPlayer.PathBricks)
                        {
                            if (stepBrick.Brick == inBrick.Brick)
                            {
                                if (step.ChronologicalIndex > biPlayer._targetBiStep.ChronologicalIndex)
                                {
                                    break;
                                }

                                stepBrick.ToggleVisible(true);
                                bricksToRemove.Add(stepBrick);
                                break;
                            }
                        }
                    }
                }

                foreach (StepBrick stepBrick in bricksToRemove)
                {
                    disabledBricks.Remove(stepBrick);
                }
            }

            /// <summary>
            /// Uses strictly less than, unlike EnableSubBuild. For steps 4, 5 and 6 and a target of
            /// 5, this hides step 4's bricks, while enabling shows those of 4 and 5.
            /// </summary>
            private List<StepBrick> GetActiveBricksInCurrentSubBuild()
            {
                List<StepBrick> activeBricks = new List<StepBrick>();
                foreach (Step step in steps)
                {
                    foreach (InBrick inBrick in step.InBricks)
                    {
                        foreach (StepBrick stepBrick in biPlayer.PathBricks)
                        {
                            if (stepBrick.Brick == inBrick.Brick)
                            {
                                if (step.ChronologicalIndex >= biPlayer._targetBiStep.ChronologicalIndex)
                                {
                                    break;
                                }
                                activeBricks.Add(stepBrick);
                                break;
                            }
                        }
                    }
                }

                return activeBricks;
            }

            /// <summary>
            /// The local steps list shadows the field and belongs to the sub-build one level above;
            /// its steps at or after the target sub-build's first step are skipped.
            /// </summary>
            private List<StepBrick> GetBricksBeforeSubBuild()
            {
                List<Step> steps = subBuild.Parent.Parent.GetSubBuildSteps();
                List<StepBrick> bricksBeforeSubBuild = new List<StepBrick>();
                foreach (Step step in steps)
                {
                    if (step.ChronologicalIndex >= biPlayer.TargetSubBuild.steps[0].ChronologicalIndex)
                    {
                        continue;
                    }

                    foreach (InBrick inBrick in step.InBricks)
                    {
                        foreach (StepBrick stepBrick in biPlayer.PathBricks)
                        {
                            if (stepBrick.Brick == inBrick.Brick)
                            {
                                bricksBeforeSubBuild.Add(stepBrick);
                                break;
                            }
                        }
                    }
                }

                return bricksBeforeSubBuild;
            }

            /// <summary>
            /// Returns the step of this sub-build with the largest chronological index below s's,
            /// or null. With indices 2, 7 and 4 and s at 6, it returns the step at 4.
            /// </summary>
            public Step GetPreviousStep(Step s)
            {
                Step retStep = null;
                foreach (Step step in subBuild.Steps)
                {
                    if (step.ChronologicalIndex >= s.ChronologicalIndex)
                    {
                        continue;
                    }

                    if (retStep != null)
                    {
                        if (retStep.ChronologicalIndex < step.ChronologicalIndex)
                        {
                            retStep = step;
                        }
                    }
                    else
                    {
                        retStep = step;
                    }
                }

                return retStep;
            }
        };
    }
}
