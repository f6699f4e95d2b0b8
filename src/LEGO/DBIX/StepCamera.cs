/*
 * Drives a Unity camera that frames each building step and lets the user pan, orbit and pinch-zoom
 * around a focus point kept at `_focusPointDistance` along the camera's forward axis. `Initialize`
 * must run before the first `PlaceBiCamera`. It subscribes the gesture handlers once and clears
 * the stored camera info, so the next placement snaps instead of tweening. `PlaceBiCamera`
 * converts a step's camera data into a pose and projects the step's fitting box to screen to
 * derive a fitting distance and zoom-out limit. `StepFinished` rebuilds the bounds that confine
 * the focus point during panning. The gesture handlers share `_focusPoint`, `_focusPointDistance`,
 * `_currentBounds` and `_initialAngleCompensation`, and each stops any running tween before moving
 * the camera.
 */
using LEGO.DBIX.UI;
using LEGO.DBIX.UI.EOP;
using LEGO.Base;
using LEGO.DBILib;
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

namespace LEGO.DBIX
{
	public class StepCamera : CurveTween
	{
		/// <summary>
		/// Raised with the raw gesture delta after an orbit, when the caller asks for the event.
		/// </summary>
		public delegate void CameraOrbitHandler(Vector3 delta);
		public delegate void CameraZoomHandler(float delta);

#region Fields

		/// <summary>
		/// Consulted by every gesture handler to block panning or pinching, or to zero out one
		/// orbit axis.
		/// </summary>
		[Space]
		[Header("Onboarding")]
		[SerializeField]
		private Onboarding onboarding;

		/// <summary>
		/// Padding passed to the bounds tracker when building the bounds that limit where the focus
		/// point may be panned.
		/// </summary>
		[Space]
		[Header("Camera Movement Settings")]
		[Range(0f, 10f)]
		[SerializeField]
		private float boundsExtents = 2f;

		[Space]
		[Range(0f, 10f)]
		[SerializeField]
		private float panSensitivity = 0.1f;

		[Space]
		[Range(0f, 200f)]
		[SerializeField]
		private float orbitSensitivity = 100f;

		[Range(0, 90f)]
		[SerializeField]
		private float orbitYawLimit = 85f;


		[Space]
		[Header("Zoom Settings")]
		[Range(0f, 100f)]
		[SerializeField]
		private float zoomSensitivity = 40f;

		/// <summary>
		/// Multiplied by the diagonal of the current bounds to get one candidate for the closest
		/// zoom distance.
		/// </summary>
		[Range(0.1f, 20f)]
		[SerializeField]
		private float zoomInLimit = 5f;

		[Range(0.1f, 20f)]
		[SerializeField]
		private float zoomOutLimit = 5f;

		[SerializeField]
		private Vector3 angleThreshold = new Vector3(90f, 90f, 90f);

		/// <summary>
		/// Extra fraction added to every fitted distance, e.g. 0.1 turns a fitted 5 into 5.5.
		/// </summary>
		[Range(0.1f, 1f)]
		[SerializeField]
		private float zoomOutBoundBufferPercent = 0.1f;

		/// <summary>
		/// Sets how far inside the zoom-out limit the zoom-in limit may sit; see the
		/// minimum-distance formula in `ZoomCamera`.
		/// </summary>
		[Range(0.25f, 1f)]
		[SerializeField]
		private float zoomOutPercentageExtraFromFittingDistance = 0.5f;
		
		[SerializeField]
		private StepCameraSO stepCameraSO;

		/// <summary>
		/// Half-size of the cube around the fitting box centre that is always fitted on screen, so
		/// tiny or flat sub-builds still get a sensible distance.
		/// </summary>
		private const float minimumExtentsForFittingSize = 2f;

		public event CameraOrbitHandler CameraOrbitEvent;
		public event CameraZoomHandler CameraZoomEvent;

		private Camera _camera;

		private Step _step;

		private CameraInfo _cameraInfo;
		private float _focusPointDistance;

		private bool _tweenedThisStep;

		/// <summary>
		/// Twice the fitted distance of the current step; this is the farthest the pinch zoom can
		/// move from the focus point.
		/// </summary>
		private float _maxZoomOutDistance;

		private BoundsTracker _boundsTracker;

		/// <summary>
		/// `_modelBounds` comes from the tracker; `_extendedBounds` also encloses a focus point
		/// lying outside it; `_currentBounds` is whichever one is in force for clamping.
		/// </summary>
		private Bounds _modelBounds;
		private Bounds _extendedBounds;

		private Bounds _currentBounds;

		private Vector3 _focusPoint;

		/// <summary>
		/// Rotation by the camera's roll about its view axis; it tilts the world up vector so
		/// orbiting stays level relative to the step's rolled view.
		/// </summary>
		private Quaternion _initialAngleCompensation;

		/// <summary>
		/// Lets `RegisterGestures` skip repeated calls, so a handler is never subscribed twice.
		/// </summary>
		private bool gesturesRegistered;

#endregion


		protected override void Awake()
		{
			base.Awake();
			// Assigned in `Awake` so the shared object holds the camera before other components'
			// `Start` runs.
			stepCameraSO.stepCamera = GetComponent<Camera>();
		}

#region Public

		public Camera Camera
		{
			get { return _camera; }
		}

		public bool TweenedThisStep
		{
			get { return _tweenedThisStep; }
		}

		public Vector3 AngleThreshold
		{
			get { return angleThreshold; }
		}

		public float FocusPointDistance
		{
			get { return _focusPointDistance; }
		}

		public CameraInfo CameraInfo
		{
			get { return _cameraInfo; }
		}

		public float ZoomOutLimit
		{
			get { return zoomOutLimit; }
		}

		private void Start()
		{
			_camera = GetComponent<Camera>();
			// Marks the screen area of this camera as the MAIN input zone that every gesture
			// handler filters on.
			InputManager.Instance.AddInputZone(new InputManager.InputZone(InputManager.Zone.MAIN, _camera));
		}

		public void Initialize(BoundsTracker boundsTracker)
		{
			// Handlers already registered are removed first, so they are added again here exactly
			// once.
			RegisterGestures(false);
			RegisterGestures();

			_boundsTracker = boundsTracker;

			// A null camera info makes the next `PlaceBiCamera` or `SetBiCamera` treat the step as
			// the first one and snap without tweening.
			_cameraInfo = null;
		}

		public void RegisterGestures(bool register = true)
		{
			if (gesturesRegistered == register)
				return;

			gesturesRegistered = register;

			if (register)
			{
				InputManager.Instance.PanGestureRecognized += PanCamera;
				InputManager.Instance.SwipeGestureRecognized += OrbitCamera;
				InputManager.Instance.PinchGestureRecognized += ZoomCamera;
				InputManager.Instance.DoubleTapRecognized += DoubleTapResetCamera;
			}
			else
			{
				InputManager.Instance.PanGestureRecognized -= PanCamera;
				InputManager.Instance.SwipeGestureRecognized -= OrbitCamera;
				InputManager.Instance.PinchGestureRecognized -= ZoomCamera;
				InputManager.Instance.DoubleTapRecognized -= DoubleTapResetCamera;
			}
		}

		public void SetActive(bool value)
		{
			enabled = value;
		}

		public float PlaceBiCamera(CameraInfo cameraInfo, Step step, bool dontTween, bool changeFov = true)
		{
			// Snap rather than tween when nothing was placed before or the caller asks for it;
			// this must be read before `_cameraInfo` is overwritten below.
			bool firstStep = (_cameraInfo == null) || dontTween;
			_tweenedThisStep = false;
			_step = step;
			_cameraInfo = cameraInfo;

			float verticalFieldOfView = CameraInfo.GetVerticalFieldOfView(_cameraInfo.HorizontalFieldOfView, _camera.aspect);
			_camera.fieldOfView = verticalFieldOfView;
			_camera.orthographic = _cameraInfo.Orthographic;

			_focusPointDistance = _cameraInfo.Distance;
			// Step data faces the opposite way to a Unity camera, so the step rotation is turned
			// half a revolution about the up axis.
			Quaternion hingesStepRotation = _cameraInfo.Transformation.Rotation.UnityValue.ToUnityQuaternion() * Quaternion.AngleAxis(180f, Vector3.up);

			// Turn DBI Camera values into Unity values.
			Vector3 hingesStepPosition = _cameraInfo.Transformation.Position.UnityValue.ToUnityVector3();

			// Note that `GetFittingDistance` also overwrites `_focusPoint` with the step camera's
			// focus point at the previous distance, and the tween branch below reads that value.
			float targetDistance = GetFittingDistance(_step.SubBuildElementsCameraFitting, hingesStepRotation, hingesStepPosition);
			_maxZoomOutDistance = 2f * targetDistance;

			// Rejects a fit of zero (empty fitting box) or more than 100 times the step distance.
			// Example: step distance 10 with no box gives target 10 × UI scale 1.2 = 12 and
			// zoom-out limit 24.
			if (_maxZoomOutDistance <= 0f || _maxZoomOutDistance > 100 * _focusPointDistance)
			{
				LEGOLogger.LogWarning("Wrong or missing fitting information at step {0} with min: {1}, and max: {2}, defaulting to using step distance", _step.Name, _step.VisibleElementsCameraFitting.Min.UnityValue.ToUnityVector3().ToString(), _step.VisibleElementsCameraFitting.Max.UnityValue.ToUnityVector3().ToString());
				targetDistance = _focusPointDistance * ScaleCameraDistanceToFitWithUI();
				_maxZoomOutDistance = 2f * targetDistance;
			}

			_initialAngleCompensation = Quaternion.AngleAxis(hingesStepRotation.eulerAngles.z, hingesStepRotation * Vector3.forward);

			// The camera is never placed nearer than the step's own distance, but is pushed back
			// when the fitted distance is larger.
			float focusPointDistanceToUse = Mathf.Max(targetDistance, _focusPointDistance);
			if (firstStep)
			{
				transform.position = hingesStepPosition;
				transform.rotation = hingesStepRotation;
				_focusPoint = ComputeFocusPointPosition(transform.position, transform.rotation, _focusPointDistance);
				// Keeps the step's line of sight but slides the camera back along it, so the focus
				// point stays put and the distance becomes `focusPointDistanceToUse`.
				transform.position = _focusPoint - focusPointDistanceToUse * (_focusPoint - transform.position).normalized;
				_focusPoint = ComputeFocusPointPosition(transform.position, transform.rotation, focusPointDistanceToUse);
				StepFinished();
			}
			else
			{
				if (IsCurveTweenRunning)
				{
					EndTween(EndCurveTweenType.CURRENT, false);
				}

				float targetFromPointDistance = (transform.position - _focusPoint).magnitude;
				Vector3 focusPointToOldCam = ComputeFocusPointPosition(transform.position, transform.rotation, targetFromPointDistance);
				// The step camera's focus point at its authored distance; the target position is
				// then moved along the same view line to the fitted distance.
				Vector3 focusPointBackToStepCam = ComputeFocusPointPosition(hingesStepPosition, hingesStepRotation, _cameraInfo.Distance);

				hingesStepPosition = focusPointBackToStepCam - focusPointDistanceToUse * (focusPointBackToStepCam - hingesStepPosition).normalized;
				// The base class tween is started from the current view toward the step pose, with
				// both focus points passed in; its result is kept for `TweenedThisStep`.
				_tweenedThisStep = TweenAroundPoint(hingesStepPosition, hingesStepRotation, focusPointToOldCam, focusPointBackToStepCam);
			}

			_focusPointDistance = focusPointDistanceToUse;

			return focusPointDistanceToUse;
		}

		/// <summary>
		/// True when the step pose differs from the current transform by more than `EPSILON` in
		/// position, or the rotation differs at all.
		/// </summary>
		public bool WillMove(CameraInfo cameraInfo)
		{
			Quaternion hingesStepRotation = cameraInfo.Transformation.Rotation.UnityValue.ToUnityQuaternion() * Quaternion.AngleAxis(180f, Vector3.up);
			Vector3 hingesStepPosition = cameraInfo.Transformation.Position.UnityValue.ToUnityVector3();

			return (hingesStepPosition - this.transform.position).magnitude > EPSILON || hingesStepRotation != this.transform.rotation;
		}

		public bool WillMove(CameraInfo cameraInfoStep, CameraInfo cameraInfoOtherStep)
		{
			Quaternion hingesStepRotation = cameraInfoStep.Transformation.Rotation.UnityValue.ToUnityQuaternion() * Quaternion.AngleAxis(180f, Vector3.up);
			Vector3 hingesStepPosition = cameraInfoStep.Transformation.Position.UnityValue.ToUnityVector3();

			Quaternion hingesStepRotationB = cameraInfoOtherStep.Transformation.Rotation.UnityValue.ToUnityQuaternion() * Quaternion.AngleAxis(180f, Vector3.up);
			Vector3 hingesStepPositionB = cameraInfoOtherStep.Transformation.Position.UnityValue.ToUnityVector3();
			return (hingesStepPosition - hingesStepPositionB).magnitude > EPSILON || hingesStepRotation != hingesStepRotationB;
		}

		/// <summary>
		/// Coroutine form of `PlaceBiCamera` that waits for the tween to finish before rebuilding
		/// the pan bounds, so they are built around the final focus point.
		/// </summary>
		public IEnumerator SetBiCamera(CameraInfo cameraInfo, Step step, bool dontTween, bool changeFov = true)
		{
			bool firstStep = (_cameraInfo == null) || dontTween;

			PlaceBiCamera(cameraInfo, step, dontTween, changeFov);

			if (!firstStep)
				yield return new WaitUntil(() => !IsCurveTweenRunning);

			StepFinished();
		}

		public float GetOrbitSensitivity()
		{
			return orbitSensitivity;
		}

		private Vector3 ComputeFocusPointPosition(Vector3 cameraPosition, Quaternion cameraRotation, float cameraDistance)
		{
			return cameraPosition + (cameraRotation * Vector3.forward) * cameraDistance;
		}

		/// <summary>
		/// Builds the pan bounds around the model. If the focus point lies outside them, it
		/// switches to extended bounds that include it, so the first pan doesn't snap the view.
		/// </summary>
		private void StepFinished()
		{
			_modelBounds = _boundsTracker.GetBounds(boundsExtents);
			_currentBounds = _modelBounds;

			if (!_modelBounds.Contains(_focusPoint))
			{
				_extendedBounds = _boundsTracker.GetExtendedBoundsWithPoint(_focusPoint, boundsExtents);
				_currentBounds = _extendedBounds;
			}
		}

		private void PanCamera(InputManager.Zone zone, Vector2 delta)
		{
			if (!zone.HasFlag(InputManager.Zone.MAIN))
			{
				return;
			}

			if (onboarding.PanAllowed())
			{
				StopTween();

				// Rederives the focus point from the current pose, because zooming, orbiting or a
				// tween may have moved the camera since it was last stored.
				_focusPoint = ComputeFocusPointPosition(transform.position, transform.rotation, _focusPointDistance);

				// Scaled by distance so a swipe moves the view by a similar screen fraction at any
				// zoom. Example: delta (0.2, 0), sensitivity 0.1, distance 10 gives (−0.2, 0) in
				// world units along the camera's right axis.
				Vector2 panDelta = -delta * panSensitivity * _focusPointDistance;

				Vector3 clampedFocusPoint = _focusPoint;
				clampedFocusPoint += transform.right * panDelta.x;
				clampedFocusPoint += transform.up * panDelta.y;
				clampedFocusPoint = ClampFocusPointPosition(clampedFocusPoint);

				// The camera moves by the clamped offset, which keeps the focus distance and
				// orientation unchanged.
				transform.position += clampedFocusPoint - _focusPoint;
				_focusPoint = clampedFocusPoint;
			}
		}

		private Vector3 ClampFocusPointPosition(Vector3 position)
		{
			// Once the focus point is panned back inside the model bounds, the extended bounds are
			// dropped until the next `StepFinished`, so the user can't leave them again.
			if (_currentBounds == _extendedBounds && _modelBounds.Contains(position))
			{
				_currentBounds = _modelBounds;
			}

			if (!_currentBounds.Contains(position))
			{
				position = _currentBounds.ClosestPoint(position);
			}

			return position;
		}

		/// <summary>
		/// Gesture entry point; it always raises `CameraZoomEvent`.
		/// </summary>
		public void ZoomCamera(InputManager.Zone zone, float delta, Vector2 position)
		{
			ZoomCamera(zone, delta, position, true);
		}

		public void ZoomCamera(InputManager.Zone zone, float delta, Vector2 position, bool callEvent)
		{
			if (!zone.HasFlag(InputManager.Zone.MAIN))
			{
				return;
			}

			if (!onboarding.PinchAllowed())
				return;

			StopTween();

			_focusPoint = ComputeFocusPointPosition(transform.position, transform.rotation, _focusPointDistance);

			// A positive delta moves the camera forward, toward the focus point, before the
			// distance is clamped.
			Vector3 delta3 = transform.forward * delta * zoomSensitivity;
			Vector3 newCameraPosition = transform.position + delta3;

			// Example: zoom-out limit 20 and extra 0.5 give 20 / 1.5 × 0.5 ≈ 6.67. With a bounds
			// diagonal of 4 and zoom-in limit 5 (20), the closest distance is 6.67.
			float minDistFromZoomIn = Mathf.Min(_currentBounds.size.magnitude * zoomInLimit, _maxZoomOutDistance / (1f + zoomOutPercentageExtraFromFittingDistance) * (1f - zoomOutPercentageExtraFromFittingDistance));
			float maxDistFromZoomOut = _maxZoomOutDistance;

			if (minDistFromZoomIn > maxDistFromZoomOut)
			{
				minDistFromZoomIn = maxDistFromZoomOut;
			}

			float distance = Vector3.Distance(newCameraPosition, _focusPoint);
			distance = Mathf.Clamp(distance, minDistFromZoomIn, maxDistFromZoomOut);

			_focusPointDistance = distance;
			// Re-places the camera along its own view axis, so zooming never changes orientation.
			transform.position = _focusPoint - transform.forward * _focusPointDistance;

			// At either limit the camera doesn't drift toward the pinch position. Otherwise
			// `PanCamera` double-negates the offset, so the focus point moves toward the pinch
			// point, subject to onboarding and bounds.
			if (distance != minDistFromZoomIn && distance != maxDistFromZoomOut)
			{
				Vector2 panDelta = PixelsToScreenCenter(position) * -2 * Mathf.Abs(delta);
				PanCamera(InputManager.Zone.MAIN, panDelta);
			}

			if (callEvent)
			{
				CameraZoomEvent?.Invoke(delta);
			}
		}

		/// <summary>
		/// Maps a pixel position to −1..1 from the screen centre per axis. Example on 1920×1080:
		/// (1500, 270) gives (0.5625, −0.5).
		/// </summary>
		private Vector2 PixelsToScreenCenter(Vector2 position)
		{
			Vector2 newPosition = Vector2.zero;


			int width = Screen.width / 2;
			int height = Screen.height / 2;


			if (position.x > width)
			{
				newPosition.x = (position.x - width) / width;
			}
			else
			{
				newPosition.x = -(width - position.x) / width;
			}

			if (position.y > height)
			{
				newPosition.y = (position.y - height) / height;
			}
			else
			{
				newPosition.y = -(height - position.y) / height;
			}
			return newPosition;
		}

		public void OrbitCamera(InputManager.Zone zone, Vector3 delta)
		{
			OrbitCamera(zone, delta, true);
		}

		public void OrbitCamera(InputManager.Zone zone, Vector3 delta, bool callEvent)
		{
			if (!zone.HasFlag(InputManager.Zone.MAIN))
			{
				return;
			}

			if (!onboarding.DragHorizontallyAllowed())
			{
				// Onboarding may suppress each orbit axis separately by zeroing that delta
				// component.
				delta = new Vector3(0, delta.y, delta.z);
			}

			if (!onboarding.DragVerticallyAllowed())
			{
				delta = new Vector3(delta.x, 0, delta.z);
			}

			StopTween();

			_focusPoint = ComputeFocusPointPosition(transform.position, transform.rotation, _focusPointDistance);

			float orbitX = delta.x * orbitSensitivity;
			float orbitY = -delta.y * orbitSensitivity;

			// Horizontal orbit turns around the roll-compensated up axis through the focus point.
			transform.RotateAround(_focusPoint, _initialAngleCompensation * Vector3.up, orbitX);

			//currentAngle + minimumPitch <= pitch <= currentAngle + maximumPitch

			Vector3 focusPointToCamera = _focusPoint - transform.position;

			float currentAngle = Vector3.Angle(_initialAngleCompensation * Vector3.up, focusPointToCamera.normalized);
			// Keeps the angle between up and the camera-to-focus vector within 90 ± limit.
			// Example: limit 85, current 100, requested +80 gives 180, clamped to 175, so the
			// camera turns by 75 degrees.
			float orbitDelta = Mathf.Clamp(currentAngle + orbitY, 90 - orbitYawLimit, 90 + orbitYawLimit) - currentAngle;

			// Vertical orbit tilts around the camera's right axis after the horizontal turn, so
			// the pitch check uses the updated pose.
			transform.RotateAround(_focusPoint, transform.right, orbitDelta);

			if (callEvent)
			{
				CameraOrbitEvent?.Invoke(delta);
			}
		}

		private void DoubleTapResetCamera(InputManager.Zone zone, Vector2 pos)
		{
			ResetCamera(zone, pos);
		}

		public void ResetCamera(InputManager.Zone zone, Vector2 position, bool changeFov = true)
		{
			if (!zone.HasFlag(InputManager.Zone.MAIN))
				return;

			StartCoroutine(AnimateCameraBackToStart(changeFov));
		}

		/// <summary>
		/// All input zones are locked while the camera tweens back to the step pose, so no gesture
		/// interrupts the tween.
		/// </summary>
		private IEnumerator AnimateCameraBackToStart(bool changeFov)
		{
			InputManager.Instance.SetLockedZones(InputManager.Zone.ALL);
			yield return this.StartCoroutine(SetBiCamera(_cameraInfo, _step, dontTween: false, changeFov));
			InputManager.Instance.SetLockedZones(InputManager.Zone.NONE);
		}

		private float ScaleCameraDistanceToFitWithUI()
		{
			float heightScaled = DbixApplication.Instance.DbixUI.BottomAreaSize.y * InputManager.Instance.RestrictedAreaScale.y;
			float h = ((DbixApplication.Instance.DbixUI.StepPanelUI.transform.localScale.y) * 0f);

			// Factor of at least 1 that enlarges distances to leave room for the bottom UI area.
			// Example: scaled area height 100 on a 1000 px screen gives (1000 + 200) / 1000 = 1.2.
			return (Screen.height + 2f * Mathf.Max(h, heightScaled)) / Screen.height;
		}

		/// <summary>
		/// Measures a camera-aligned cube (eight corners, ±2 along each camera axis) around the box
		/// centre from the step pose. It then scales the current focus distance by its screen span
		/// per axis and returns the larger value.
		/// </summary>
		private float GetMinimumFittingDistance(Vector3 center, Quaternion stepCameraRotation, Vector3 stepCameraPosition) {

			Quaternion initialRotation = transform.rotation;
			Vector3 initialPosition = transform.position;

			// The camera component sits on this transform, so moving it temporarily makes
			// `WorldToScreenPoint` project from the step pose.
			transform.position = stepCameraPosition;
			transform.rotation = stepCameraRotation;

			var cameraRotX = stepCameraRotation * new Vector3(1f, 0f, 0f);
			var cameraRotY = stepCameraRotation * new Vector3(0f, 1f, 0f);
			var cameraRotZ = stepCameraRotation * new Vector3(0f, 0f, 1f);

			Vector3[] corners = new Vector3[]
			{
				center + minimumExtentsForFittingSize*(cameraRotX + cameraRotY + cameraRotZ),
				center + minimumExtentsForFittingSize*(-cameraRotX - cameraRotY - cameraRotZ),
				center + minimumExtentsForFittingSize*(cameraRotX + cameraRotY - cameraRotZ),
				center + minimumExtentsForFittingSize*(cameraRotX - cameraRotY + cameraRotZ),
				center + minimumExtentsForFittingSize*(-cameraRotX + cameraRotY + cameraRotZ),
				center + minimumExtentsForFittingSize*(cameraRotX - cameraRotY - cameraRotZ),
				center + minimumExtentsForFittingSize*(-cameraRotX + cameraRotY - cameraRotZ),
				center + minimumExtentsForFittingSize*(-cameraRotX - cameraRotY + cameraRotZ),
			};

			Vector2[] corners2d = new Vector2[8];

			for (int i = 0; i < corners.Length; i++)
			{
				corners2d[i] = _camera.WorldToScreenPoint(corners[i]);
			}

			var wMin = Vector2.Min(Vector2.Min(Vector2.Min(corners2d[0], corners2d[1]), Vector2.Min(corners2d[2], corners2d[3])), Vector2.Min(Vector2.Min(corners2d[4], corners2d[5]), Vector2.Min(corners2d[6], corners2d[7])));
			var wMax = Vector2.Max(Vector2.Max(Vector2.Max(corners2d[0], corners2d[1]), Vector2.Max(corners2d[2], corners2d[3])), Vector2.Max(Vector2.Max(corners2d[4], corners2d[5]), Vector2.Max(corners2d[6], corners2d[7])));

			transform.position = initialPosition;
			transform.rotation = initialRotation;

			// Screen fraction times current distance; e.g. a 500 px span on a 1000 px wide screen
			// at distance 10 gives 5.
			var finalDistanceW = _focusPointDistance * Mathf.Abs(wMax.x - wMin.x) / Screen.width;
			var finalDistanceH = _focusPointDistance * Mathf.Abs(wMax.y - wMin.y) / Screen.height * ScaleCameraDistanceToFitWithUI();

			transform.position = initialPosition;
			transform.rotation = initialRotation;

			return Mathf.Max(finalDistanceW, finalDistanceH) * (1 + zoomOutBoundBufferPercent);
		}

		/// <summary>
		/// Projects the two corners of the step's fitting box from the step pose and turns their
		/// screen spans into a distance. It returns this or the minimum-cube distance, whichever is
		/// larger.
		/// </summary>
		private float GetFittingDistance(Box box, Quaternion stepCameraRotation, Vector3 stepCameraPosition)
		{

			Quaternion initialRotation = transform.rotation;
			Vector3 initialPosition = transform.position;

			transform.position = stepCameraPosition;
			transform.rotation = stepCameraRotation;
			// Leaves `_focusPoint` set to the step camera's focus point at the current distance;
			// callers rely on or recompute it afterwards.
			_focusPoint = ComputeFocusPointPosition(transform.position, transform.rotation, _focusPointDistance);
			transform.position = _focusPoint - _focusPointDistance * (_focusPoint - transform.position).normalized;

			Vector3 wMin = box.Min.UnityValue.ToUnityVector3();
			Vector3 wMax = box.Max.UnityValue.ToUnityVector3();


			// A box with both corners at the origin counts as missing, so 0 is returned and
			// `PlaceBiCamera` falls back to the step distance.
			if (wMin == Vector3.zero && wMax == Vector3.zero)
			{
				transform.position = initialPosition;
				transform.rotation = initialRotation;
				return 0f;
			}

			
			var wMin2 = _camera.WorldToScreenPoint(wMin);
			var wMax2 = _camera.WorldToScreenPoint(wMax);

			var finalDistanceW = _focusPointDistance * Mathf.Abs(wMax2.x - wMin2.x) / Screen.width;
			// Example: a 300 px height span on an 800 px screen at distance 10 gives 3.75. The UI
			// factor 1.2 makes 4.5; with a width result of 5, the larger one × 1.1 gives 5.5.
			var finalDistanceH = _focusPointDistance * Mathf.Abs(wMax2.y - wMin2.y) / Screen.height * ScaleCameraDistanceToFitWithUI();
			var finalDistanceZoomOut = Mathf.Max(finalDistanceW, finalDistanceH) * (1 + zoomOutBoundBufferPercent);

			transform.position = initialPosition;
			transform.rotation = initialRotation;

			return Mathf.Max(finalDistanceZoomOut, GetMinimumFittingDistance(wMin + (wMax - wMin) / 2, stepCameraRotation, stepCameraPosition));
		}

#endregion

		/// <summary>
		/// Ending a tween early leaves the camera mid-turn, so the roll compensation is retaken
		/// from the current pose to keep orbiting level with it.
		/// </summary>
		public void StopTween(EndCurveTweenType endCurveTweenType = EndCurveTweenType.CURRENT)
		{
			if (IsCurveTweenRunning)
			{
				EndTween(endCurveTweenType, false);
				_initialAngleCompensation = Quaternion.AngleAxis(transform.eulerAngles.z, transform.rotation * Vector3.forward);
			}
		}
		/// <summary>
		/// Editor-only view of the fitting box corners (red/magenta) and the minimum-fit cube
		/// corners (green), oriented with the camera's current rotation; the previous gizmo colour
		/// is restored at the end.
		/// </summary>
		private void OnDrawGizmos()
		{
			if (_step != null && Camera != null) 
			{
				var m = Gizmos.color;

				Gizmos.color = Color.red;

				var fitting = _step.SubBuildElementsCameraFitting;

				var subBuildElementsMinDebug = fitting.Min.UnityValue.ToUnityVector3();
				var subBuildElementsMaxDebug = fitting.Max.UnityValue.ToUnityVector3();

				Gizmos.DrawSphere(subBuildElementsMinDebug, 0.25f);
				Gizmos.color = Color.magenta;
				Gizmos.DrawSphere(subBuildElementsMaxDebug, 0.25f);

				var diffInHinges = subBuildElementsMaxDebug - subBuildElementsMinDebug;
				var midInHinges = subBuildElementsMinDebug + (diffInHinges) / 2;

				var camRotX = Camera.transform.rotation * new Vector3(1f, 0f, 0f);
				var camRotY = Camera.transform.rotation * new Vector3(0f, 1f, 0f);
				var camRotZ = Camera.transform.rotation * new Vector3(0f, 0f, 1f);

				//Camera fitting
				var wCenter0 = (midInHinges + minimumExtentsForFittingSize * (camRotX + camRotY + camRotZ));
				var wCenter1 = (midInHinges + minimumExtentsForFittingSize * (-camRotX - camRotY - camRotZ));
				var wCenter2 = (midInHinges + minimumExtentsForFittingSize * (camRotX + camRotY - camRotZ));
				var wCenter3 = (midInHinges + minimumExtentsForFittingSize * (camRotX - camRotY + camRotZ));
				var wCenter4 = (midInHinges + minimumExtentsForFittingSize * (-camRotX + camRotY + camRotZ));
				var wCenter5 = (midInHinges + minimumExtentsForFittingSize * (camRotX - camRotY - camRotZ));
				var wCenter6 = (midInHinges + minimumExtentsForFittingSize * (-camRotX + camRotY - camRotZ));
				var wCenter7 = (midInHinges + minimumExtentsForFittingSize * (-camRotX - camRotY + camRotZ));
				Gizmos.color = Color.green;
				Gizmos.DrawSphere(wCenter0, 0.25f);
				Gizmos.DrawSphere(wCenter1, 0.25f);
				Gizmos.DrawSphere(wCenter2, 0.25f);
				Gizmos.DrawSphere(wCenter3, 0.25f);
				Gizmos.DrawSphere(wCenter4, 0.25f);
				Gizmos.DrawSphere(wCenter5, 0.25f);
				Gizmos.DrawSphere(wCenter6, 0.25f);
				Gizmos.DrawSphere(wCenter7, 0.25f);

				Gizmos.color = m;
			}
		}
	}
}
