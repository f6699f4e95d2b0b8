/*
 * Runs a four-step tutorial (steps 0–3) whose step index is saved through PlayerPrefsSerializer,
 * so it resumes where it stopped and stays hidden once the index passes 3.
 * CheckOnboardingCompleted starts the current step: step 0 moves a hand toward a target and waits
 * for the EOP manager's next-button event, and steps 1–3 let a hand animation drive the camera
 * until the user gestures, then listen to camera orbit or zoom events. A step ends when CheckDelta
 * has seen movement past minMovement both ways; the step is saved and the OK button shown, which
 * starts the next step. The *Allowed queries gate gestures meanwhile.
 */
using LEGO.Base;
using LEGO.DBIX.Core.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI.EOP
{
	public class Onboarding : MonoBehaviour
	{
		#region Constants

		/// <summary>
		/// Threshold for the summed same-direction delta in CheckDelta; a step needs deltaSum below
		/// -minMovement once and above +minMovement once.
		/// </summary>
		[SerializeField] private float minMovement = 3;

		// Animation names
		private int stepCompleted = Animator.StringToHash("StepCompleted");
		/// <summary>
		/// Trigger hashes for the two animators: the step triggers start each step's hint, and
		/// fadeout hides it once the user gestures.
		/// </summary>
		private int fadeout = Animator.StringToHash("Fadeout");
		private int step0Animation = Animator.StringToHash("Step0");
		private int step0ClickAnimation = Animator.StringToHash("Step0Click");
		private int step1Animation = Animator.StringToHash("Step1");
		private int step2Animation = Animator.StringToHash("Step2");
		private int step3Animation = Animator.StringToHash("Step3");
		/// <summary>
		/// Gesture permissions returned by the *Allowed methods while the overlay is active; each
		/// step turns on only the gesture it teaches.
		/// </summary>
		private bool tapAllowed = true;
		private bool dragHAllowed = true;
		private bool dragVAllowed = true;
		private bool pinchAllowed = true;
		private bool panAllowed = true;
		#endregion

		#region Nested Types

		[System.Serializable]
		public class OnboardingProgress
		{
			#region Constants

			/// <summary>
			/// PlayerPrefs key under which SaveProgress stores the step and Awake reads it back.
			/// </summary>
			public static readonly string featurePath = "DBIX_Onboarding";
			#endregion
			#region Variables

			/// <summary>
			/// Index of the next unfinished step; values above 3 mean the tutorial is done.
			/// </summary>
			public int currentStep;
			#endregion
		}
		#endregion

		#region Inspector

		/// <summary>
		/// The step 0 hand's start position and size set where this object's RectTransform travels
		/// in step 0; the position of handOtherSteps drives the camera in steps 1–3.
		/// </summary>
		[SerializeField] private GameObject handStep0;
		[SerializeField] private GameObject handOtherSteps;
		[SerializeField] private StepPanelUILink stepPanelLink;
		[SerializeField] private EopManager eopManager;
		[SerializeField] private StepCamera stepCamera;
		[SerializeField] private GameObjectLink okButton;
		/// <summary>
		/// Step 0 travel: this RectTransform moves toward step0TargetTransform over step0TravelTime
		/// seconds, eased by step0SpeedCurve sampled on elapsed time divided by travel time.
		/// </summary>
		[SerializeField] private RectTransform step0TargetTransform;
		[SerializeField] private float step0TravelTime;
		[SerializeField] private AnimationCurve step0SpeedCurve;

		#endregion

		#region Variables

		/// <summary>
		/// Animator on this object, used for the step 0 triggers; onboardingAnimatorSteps plays
		/// steps 1–3 and is shown and hidden together with this object in OnEnable and OnDisable.
		/// </summary>
		private Animator onboardingAnimatorEOP;
		[SerializeField] private Animator onboardingAnimatorSteps;
		private int currentStep;
		/// <summary>
		/// Set by CheckDelta when the running sum passes -minMovement (left) or +minMovement
		/// (right); both are cleared when a step completes.
		/// </summary>
		private bool leftMovement;
		private bool rightMovement;
		/// <summary>
		/// prevDelta holds the first delta of the current same-sign run (only its sign is read) and
		/// deltaSum the run's total.
		/// </summary>
		private float prevDelta;
		private float deltaSum;
		/// <summary>
		/// Last hand x or y position, so Update can turn the hand's motion into per-frame deltas.
		/// </summary>
		private float prevPosition;
		private float time;

		/// <summary>
		/// Set by the first gesture in a step; while true, Update stops driving the camera from the
		/// hand.
		/// </summary>
		private bool userInteracted;
		/// <summary>
		/// Set by OK presses, by Step0Completed and on enable; together with userInteracted and no
		/// touches, it lets Update replay the step hint.
		/// </summary>
		private bool buttonOKPressed;
		/// <summary>
		/// True once the step 0 hand has arrived and the click animation started; LateUpdate then
		/// pins it at the target.
		/// </summary>
		private bool step0Wait;
		private RectTransform rt;
		private RectTransform handRT;
		private Vector3 step0StartPosition;
		private Vector3 handOffset;
		private Vector3 targetOffset;
		#endregion

		#region MonoBehaviour Methods

		private void Awake()
		{
			// With onboarding off, the object deactivates before any setup, and the *Allowed
			// methods return their field defaults, which start as true.
			if (!DbixApplication.Instance.DbixAppConfig.HasOnboarding)
			{
				gameObject.SetActive(false);
				return;
			}

			rt = GetComponent<RectTransform>();
			onboardingAnimatorEOP = GetComponent<Animator>();
			currentStep = 0;
			buttonOKPressed = false;
			step0StartPosition = handStep0.transform.localPosition;
			step0Wait = false;
			
			// Resume from saved progress; a null load leaves the step at 0.
			OnboardingProgress onboardingProgress = PlayerPrefsSerializer.Load<OnboardingProgress>(OnboardingProgress.featurePath);
			if (onboardingProgress != null)
				currentStep = onboardingProgress.currentStep;
			
			// Only at step 0 does the EOP fullscreen event start the tutorial; case 0 in
			// CheckOnboardingCompleted unsubscribes it again.
			if (currentStep == 0)
				eopManager.EOPFullscreenEvent += CheckOnboardingCompleted;

			RectTransform hand0RT = handStep0.GetComponent<RectTransform>();
			// Half the hand's width right and half its height down, plus half the target's height,
			// are subtracted from the target position. E.g. a 100x80 hand and a target 40 high
			// give an offset of (-50, +20) from the target's position.
			handOffset = new Vector3(hand0RT.rect.size.x * 0.5f, -hand0RT.rect.size.y * 0.5f, 0f);
			targetOffset = new Vector3(0, step0TargetTransform.rect.size.y * 0.5f, 0);
		}

		/// <summary>
		/// Hides the overlay and marks OK as pressed, then shows the step panel if all steps are
		/// done or starts the next step. Deactivating first runs OnDisable, which drops the camera
		/// handlers before the next step subscribes again.
		/// </summary>
		private void OkButton()
		{
			// Clears a pending fadeout so it does not fire during the next step's animation.
			onboardingAnimatorSteps.ResetTrigger(fadeout);
			DbixApplication.Instance.AudioManager.PlayGenericClickSound(true);
			gameObject.SetActive(false);

			userInteracted = false;
			buttonOKPressed = true;

			if (LastStepCompleted())
			{
				okButton.gameObject.SetActive(false);
				stepPanelLink.stepPanelUI.ShowUI(true);
				stepPanelLink.stepPanelUI.CheckShowMoreButtons();
			}
			else
				CheckOnboardingCompleted();
		}

		/// <summary>
		/// True when onboarding is off or currentStep is 4 or more, meaning steps 0–3 are done.
		/// </summary>
		public bool LastStepCompleted()
		{
			return (!DbixApplication.Instance.DbixAppConfig.HasOnboarding || currentStep > 3);
		}

		public void CheckOnboardingCompleted()
		{
			if (!DbixApplication.Instance.DbixAppConfig.HasOnboarding)
				return;
			
			// Remove and then re-add the OK listener, so repeated calls leave at most one
			// subscription.
			okButton.gameObject.GetComponent<Button>().onClick.RemoveListener(OkButton);

			if (LastStepCompleted())
			{
				gameObject.SetActive(false);
				return;
			}

			gameObject.SetActive(true);

			okButton.gameObject.GetComponent<Button>().onClick.AddListener(OkButton);

			// Reset the per-step gesture state so the new step's CheckDelta starts from zero.
			userInteracted = false;
			prevDelta = 0f;
			deltaSum = 0f;

			switch (currentStep)
			{
				// Step 0 blocks every gesture and waits for the next button; dropping the
				// fullscreen subscription keeps that event from restarting the step.
				case 0:
					onboardingAnimatorEOP.SetTrigger(step0Animation);
					time = 0f;
                    eopManager.NextButtonEvent += Step0Completed;
                    tapAllowed = false;
                    dragHAllowed = false;
                    dragVAllowed = false;
                    pinchAllowed = false;
                    panAllowed = false;
					eopManager.EOPFullscreenEvent -= CheckOnboardingCompleted;
					break;
				// Steps 1–3 restore UI canvas alpha, hide the step panel and play the hint, then
				// subscribe to the camera event one second later through Invoke. Each step allows
				// only its own gesture: horizontal drag, vertical drag or pinch.
				case 1:
					RestoreCanvasesAlpha();
					stepPanelLink.stepPanelUI.ShowUI(false);
					onboardingAnimatorSteps.SetTrigger(step1Animation);
					Invoke("SetupStep1Event", 1.0f);
                    tapAllowed = false;
                    dragHAllowed = true;
                    dragVAllowed = false;
                    pinchAllowed = false;
                    panAllowed = false;
					break;
				case 2:
					RestoreCanvasesAlpha();
					stepPanelLink.stepPanelUI.ShowUI(false);
					onboardingAnimatorSteps.SetTrigger(step2Animation);
					Invoke("SetupStep2Event", 1.0f);
                    tapAllowed = false;
                    dragHAllowed = false;
                    dragVAllowed = true;
                    pinchAllowed = false;
                    panAllowed = false;
					break;
				case 3:
					RestoreCanvasesAlpha();
					stepPanelLink.stepPanelUI.ShowUI(false);
					onboardingAnimatorSteps.SetTrigger(step3Animation);
					Invoke("SetupStep3Event", 1.0f);
                    tapAllowed = false;
                    dragHAllowed = false;
                    dragVAllowed = false;
                    pinchAllowed = true;
                    panAllowed = false;
					break;
			}
		}

		/// <summary>
		/// Sets alpha to 1 on every InputManager canvas group that has one, skipping null entries.
		/// </summary>
		private void RestoreCanvasesAlpha()
		{
			var canvasList = InputManager.Instance.CanvasGroupUI;
			
			for (int i = 0; i < canvasList.Length; i++)
			{
				if(canvasList[i].canvasGroup != null)
					canvasList[i].canvasGroup.alpha = 1;
			}
		}
		
		/// <summary>
		/// Skipped if the overlay was hidden during the one-second delay, since OnDisable has
		/// already run and would not remove a later subscription.
		/// </summary>
		private void SetupStep1Event()
		{
			if (gameObject.activeInHierarchy)
				stepCamera.CameraOrbitEvent += CheckStep1Completed;
		}

		private void SetupStep2Event()
		{
			if (gameObject.activeInHierarchy)
				stepCamera.CameraOrbitEvent += CheckStep2Completed;
		}

		private void SetupStep3Event()
		{
			if (gameObject.activeInHierarchy)
				stepCamera.CameraZoomEvent += CheckStep3Completed;
		}

		/// <summary>
		/// Next-button handler for step 0: it unsubscribes itself, moves to step 1, resets the
		/// camera and saves. It hides the overlay without calling CheckOnboardingCompleted, so step
		/// 1 waits for that call.
		/// </summary>
		private void Step0Completed()
		{
			eopManager.NextButtonEvent -= Step0Completed;
			currentStep++;
			prevPosition = 0.0f;
			userInteracted = false;
			buttonOKPressed = true;
			gameObject.SetActive(false);
			stepCamera.ResetCamera(InputManager.Zone.MAIN, Vector2.zero, true);
			SaveProgress();
		}

		/// <summary>
		/// Any orbit fades the hint and marks interaction, and its x delta feeds CheckDelta. Once
		/// both directions are seen, the camera resets, gestures are blocked, the handler
		/// unsubscribes, the step advances and is saved, and OK appears with buttonOKPressed false
		/// so Update does not replay the hint.
		/// </summary>
		private void CheckStep1Completed(Vector3 delta)
		{
			onboardingAnimatorSteps.SetTrigger(fadeout);
			userInteracted = true;
			CheckDelta(delta.x);

			if (leftMovement && rightMovement)
			{
				stepCamera.ResetCamera(InputManager.Zone.MAIN, Vector2.zero, true);
				BlockGestures();

				onboardingAnimatorSteps.SetTrigger(stepCompleted);
				leftMovement = false;
				rightMovement = false;
				stepCamera.CameraOrbitEvent -= CheckStep1Completed;
				prevPosition = 0.0f;
				currentStep++;
				SaveProgress();
				DbixApplication.Instance.AudioManager.PlayCheckmarkClick();
				okButton.gameObject.SetActive(true);
				buttonOKPressed = false;
			}
		}

		/// <summary>
		/// Same flow as step 1, driven by the vertical orbit delta.
		/// </summary>
		private void CheckStep2Completed(Vector3 delta)
		{
			onboardingAnimatorSteps.SetTrigger(fadeout);
			userInteracted = true;
			CheckDelta(delta.y);
			if (leftMovement && rightMovement)
			{
				stepCamera.ResetCamera(InputManager.Zone.MAIN, Vector2.zero, true);
				BlockGestures();
				onboardingAnimatorSteps.SetTrigger(stepCompleted);
				stepCamera.CameraOrbitEvent -= CheckStep2Completed;
				leftMovement = false;
				rightMovement = false;
				currentStep++;
				prevPosition = 0.0f;
				SaveProgress();
				DbixApplication.Instance.AudioManager.PlayCheckmarkClick();
				okButton.gameObject.SetActive(true);
				buttonOKPressed = false;
			}
		}

		private void CheckStep3Completed(float delta)
		{
			onboardingAnimatorSteps.SetTrigger(fadeout);
			userInteracted = true;
			// The zoom delta is doubled, so each direction needs only half of minMovement in
			// summed zoom: with minMovement 3, that is 1.5.
			CheckDelta(delta * 2);
			if (leftMovement && rightMovement)
			{
				stepCamera.ResetCamera(InputManager.Zone.MAIN, Vector2.zero, true);
				BlockGestures();
				onboardingAnimatorSteps.SetTrigger(stepCompleted);
				stepCamera.CameraZoomEvent -= CheckStep3Completed;
				leftMovement = false;
				rightMovement = false;
				currentStep++;
				prevPosition = 0.0f;
				SaveProgress();
				DbixApplication.Instance.AudioManager.PlayCheckmarkClick();
				okButton.gameObject.SetActive(true);
				buttonOKPressed = false;
			}
		}

		/// <summary>
		/// Stores currentStep under featurePath; it runs after every step advance, so a restart
		/// resumes at the next step.
		/// </summary>
		private void SaveProgress()
		{
			OnboardingProgress onboardingProgress = new OnboardingProgress();
			onboardingProgress.currentStep = currentStep;
			PlayerPrefsSerializer.Save(OnboardingProgress.featurePath, onboardingProgress);
		}

		/// <summary>
		/// Tracks runs of same-sign deltas: a sign change starts a new run, otherwise the delta
		/// adds on. Mathf.Sign returns 1 for zero, so a reset prevDelta counts as positive. E.g.
		/// with minMovement 3, deltas 2 and 2 sum to 4 and set rightMovement; then -1 starts a new
		/// run and a further -3 reaches -4, setting leftMovement.
		/// </summary>
		private void CheckDelta(float delta)
		{
			// Near-zero deltas are ignored, so they neither extend nor break a run.
			if (Mathf.Abs(delta) < Mathf.Epsilon)
				return;

			if (Mathf.Sign(delta) != Mathf.Sign(prevDelta))
			{
				prevDelta = delta;
				deltaSum = delta;
			}
			else
				deltaSum += delta;


			if (deltaSum < -minMovement)
				leftMovement = true;

			if (deltaSum > minMovement)
				rightMovement = true;
		}

		/// <summary>
		/// While onboarding is on but the overlay is inactive, every gesture is allowed; otherwise
		/// the current step's flag decides. The four methods below follow the same rule.
		/// </summary>
		public bool TapAllowed()
		{
			if (DbixApplication.Instance.DbixAppConfig.HasOnboarding && !gameObject.activeInHierarchy)
			{
				return true;
			}
			return tapAllowed;
		}

		public bool DragHorizontallyAllowed()
		{
			if (DbixApplication.Instance.DbixAppConfig.HasOnboarding && !gameObject.activeInHierarchy)
			{
				return true;
			}
			return dragHAllowed;
		}

		public bool DragVerticallyAllowed()
		{
			if (DbixApplication.Instance.DbixAppConfig.HasOnboarding && !gameObject.activeInHierarchy)
			{
				return true;
			}
			return dragVAllowed;
		}

		public bool PinchAllowed()
		{
			if (DbixApplication.Instance.DbixAppConfig.HasOnboarding && !gameObject.activeInHierarchy)
			{
				return true;
			}
			return pinchAllowed;
		}

		public bool PanAllowed()
		{
			if (DbixApplication.Instance.DbixAppConfig.HasOnboarding && !gameObject.activeInHierarchy)
			{
				return true;
			}
			return panAllowed;
		}

		/// <summary>
		/// Runs when a step completes, so no gesture is allowed until the next step sets its own
		/// permissions.
		/// </summary>
		private void BlockGestures()
		{
			tapAllowed = false;
			dragHAllowed = false;
			dragVAllowed = false;
			pinchAllowed = false;
			panAllowed = false;
		}

		/// <summary>
		/// Before the user gestures, steps 1–3 let the hand animation drive the camera: the hand's
		/// movement since the last frame, divided by screen DPI, becomes an orbit (x or y) or zoom
		/// delta. E.g. a 32-unit hand move at 160 DPI gives 0.2.
		/// </summary>
		private void Update()
		{
			float delta = 0;

			if (!userInteracted)
			{
				switch (currentStep)
				{
				case 1:
					delta = (handOtherSteps.transform.position.x - prevPosition) / Utils.GetScreenDpi();
					prevPosition = handOtherSteps.transform.position.x;
					stepCamera.OrbitCamera(InputManager.Zone.MAIN, new Vector3(delta, 0f, 0f), false);
					break;
				case 2:
					delta = (handOtherSteps.transform.position.y - prevPosition) / Utils.GetScreenDpi();
					prevPosition = handOtherSteps.transform.position.y;
					stepCamera.OrbitCamera(InputManager.Zone.MAIN, new Vector3(0f, delta, 0f), false);
					break;
				case 3:
					delta = (handOtherSteps.transform.position.x - prevPosition) / Utils.GetScreenDpi();
					prevPosition = handOtherSteps.transform.position.x;
					stepCamera.ZoomCamera(InputManager.Zone.MAIN, delta, new Vector2(0.5f * Screen.width, 0.5f * Screen.height), false);
					break;
				}
			}

			// After a gesture, once every touch is lifted and OK counts as pressed, the fadeout is
			// cleared and the step's hint restarts, so an unfinished attempt shows the hint and
			// camera demo again.
			if (Input.touchCount == 0 && userInteracted && buttonOKPressed)
			{
				
				userInteracted = false;
				onboardingAnimatorSteps.ResetTrigger(fadeout);
				switch (currentStep)
				{
					case 1:
						onboardingAnimatorSteps.SetTrigger(step1Animation);
						break;
					case 2:
						onboardingAnimatorSteps.SetTrigger(step2Animation);
						break;
					case 3:
						onboardingAnimatorSteps.SetTrigger(step3Animation);
						break;
				}
			}
		}
		/// <summary>
		/// Enabling counts as an OK press, so hints can replay after a gesture, and the steps
		/// animator is shown along with this overlay.
		/// </summary>
		private void OnEnable()
		{
			buttonOKPressed = true;
			onboardingAnimatorSteps.gameObject.SetActive(true);
		}

		/// <summary>
		/// Removes all three camera handlers, whichever is subscribed, so a hidden overlay cannot
		/// advance steps.
		/// </summary>
		private void OnDisable()
		{
			stepCamera.CameraOrbitEvent -= CheckStep1Completed;
			stepCamera.CameraOrbitEvent -= CheckStep2Completed;
			stepCamera.CameraZoomEvent -= CheckStep3Completed;

			if (onboardingAnimatorSteps != null)
				onboardingAnimatorSteps.gameObject.SetActive(false);
		}

		/// <summary>
		/// Step 0 only: moves this RectTransform from the start position toward the offset target
		/// along step0SpeedCurve. Once time passes step0TravelTime, it snaps to the target, starts
		/// the click animation and is pinned there every frame after that.
		/// </summary>
		private void LateUpdate()
		{
			if (currentStep == 0)
			{
				if (!step0Wait)
				{
					float value = step0SpeedCurve.Evaluate(time / step0TravelTime);
					rt.localPosition = Vector2.Lerp(step0StartPosition, step0TargetTransform.localPosition - handOffset - targetOffset, value);
					time += Time.deltaTime;
					if (time > step0TravelTime)
					{
						step0Wait = true;
						onboardingAnimatorEOP.SetTrigger(step0ClickAnimation);
						rt.localPosition = step0TargetTransform.localPosition - handOffset - targetOffset;
					}
				}
				else
				{
					rt.localPosition = step0TargetTransform.localPosition - handOffset - targetOffset;
				}
			}
		}

		/// <summary>
		/// Restarts the step 0 hand travel from its start position and replays its animation.
		/// </summary>
		public void ResetTime()
		{
			time = 0.0f;
			step0Wait = false;
			onboardingAnimatorEOP.SetTrigger(step0Animation);
		}

		#endregion
	}
}
