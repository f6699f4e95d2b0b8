/*
 * Brick shown in the EOP view: it holds the brick data, counter text, camera and onboarding passed
 * to Setup. While it is pressed and onboarding allows dragging in both directions, fullscreen
 * swipes rotate it. It can animate back to the rotation saved by Initialize. Pointer down
 * subscribes Rotate to the InputManager swipe event and pointer up unsubscribes it, except for
 * sticker bricks. Setup must run before Initialize and before pointer events, as both use the
 * fields it sets.
 */
using System.Collections;
using LEGO.DBIX.Core.Data;
using LEGO.DBIX.Model;
using LEGO.DBIX.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace LEGO.DBIX.UI.EOP
{
	public class StepBrickEop : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		#region Variables

		public StepBrick StepBrick { get; private set; }
		public TextMeshPro CounterText { get; private set; }

		[System.NonSerialized] public Collider myCollider;
		[System.NonSerialized] public EopStickerLayer eopStickerLayer;

		/// <summary>
		/// Degrees of rotation per unit of swipe delta; a delta of 0.1 turns the brick 5 degrees.
		/// </summary>
		private float orbitSensitivity = 50;
		private EopCamera eopCamera;

		private Onboarding onboarding;
		#endregion

		#region Misc Methods

		public void Setup(StepBrick brick, EopCamera camera, TextMeshPro counter, Onboarding onboarding)
		{
			StepBrick = brick;
			CounterText = counter;
			eopCamera = camera;
			this.onboarding = onboarding;
		}

		public void Initialize()
		{
			StepBrick.CalculateBounds();

			initialRotation = transform.rotation;
		}

		/// <summary>
		/// Subscribes only when registering while onboarding allows both drag directions; every
		/// other case unsubscribes, which does nothing if Rotate was not subscribed.
		/// </summary>
		private void RegisterGestures(bool register)
		{
			if (register && onboarding.DragHorizontallyAllowed() && onboarding.DragVerticallyAllowed())
				InputManager.Instance.FullscreenSwipeGestureRecognized += Rotate;
			else
				InputManager.Instance.FullscreenSwipeGestureRecognized -= Rotate;
		}

		/// <summary>
		/// Ignores swipes outside the EOP zone. prevRotation is refreshed after a kept yaw, so a
		/// rejected pitch undoes only the pitch.
		/// </summary>
		public void Rotate(InputManager.Zone zone, Vector3 delta)
		{
			if(!zone.HasFlag(InputManager.Zone.EOP))
				return;
			
			var prevRotation = transform.rotation;
			
			// Rotate around up vector of camera and object
			transform.Rotate(Vector3.up, -delta.x * orbitSensitivity, Space.World);

			// revert rotation if object is upside-down
			if (Vector3.Angle(eopCamera.transform.up, transform.up) >= 90)
				transform.rotation = prevRotation;
			else
				prevRotation = transform.rotation;

			// Rotate around right vector of camera, depending on the current rotation of the object
			transform.Rotate(Vector3.right, delta.y * orbitSensitivity, Space.World);

			// revert rotation if object is upside-down
			if(Vector3.Angle(eopCamera.transform.up, transform.up) >= 90)
				transform.rotation = prevRotation;
		}

		private Coroutine rotationCoroutine;

		/// <summary>
		/// When active, at most one reset coroutine runs, and calls during a running reset are
		/// ignored. When inactive, it snaps straight to initialRotation, since a coroutine cannot
		/// start on an inactive object. With animated false, the 0 duration makes deltaTime/0
		/// infinite, which clamps to 1, so the reset ends after one frame.
		/// </summary>
		public void ResetRotation(bool animated = true)
		{
			float duration = (animated ? 0.4f : 0);
			if (gameObject.activeInHierarchy)
			{
				if (rotationCoroutine == null)
					rotationCoroutine = StartCoroutine(ResetAnimated(duration));
			}
			else
			{
				transform.rotation = initialRotation;
			}
		}

		public void SetStickerLayer(bool on)
		{
			if (eopStickerLayer != null)
			{
				eopStickerLayer.gameObject.SetActive(on);
			}
		}


		public void SetCounter(bool on)
		{
			CounterText.gameObject.SetActive(on);
		}

		public void SetVisible(bool visible)
		{
			SetCounter(visible);
			gameObject.SetActive(visible);
			// Hiding stops a running reset, so a later reset may start again.
			if (!visible)
				rotationCoroutine = null;
		}
		
		/// <summary>
		/// Captured by Initialize; ResetRotation returns the brick to it.
		/// </summary>
		private Quaternion initialRotation;

		/// <summary>
		/// relative is the world-space rotation that takes the current rotation to initialRotation.
		/// Each frame rotates by the share of its angle gained since the last frame, so the pieces
		/// add up to the full angle at progress 1. E.g. a 90-degree gap over 0.4 s with 0.1 s
		/// frames turns 22.5 degrees per frame.
		/// </summary>
		private IEnumerator ResetAnimated(float duration)
		{
			float progress = 0.0f;
			float lastProgress = 0.0f;

			Quaternion relative = initialRotation * Quaternion.Inverse(transform.rotation);

			while (progress != 1.0f)
			{
				// Yields before each step, so every step uses a real frame's deltaTime, and the
				// loop ends exactly when progress clamps to 1.
				yield return null;
				progress += Time.deltaTime / duration;
				progress = Mathf.Clamp01(progress);
				relative.ToAngleAxis(out float angle, out Vector3 axis);
				transform.Rotate(axis, angle * (progress - lastProgress), Space.World);
				lastProgress = progress;
			}

			// Clearing the handle lets ResetRotation start another reset.
			rotationCoroutine = null;
		}
		#endregion

		#region Input Methods

		/// <summary>
		/// Sticker bricks never subscribe to swipe rotation.
		/// </summary>
		public void OnPointerDown(PointerEventData eventData)
		{
			if(!StepBrick.Brick.IsStickerBrick())
				RegisterGestures(true);
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			if(!StepBrick.Brick.IsStickerBrick())
				RegisterGestures(false);
		}
		#endregion

		#region Helper methods

		/// <summary>
		/// Editor gizmo: recalculates the brick bounds on each draw, outlines them in red and
		/// restores the previous gizmo color.
		/// </summary>
		private void OnDrawGizmos()
		{
			if (StepBrick != null)
			{
				StepBrick.CalculateBounds();
				Color storedColor = Gizmos.color;
				Gizmos.color = Color.red;
				Gizmos.DrawWireCube(StepBrick.BrickBounds.center, StepBrick.BrickBounds.size);
				Gizmos.color = storedColor;
			}
		}
		#endregion
	}
}
