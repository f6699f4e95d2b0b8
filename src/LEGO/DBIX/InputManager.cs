/*
 * Sets up TouchKit recognizers for swipe, pan, pinch, any touch, tap, double tap and long press,
 * and re-raises each recognized gesture as a C# event tagged with the zone the touch falls in.
 * Some recognizers are bounded to a restricted area above the bottom UI band and others to the
 * whole screen. The zone comes from registered InputZone entries kept sorted by camera depth,
 * highest first: the first active camera whose pixel rect holds the point and whose zone is not
 * locked wins. Awake must run before AddInputZone, and Init builds every recognizer.
 * SetLockedZones stores the locked flags, notifies listeners and toggles raycast blocking on the
 * UI canvas groups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LEGO.DBIX.UI;

namespace LEGO.DBIX
{
	public class InputManager : MonoBehaviour
	{
		private TKPanRecognizer _swipeRecognizer;                           //Swipe gesture recognizer.
		private TKPanRecognizer _panRecognizer;                             //Pan gesture recognizer.
		private TKPinchRecognizer _pinchRecognizer;                         //Pinch gesture recognizer.
		private TKAnyTouchRecognizer _anyTouchRecognizer;                   //Any touch recognizer.
		private TKTapRecognizer _tapRecognizer;                             //Tap gesture recognizer.
		private TKTapRecognizer _doubleTapRecognizer;                       //Double tap gesture recognizer.
		private TKPanRecognizer _panFullRecognizer;                         //Full screen pan gesture recognizer
		private TKPinchRecognizer _pinchFullRecognizer;                     //Full screen pinch gesture recognizer
		private TKPanRecognizer _fullScreenSwipeRecognizer;                 //Full screen swipe gesture recognizer
		private TKLongPressRecognizer _longPressRecognizer;                 //Long press gesture recognizer
		/// <summary>
		/// Divisor for swipe and pan deltas, read once per Init; for example a 160 pixel move on a
		/// screen reported as 320 dpi is passed on as 0.5.
		/// </summary>
		private float _screenDpi;

		//inspector flags
		[SerializeField] [Range(0f, 1f)] private float swipeDistance = 0.1f;
		/// <summary>
		/// These three values are read only in Init: swipeDistance and panDistance go to the pan
		/// recognizer constructors, and pinchDistance goes to minimumScaleDistanceToRecognize. An
		/// inspector change therefore takes effect only on the next Init.
		/// </summary>
		[SerializeField] [Range(0f, 1f)] private float panDistance = 0.1f;
		[SerializeField] [Range(0f, 1f)] private float pinchDistance = 0.25f;

		/// <summary>
		/// Init reads the y scale of this group's transform to size the bottom band that is cut out
		/// of the restricted area.
		/// </summary>
		[SerializeField] private CanvasGroupSO restrictedAreaCanvas;
		/// <summary>
		/// SetLockedZones sets blocksRaycasts on each entry from the MAIN lock, and skips entries
		/// whose canvasGroup is null.
		/// </summary>
		[SerializeField] private CanvasGroupSO[] uiCanvasGroup;
		/// <summary>
		/// SetLockedZones uses this group without a null check and sets its blocksRaycasts from the
		/// EOP lock.
		/// </summary>
		[SerializeField] private CanvasGroup eopCanvasGroup;

		/// <summary>
		/// Set by the first Awake only, so any later InputManager leaves it pointing at the first
		/// one.
		/// </summary>
		public static InputManager Instance { get; private set; }
		
		/// <summary>
		/// Bit flags, so several zones can be locked at once, and GetInputCameraZone tests them
		/// with a bitwise AND; ALL is 3.
		/// </summary>
		[Flags]
		public enum Zone
		{
			NONE    = 0,
			MAIN    = 1 << 0,
			EOP     = 1 << 1,

			ALL = MAIN | EOP
		};

		/// <summary>
		/// Starts as NONE and changes only through SetLockedZones, which replaces the whole value.
		/// </summary>
		public Zone LockedZone { get; private set; }

		public CanvasGroupSO[] CanvasGroupUI { get { return uiCanvasGroup; } }
		public CanvasGroup CanvasGroupEOP { get { return eopCanvasGroup; } }
		/// <summary>
		/// Reads the canvas scale at call time, so it can differ from the scale Init used if the
		/// canvas has been rescaled since.
		/// </summary>
		public Vector3 RestrictedAreaScale { get { return restrictedAreaCanvas.canvasGroup.transform.localScale; } }

		/// <summary>
		/// Pairs a Zone with the camera whose pixelRect decides whether a touch lands in that zone.
		/// </summary>
		public class InputZone : IEquatable<InputZone>
		{
			public Zone zone { get; private set; }
			public Camera camera { get; private set; }

			public InputZone(Zone z, Camera cam)
			{
				zone	= z;
				camera	= cam;
			}


			/// <summary>
			/// Value equality on both fields lets List.Contains and Remove in AddInputZone and
			/// RemoveInputZone match a newly built InputZone holding the same zone and camera.
			/// </summary>
			public bool Equals(InputZone other)
			{
				if((zone == other.zone) && (camera == other.camera))
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Created in Awake and kept sorted by camera depth, highest first, after every add or
		/// remove, so GetInputCameraZone tests the topmost camera first.
		/// </summary>
		private List<InputZone> _inputZones;
		
		private TKRect _inputRestrictedArea; // Area in which the restriction are applied
        private TKRect _inputFullscreenArea; // Full screen area

		#region Events
		
        //Event delegates
		public delegate void SwipeGestureRecognizedHandler(Zone zone, Vector3 delta);
		public delegate void FullscreenSwipeGestureRecognizedHandler(Zone zone, Vector3 delta);
		public delegate void PanGestureRecognizedHandler(Zone zone, Vector2 delta);
		public delegate void FullscreenPanGestureRecognizedHandler(Zone zone, Vector2 delta);
		public delegate void FullscreenPanGestureEndedHandler(Zone zone);
		public delegate void PinchGestureRecognizedHandler(Zone zone, float delta, Vector2 position);
		public delegate void FullscreenPinchGestureRecognizedHandler(Zone zone, float delta);
		public delegate void FullscreenPinchGestureEndedHandler(Zone zone);
		public delegate void AnyTouchEnterRecognizedHandler(Zone zone, Vector2 position);
		public delegate void AnyTouchExitRecognizedHandler(Zone zone, Vector2 position);
		public delegate void TapRecognizedHandler(Zone zone, Vector2 position);
		public delegate void DoubleTapRecognizedHandler(Zone zone, Vector2 position);
		public delegate void LongPressRecognizedHandler(Zone zone, Vector2 position);
        public delegate void LockInputHandler(Zone zone);

        //Events
        public event SwipeGestureRecognizedHandler SwipeGestureRecognized;
		public event FullscreenSwipeGestureRecognizedHandler FullscreenSwipeGestureRecognized;
		public event PanGestureRecognizedHandler PanGestureRecognized;
		public event FullscreenPanGestureRecognizedHandler FullscreenPanGestureRecognized;
		public event FullscreenPanGestureEndedHandler FullscreenPanGestureEnded;
		public event PinchGestureRecognizedHandler PinchGestureRecognized;
		public event FullscreenPinchGestureRecognizedHandler FullscreenPinchGestureRecognized;
		public event FullscreenPinchGestureEndedHandler FullscreenPinchGestureEnded;
		public event AnyTouchEnterRecognizedHandler AnyTouchEnterRecognized;
		public event AnyTouchExitRecognizedHandler AnyTouchExitRecognized;
		public event TapRecognizedHandler TapRecognized;
		public event DoubleTapRecognizedHandler DoubleTapRecognized;
		public event LongPressRecognizedHandler LongPressRecognized;
		public event LockInputHandler OnLockInput;
		#endregion

        /// <summary>
        /// The zone list is created even when this instance does not become Instance.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            
            _inputZones = new List<InputZone>();
        }
        
	
		/// <summary>
		/// Clears every TouchKit recognizer and then registers ten new ones, so calling it again
		/// rebuilds them from the current screen size, DPI and inspector values. The restricted
		/// area is computed only when the application and its UI exist; otherwise it keeps its
		/// earlier value.
		/// </summary>
		public void Init()
		{
			// The full-screen area covers the screen in pixels, starting from the origin.
			_inputFullscreenArea = new TKRect(0.0f, 0.0f, Screen.width, Screen.height);
			if (DbixApplication.Instance != null && DbixApplication.Instance.DbixUI != null)
			{
				float canvasOffset = DbixApplication.Instance.DbixUI.BottomAreaSize.y;
				Vector2 pivotOffset = DbixApplication.Instance.DbixUI.BottomAreaPosition;
				float currentScaleFactor = restrictedAreaCanvas.canvasGroup.transform.localScale.y;

				// The rect is built from width, height and center, and leaves out a bottom band of
				// canvasOffset times scale plus pivotOffset.y. For example, on a 1080x1920 screen
				// with offset 200, scale 1.5 and pivot 0, the band is 300: height 1620 and center
				// y (1920+300)/2 = 1110, so the rect spans y 300 to 1920.
				_inputRestrictedArea = new TKRect(
					Screen.width,
					Screen.height - (((canvasOffset * currentScaleFactor) + pivotOffset.y)),
					new Vector2(Screen.width * 0.5f, (Screen.height + ((canvasOffset * currentScaleFactor) + pivotOffset.y)) * 0.5f)
				);
			}

			_screenDpi = Base.Utils.GetScreenDpi();

			TouchKit.removeAllGestureRecognizers();
			
			// One-finger drag inside the restricted area; OnSwipeRecognized scales it by DPI.
			_swipeRecognizer = new TKPanRecognizer(swipeDistance);
            _swipeRecognizer.boundaryFrame = _inputRestrictedArea;
			_swipeRecognizer.minimumNumberOfTouches = 1;
			_swipeRecognizer.maximumNumberOfTouches = 1;
			_swipeRecognizer.gestureRecognizedEvent += OnSwipeRecognized;
			TouchKit.addGestureRecognizer(_swipeRecognizer);

            // The same one-finger drag over the whole screen, so full-screen listeners also get
            // drags that start on the bottom band.
            _fullScreenSwipeRecognizer = new TKPanRecognizer(swipeDistance);
            _fullScreenSwipeRecognizer.boundaryFrame = _inputFullscreenArea;
            _fullScreenSwipeRecognizer.minimumNumberOfTouches = 1;
            _fullScreenSwipeRecognizer.maximumNumberOfTouches = 1;
            _fullScreenSwipeRecognizer.gestureRecognizedEvent += OnFullscreenSwipeRecognized;
            TouchKit.addGestureRecognizer(_fullScreenSwipeRecognizer);

            // Two-finger drag, limited to the restricted area.
            _panRecognizer = new TKPanRecognizer(panDistance);
            _panRecognizer.boundaryFrame = _inputRestrictedArea;
            _panRecognizer.minimumNumberOfTouches = 2;
			_panRecognizer.maximumNumberOfTouches = 2;
			_panRecognizer.gestureRecognizedEvent += OnPanRecognized;
			TouchKit.addGestureRecognizer(_panRecognizer);

            _panFullRecognizer = new TKPanRecognizer(panDistance);
            _panFullRecognizer.boundaryFrame = _inputFullscreenArea;
            _panFullRecognizer.minimumNumberOfTouches = 2;
			_panFullRecognizer.maximumNumberOfTouches = 2;
			_panFullRecognizer.gestureRecognizedEvent += OnFullscreenPanRecognized;
			// The complete event fires FullscreenPanGestureEnded so listeners can end a drag they
			// follow.
			_panFullRecognizer.gestureCompleteEvent += OnFullscreenPanEnded;
			TouchKit.addGestureRecognizer(_panFullRecognizer);

            _pinchRecognizer = new TKPinchRecognizer();

			//apply boundaries
			_pinchRecognizer.boundaryFrame = _inputRestrictedArea;

            // The recognizer fires only once the scale change passes pinchDistance.
            _pinchRecognizer.minimumScaleDistanceToRecognize = pinchDistance;
            _pinchRecognizer.gestureRecognizedEvent += OnPinchRecognized;
            TouchKit.addGestureRecognizer(_pinchRecognizer);

			// Empty Pinch gesture -> used just to track full screen pinch events
			_pinchFullRecognizer = new TKPinchRecognizer();
			_pinchFullRecognizer.boundaryFrame = _inputFullscreenArea;
			_pinchFullRecognizer.minimumScaleDistanceToRecognize = pinchDistance;
            _pinchFullRecognizer.gestureRecognizedEvent += OnFullscreenPinchRecognized;
            _pinchFullRecognizer.gestureCompleteEvent += OnFullscreenPinchEnded;
			TouchKit.addGestureRecognizer(_pinchFullRecognizer);

            // AnyTouch gesture
            _anyTouchRecognizer = new TKAnyTouchRecognizer(_inputFullscreenArea);
            _anyTouchRecognizer.onEnteredEvent += OnAnyTouchEnterRecognized;
            _anyTouchRecognizer.onExitedEvent += OnAnyTouchExitRecognized;
            TouchKit.addGestureRecognizer(_anyTouchRecognizer);

            // Single tap with one finger, anywhere on screen.
            _tapRecognizer = new TKTapRecognizer(0.25f, 0.25f);
			_tapRecognizer.boundaryFrame = _inputFullscreenArea;
            _tapRecognizer.numberOfTapsRequired = 1;
            _tapRecognizer.numberOfTouchesRequired = 1;
			_tapRecognizer.gestureRecognizedEvent += OnTapRecognized;
            TouchKit.addGestureRecognizer(_tapRecognizer);

            // Double tap with one finger, limited to the restricted area and using the
            // recognizer's default constructor.
            _doubleTapRecognizer = new TKTapRecognizer();
            _doubleTapRecognizer.boundaryFrame = _inputRestrictedArea;
            _doubleTapRecognizer.numberOfTapsRequired = 2;
            _doubleTapRecognizer.numberOfTouchesRequired = 1;
            _doubleTapRecognizer.gestureRecognizedEvent += OnDoubleTapRecognized;
			TouchKit.addGestureRecognizer(_doubleTapRecognizer);

			// One finger held for one second anywhere on screen.
			_longPressRecognizer = new TKLongPressRecognizer();
			_longPressRecognizer.boundaryFrame = _inputFullscreenArea;
			_longPressRecognizer.minimumPressDuration = 1.0f;
			_longPressRecognizer.requiredTouchesCount = 1;
			_longPressRecognizer.gestureRecognizedEvent += OnLongPressRecognized;
			TouchKit.addGestureRecognizer(_longPressRecognizer);

		}

        /// <summary>
        /// An equal pair already in the list is ignored. Zones whose cameras share a depth have no
        /// fixed order between them after the sort.
        /// </summary>
        public void AddInputZone(InputZone inputZone)
        {
            if(!_inputZones.Contains(inputZone))
            {
                _inputZones.Add(inputZone);
                _inputZones.Sort((x, y) => y.camera.depth.CompareTo(x.camera.depth));
            }
        }

        /// <summary>
        /// Does nothing if the pair is not registered.
        /// </summary>
        public void RemoveInputZone(InputZone inputZone)
        {
            if(_inputZones.Contains(inputZone))
            {
                _inputZones.Remove(inputZone);
                _inputZones.Sort((x, y) => y.camera.depth.CompareTo(x.camera.depth));
            }
        }

        /// <summary>
        /// The listener event fires before the canvas groups change. With MAIN locked the UI groups
        /// stop blocking raycasts, and with EOP locked the EOP group does; for example, ALL turns
        /// off both, and NONE turns both back on.
        /// </summary>
        public void SetLockedZones(Zone zone)
		{
            LockedZone = zone;
			OnLockInput?.Invoke(LockedZone);

			for (int i = 0; i < uiCanvasGroup.Length; i++)
			{
				if (uiCanvasGroup[i].canvasGroup != null)
				{
					uiCanvasGroup[i].canvasGroup.blocksRaycasts = !LockedZone.HasFlag(Zone.MAIN);
				}
			}

			eopCanvasGroup.blocksRaycasts = !LockedZone.HasFlag(Zone.EOP);
		}

        public void UnlockZone(Zone zone)
        {
        }

        /// <summary>
        /// Each handler raises its event only when it has subscribers, and first resolves the zone
        /// from the touch point. Swipe and pan deltas are divided by the screen DPI.
        /// </summary>
        private void OnSwipeRecognized(TKPanRecognizer gestureRecognizer)
		{
            if(SwipeGestureRecognized != null)
            {
				SwipeGestureRecognized(GetInputCameraZone(gestureRecognizer.touchLocation()), gestureRecognizer.deltaTranslation / _screenDpi);
			}				
        }

		private void OnFullscreenSwipeRecognized(TKPanRecognizer gestureRecognizer)
		{
			if(FullscreenSwipeGestureRecognized != null)
			{
				FullscreenSwipeGestureRecognized(GetInputCameraZone(gestureRecognizer.touchLocation()), gestureRecognizer.deltaTranslation / _screenDpi);
			}				
		}

        private void OnPanRecognized(TKPanRecognizer gestureRecognizer)
		{
            if(PanGestureRecognized != null)
            {
                PanGestureRecognized(GetInputCameraZone(gestureRecognizer.touchLocation()), gestureRecognizer.deltaTranslation / _screenDpi);
            }
        }

		private void OnFullscreenPanRecognized(TKPanRecognizer gestureRecognizer)
		{
			if(FullscreenPanGestureRecognized != null)
			{
				FullscreenPanGestureRecognized(GetInputCameraZone(gestureRecognizer.touchLocation()), gestureRecognizer.deltaTranslation / _screenDpi);
			}
		}

		private void OnFullscreenPanEnded(TKPanRecognizer gestureRecognizer)
		{
			if(FullscreenPanGestureEnded != null)
			{
				FullscreenPanGestureEnded(GetInputCameraZone(gestureRecognizer.touchLocation()));
			}
		}
		
		/// <summary>
		/// The pinch delta is passed unscaled, together with the touch point that is also used to
		/// find the zone.
		/// </summary>
		private void OnPinchRecognized(TKPinchRecognizer gestureRecognizer)
		{
            if(PinchGestureRecognized != null)
            {
                PinchGestureRecognized(GetInputCameraZone(gestureRecognizer.touchLocation()), gestureRecognizer.deltaScale, gestureRecognizer.touchLocation());
            }
        }

		private void OnFullscreenPinchRecognized(TKPinchRecognizer gestureRecognizer)
		{
			if(FullscreenPinchGestureRecognized != null)
			{
				FullscreenPinchGestureRecognized(GetInputCameraZone(gestureRecognizer.touchLocation()), gestureRecognizer.deltaScale);
			}
		}

		private void OnFullscreenPinchEnded(TKPinchRecognizer gestureRecognizer)
		{
			if(FullscreenPinchGestureEnded != null)
			{
				FullscreenPinchGestureEnded(GetInputCameraZone(gestureRecognizer.touchLocation()));
			}
		}

		private void OnAnyTouchEnterRecognized(TKAnyTouchRecognizer gestureRecognizer)
		{
			if (AnyTouchEnterRecognized != null)
			{
				Vector2 touchLocation = gestureRecognizer.touchLocation();
				AnyTouchEnterRecognized(GetInputCameraZone(touchLocation), touchLocation);
			}
		}

		/// <summary>
		/// Uses the recognizer's EndPoint rather than touchLocation, so the zone is where the touch
		/// lifted.
		/// </summary>
		private void OnAnyTouchExitRecognized(TKAnyTouchRecognizer gestureRecognizer)
		{
			if (AnyTouchExitRecognized != null)
			{
				Vector2 endPoint = gestureRecognizer.EndPoint;
				AnyTouchExitRecognized(GetInputCameraZone(endPoint), endPoint);
			}
		}

		private void OnTapRecognized(TKTapRecognizer gestureRecognizer)
		{
			if (TapRecognized != null)
			{
				Vector2 touchLocation = gestureRecognizer.touchLocation();
				TapRecognized(GetInputCameraZone(touchLocation), touchLocation);
			}
		}

        private void OnDoubleTapRecognized(TKTapRecognizer gestureRecognizer)
        {
            if(DoubleTapRecognized != null)
            {
				Vector2 touchLocation = gestureRecognizer.touchLocation();
				DoubleTapRecognized(GetInputCameraZone(touchLocation), touchLocation);
			}
        }
		
		private void OnLongPressRecognized(TKLongPressRecognizer gestureRecognizer)
		{
			if (LongPressRecognized != null)
			{
				Vector2 touchLocation = gestureRecognizer.touchLocation();
				LongPressRecognized(GetInputCameraZone(touchLocation), touchLocation);
			}
		}

		/// <summary>
		/// A locked zone does not stop the search; the loop falls through to lower cameras. For
		/// example, with EOP at depth 2 and MAIN at depth 0 both covering a point, the result is
		/// EOP, or MAIN when EOP is locked. Returns NONE when nothing matches, and events still
		/// fire with NONE.
		/// </summary>
		private Zone GetInputCameraZone(Vector2 position)
		{
			for (int i = 0; i < _inputZones.Count; i++)
			{
				// Inactive or disabled cameras are skipped, so their zones never match.
				if (_inputZones[i].camera.isActiveAndEnabled)
				{
					if (_inputZones[i].camera.pixelRect.Contains(position) && ((LockedZone & _inputZones[i].zone) == 0))
					{
						return _inputZones[i].zone;
					}
				}
			}

			return Zone.NONE;
		}

		/// <summary>
		/// Outlines the restricted area in blue, using its pixel values as world positions at z 0,
		/// then restores the previous gizmo color.
		/// </summary>
		void OnDrawGizmos()
		{
			Color c = Gizmos.color;
			Gizmos.color = Color.blue;
			Gizmos.DrawLine(new Vector3(_inputRestrictedArea.x, _inputRestrictedArea.y, 0), new Vector3(_inputRestrictedArea.x + _inputRestrictedArea.width, _inputRestrictedArea.y, 0));
			Gizmos.DrawLine(new Vector3(_inputRestrictedArea.x, _inputRestrictedArea.y, 0), new Vector3(_inputRestrictedArea.x, _inputRestrictedArea.y + _inputRestrictedArea.height, 0));
			Gizmos.DrawLine(new Vector3(_inputRestrictedArea.x, _inputRestrictedArea.y + _inputRestrictedArea.height, 0), new Vector3(_inputRestrictedArea.x + _inputRestrictedArea.width, _inputRestrictedArea.y + _inputRestrictedArea.height, 0));
			Gizmos.DrawLine(new Vector3(_inputRestrictedArea.x + _inputRestrictedArea.width, _inputRestrictedArea.y, 0), new Vector3(_inputRestrictedArea.x + _inputRestrictedArea.width, _inputRestrictedArea.y + _inputRestrictedArea.height, 0));
			Gizmos.color = c;
		}

	}
}
