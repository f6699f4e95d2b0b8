/*
 * Plays the bag-opening sequence on the step camera. ShowBag saves the camera projection, field of
 * view and light intensity before overriding them, textures the bag with its number, colors its
 * contents and subscribes to touch exits. A touch lifting in the MAIN zone starts
 * ExplodeBagCoroutine, which animates the bag out, swaps to the effect object and then calls Done.
 * Done restores the camera, reports progress, raises OpenBagFinishedEvent and hides the bag, which
 * also unsubscribes from touch input.
 */
using System.Collections;
using UnityEngine;

namespace LEGO.DBIX
{
	public class OpenBag : MonoBehaviour
	{
		[SerializeField] private OpenBagData 		openBagData;
		[SerializeField] private Material			originalMaterial;
		[SerializeField] private bool				ortographicCamera;
		[SerializeField] private float				cameraFOV				= 60;
		[SerializeField] private float				lightIntensity			= 0.5f;

		public delegate void						OpenBagFinished();

		private float								originalCameraFOV;
		private float								originalCameraLightIntensity;
		private bool								originalOrtographicSetting;
		private Animator							bagOpenAnimator;
		private Coroutine							explodeBagCoroutine;
		/// <summary>
		/// Set by ShowBag and cleared in the next Update, so a touch exit arriving in the same
		/// frame as ShowBag does not start the explosion.
		/// </summary>
		private bool								ignoreTouchOneFrame;
		/// <summary>
		/// Makes ResetCameraSettings restore the camera once per ShowBag, and never before any
		/// values have been saved.
		/// </summary>
		private bool								resetCamera;
		private int									bagNumber;
		private Light								cameraLight;
		private Material							bagMaterial;

		#region Events

		public event OpenBagFinished				OpenBagFinishedEvent;

		#endregion

		private void Awake()
		{
			bagOpenAnimator 						= openBagData.bagOpenInstance.GetComponentInChildren<Animator>();
			openBagData.bagOpenInstance.SetActive( 	false );
			openBagData.bagOpenFXInstance.SetActive( false );
			cameraLight								= openBagData.bagCameraLink.stepCamera.GetComponentInChildren<Light>( true );
		}

		public void ShowBag(int bagNumber)
		{
			// The originals are read on every call, so they hold whatever the camera has at that
			// moment.
			originalCameraFOV						= openBagData.bagCameraLink.stepCamera.fieldOfView;
			originalCameraLightIntensity			= cameraLight.intensity;
			originalOrtographicSetting				= openBagData.bagCameraLink.stepCamera.orthographic;
			openBagData.bagCameraLink.stepCamera.orthographic = ortographicCamera;
			cameraLight.intensity					= lightIntensity;
			openBagData.bagCameraLink.stepCamera.fieldOfView = cameraFOV;

			resetCamera								= true;

			// Works on a copy so that the number texture does not change the shared material. Each
			// call makes a new Material and destroys the one made by the call before.
			if( bagMaterial != null )
				Destroy( bagMaterial );
			Material mat							= new Material( originalMaterial.shader );
			mat.CopyPropertiesFromMaterial( originalMaterial );
			mat.mainTexture							= openBagData.bagNumberGeneratorLink.bagNumberGenerator.GenerateNumber( bagNumber );
			openBagData.bagRenderer.material		= mat;
			bagMaterial								= mat;

			this.bagNumber							= bagNumber;

			this.gameObject.SetActive( true );
			openBagData.bagOpenInstance.SetActive( true );

			explodeBagCoroutine						= null;

			InputManager.Instance.AnyTouchExitRecognized						+= AnyTouchExit;
			ignoreTouchOneFrame						= true;

			// The bag number is cast to uint for the brick coloring.
			openBagData.colorBagContents.ColorBricks( ( uint )bagNumber );
		}

		public void ResetCameraSettings()
		{
			if( resetCamera )
			{
				resetCamera							= false;
				openBagData.bagCameraLink.stepCamera.orthographic = originalOrtographicSetting;
				cameraLight.intensity				= originalCameraLightIntensity;
				openBagData.bagCameraLink.stepCamera.fieldOfView = originalCameraFOV;
			}
		}

		private void Update()
		{
			ignoreTouchOneFrame						= false;
		}

		private void Done()
		{
			ResetCameraSettings();

			// Progress is recorded only when OpenBagFinishedEvent has subscribers.
			if (OpenBagFinishedEvent != null)
			{
				DbixApplication.Instance.BiProgressTracker.BagOpened(bagNumber);
				OpenBagFinishedEvent();
			}

			HideBag();
        }

		public void HideBag()
		{
            explodeBagCoroutine						= null;
			openBagData.bagOpenInstance.SetActive( false );
			openBagData.bagOpenFXInstance.SetActive( false );
			this.gameObject.SetActive( false );

			InputManager.Instance.AnyTouchExitRecognized						-= AnyTouchExit;
		}

		private void AnyTouchExit(InputManager.Zone zone, Vector2 position)
		{
			// Touches that resolve to any other zone, including NONE from a locked or uncovered
			// area, are ignored.
			if(!zone.HasFlag(InputManager.Zone.MAIN))
				return;

			// After the coroutine clears its handle, the bag instance is inactive, so the
			// activeInHierarchy check keeps a second touch from restarting it.
			if(!ignoreTouchOneFrame && isActiveAndEnabled && openBagData.bagOpenInstance.activeInHierarchy && (explodeBagCoroutine == null))
			{
				explodeBagCoroutine					= StartCoroutine( ExplodeBagCoroutine() );
			}
		}

		private int BagOutTrigger = Animator.StringToHash("BagOpeningOut");
		
		/// <summary>
		/// The effect appears 0.4 seconds after the trigger, and Done follows 1 second later.
		/// </summary>
		private IEnumerator ExplodeBagCoroutine()
		{
			DbixApplication.Instance.AudioManager.PlayBagTapSound();
			bagOpenAnimator.SetTrigger( BagOutTrigger );
			yield return new WaitForSeconds( 0.4f );
			openBagData.bagOpenFXInstance.SetActive( true );
			explodeBagCoroutine						= null;
			openBagData.bagOpenInstance.SetActive( false );
			yield return new WaitForSeconds( 1.0f );
			Done();
		}
	}
}
