using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.Base
{
    /// <summary>
    /// Base class for any popup based windows opening up on top of the main scene.
    /// </summary>
    public abstract class PopupGUIBase : MonoBehaviour
    {
        public class SpawnedPopup
        {
            public string PanelName;
            public Action FirstCallback, SecondCallback;
            public Action<UnityEngine.Object> ThirdCallback;
        }

        public GameObject[] AllPopupPanels;

        public CanvasGroup PopupsCanvasGroup;

        public AnimationCurve TweenCurve;

        public float PanelTweenDuration;
        public float TargetDimAlpha;
        public float DimDuration;
        public float PopupSleepTime;

        protected bool InputLocked = false;

        /// <summary>
        /// Maps panel name to its transform plus cached base and visible positions.
        /// </summary>
        private Dictionary<string, Tuple<Transform, Tuple<Vector3, Vector3>>> _popupPanels;
        private Dictionary<string, float> _panelSleepTimers;

        private SpawnedPopup _activePopup = null;

        private bool setupDone;

        public abstract void LocalizePanels(string rootLanguagePath);

        protected virtual void Awake()
        {
            // Setup data structures we're going to use for popups.
            _popupPanels = new Dictionary<string, Tuple<Transform, Tuple<Vector3, Vector3>>>();
            _panelSleepTimers = new Dictionary<string, float>();

        }

        public void SetupPanels()
        {
            //Setup popup panel data
            for (int i = 0; i < AllPopupPanels.Length; ++i)
            {
                GameObject trg = AllPopupPanels[i];
                RectTransform topBounds = trg.transform.Find("PanelTopBounds").GetComponent<RectTransform>();
                // The offset from panel to its top bounds marker sets how far the panel rises when
                // shown.
                Vector3 offsetY = (trg.transform.position - topBounds.position);
                // adding in some extra sauces
                _popupPanels[trg.gameObject.name] = new Tuple<Transform, Tuple<Vector3, Vector3>>(trg.transform, //refernece to panel
                    new Tuple<Vector3, Vector3>(trg.transform.position, //cached panel's base offscreen position
                    new Vector3(trg.transform.position.x, -offsetY.y, 0f))); //Edited out of screen popup position

            }
        }

        /// <summary>
        /// Open a popup, Spawn and popup if not present, if already there setup the new offscreen position.
        /// </summary>
        /// <param name="panelName">Type of popup.</param>
        /// <param name="ignoreSleepTimer">Skip sleep timer if true</param>
        /// <param name="interfaceLockHandler">Callback to handle a interface lock.</param>
        /// <param name="first">First Option </param>
        /// <param name="second">Second Option.</param>
        /// <param name="third">Third Option.</param>
        /// <returns>The popup object which allows for any custom control of the popup contents from outside this handler</returns>
        public Transform ShowPopUpPanel(string panelName, bool ignoreSleepTimer, Action interfaceLockHandler, Action first = null, Action second = null, Action<UnityEngine.Object> third = null)
        {
            // Setup is delayed to the first popup request so panel positions are read after the
            // layout is in place.
            if (!setupDone)
            {
                SetupPanels();
                setupDone = true;
            }

            // When no first action is given, the lock handler runs as the first action, so closing
            // the popup still releases the interface.
            if (first == null)
                first = interfaceLockHandler;

            // The panel transform is returned even when the popup is rejected, so callers can
            // still change its contents.
            if (_popupPanels.ContainsKey(panelName))
            {
                // sleep time check
                if (_activePopup == null)
                {
                    // if we are delaying this popup or misssing the timer ignore their requests to open
                    if (ignoreSleepTimer || !_panelSleepTimers.ContainsKey(panelName) || Time.time - _panelSleepTimers[panelName] > PopupSleepTime)
                    {
                        _activePopup = new SpawnedPopup()
                        {
                            PanelName = panelName,
                            FirstCallback = first,
                            SecondCallback = second,
                            ThirdCallback = third
                        };

                        // set up new timer
                        _panelSleepTimers[panelName] = Time.time;
                        StartCoroutine(ShowPopUpPanelRoutine());
                    }
                    else
                    {
                        // popup was rejected due to misssing sleep timer!
                        if (interfaceLockHandler != null)
                            interfaceLockHandler();
                    }
                }
                else
                {
                    // Only one popup can be active; a second request is rejected and the lock
                    // handler is called at once.
                    if (interfaceLockHandler != null)
                        interfaceLockHandler();
                }

                // return popup object
                return _popupPanels[panelName].Item1;
            }
            else
            {
                LEGOLogger.LogError<MissingMemberException>("Couldn't find popup panel with name -> '{0}'", panelName);
            }

            return null;
        }

        /// <summary>
        /// Dims the screen and slides the active popup panel into view.
        /// </summary>
        protected virtual IEnumerator ShowPopUpPanelRoutine()
        {
            // dim screen
            StartCoroutine(ScreenDim(true));
            // The dim runs alongside, while the routine waits only for the slide before blocking
            // raycasts.
            yield return StartCoroutine(SlidePanel(true));
            PopupsCanvasGroup.blocksRaycasts = true;
        }

        private IEnumerator ScreenDim(bool state)
        {
            float elapsed = 0f;
            float elapsedRange = 0f;

            // screen dim also takes click input, hence it must be disabled in visual state
            Transform dimTrans = PopupsCanvasGroup.transform.Find("ScreenDim");
            RawImage dimImage = dimTrans.GetComponent<RawImage>();

            // enable raycast target
            float startAlpha = state ? 0f : TargetDimAlpha;
            float targetAlpha = state ? TargetDimAlpha : 0f;
            // The dim image catches clicks while shown and lets them through once hidden.
            dimImage.raycastTarget = state;
            while (elapsedRange < 1.0f)
            {
                // A DimDuration of zero gives an infinite or NaN ratio which Clamp01 turns into an
                // instant jump.
                elapsedRange = Mathf.Clamp01(elapsed / DimDuration);

                Color col = dimImage.color;
                col.a = Mathf.Lerp(startAlpha, targetAlpha, elapsedRange);
                dimImage.color = col;

                elapsed += Time.deltaTime;
                yield return null;
            }
        }

        /// <summary>
        ///  Method to handle the discarding of popups that are active
        /// (e.g. when the app screen goes to sleep and we don't want to block
        /// the loading of online assets)
        /// </summary>
        /// <returns>True if a popup was closed, otherwise false.</returns>
        public bool DiscardPopup()
        {
            // Closing through the first action runs its callback, so discarding behaves like
            // pressing the first button.
            if (_activePopup != null && !InputLocked)
            {
                FirstActionHandler(true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Slides the panel.
        /// </summary>
        /// <param name="slideIn">If set to <c>true</c> panel slides in, else it slides out.</param>
        protected virtual IEnumerator SlidePanel(bool slideIn)
        {
            // look up
            Transform panel = _popupPanels[_activePopup.PanelName].Item1;
            Tuple<Vector3, Vector3> orgPos = _popupPanels[_activePopup.PanelName].Item2;

            var curve = TweenCurve;

            float elapsed = 0f;
            float elapsedRange = 0f;

            // setup our goal
            Vector3 startPos = slideIn ? orgPos.Item1 : orgPos.Item2;
            Vector3 targetPos = slideIn ? orgPos.Item2 : orgPos.Item1;

            //Interpolate
            while (elapsedRange < 1.0f)
            {
                elapsedRange = Mathf.Clamp01(elapsed / PanelTweenDuration);
                float val = curve.Evaluate(elapsedRange);
                panel.transform.position = Vector3.Lerp(startPos, targetPos, val);

                elapsed += Time.deltaTime;
                yield return null;
            }
        }

        /// <summary>
        /// Popup Action Handlers.
        /// Notes: The system allows for a max of three button actions.
        ///        Depending on how many actions are registered when the popup is opened the UI button handlers will use the first, 
        ///        first and second, or all three.
        /// </summary>
        /// <param name="closesPopup">If set to <c>true</c> this popup should be close as a result of this action.</param>
        public virtual void FirstActionHandler(bool closesPopup)
        {
            // Only the first handler checks InputLocked; the second and third run even while
            // locked.
            if (InputLocked)
            {
                return;
            }

            if (closesPopup)
            {
                // Throws if no popup is active; the handlers assume a popup is shown.
                StartCoroutine(HidePopUpPanelRoutine(_activePopup.FirstCallback));
            }
            else
            {
                if (_activePopup.FirstCallback != null)
                    _activePopup.FirstCallback();
            }
        }

        public virtual void SecondActionHandler(bool closesPopup)
        {
            if (closesPopup)
            {
                StartCoroutine(HidePopUpPanelRoutine(_activePopup.SecondCallback));
            }
            else
            {
                if (_activePopup.SecondCallback != null)
                    _activePopup.SecondCallback();
            }
        }

        public virtual void ThirdActionHandler(UnityEngine.Object someObj)
        {
            if (_activePopup.ThirdCallback != null)
                _activePopup.ThirdCallback(someObj);
        }

        /// <summary>
        /// Hides the popup panel routine.
        /// </summary>
        /// <returns>The popup panel routine.</returns>
        /// <param name="callback">Callback.</param>
        public IEnumerator HidePopUpPanelRoutine(Action callback)
        {
            StartCoroutine(ScreenDim(false));
            // slide out of view
            yield return StartCoroutine(SlidePanel(false));
            PopupsCanvasGroup.blocksRaycasts = false;

            // clear active panel
            _activePopup = null;
            if (callback != null)
                callback();
        }
    }
}
