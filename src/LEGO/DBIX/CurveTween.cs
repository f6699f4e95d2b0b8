using System.Collections;
using UnityEngine;

namespace LEGO.DBIX
{
	/// <summary>
	/// Base for components that move their own transform over frames, along an animation curve and
	/// in game time. One tween runs at a time; starting another ends the running one where it is.
	/// </summary>
	public class CurveTween : MonoBehaviour
	{
		/// <summary>
		/// Distances below this count as no movement.
		/// </summary>
		public const float EPSILON = 0.0001f;

#region Fields

		[Space]
		[Header("Tween Settings")]
		[SerializeField]
		protected float tweenDuration = 1f;

		/// <summary>
		/// Maps the elapsed fraction of the duration to the fraction of the way travelled; an empty
		/// curve is a straight ramp.
		/// </summary>
		[SerializeField]
		protected AnimationCurve tweenCurve;

		private Coroutine _tweenCoroutine;

#endregion

		public bool IsCurveTweenRunning { get; private set; }

		protected virtual void Awake()
		{
			IsCurveTweenRunning = false;
		}

		/// <summary>
		/// Moves the transform to the target pose while turning about a point that itself travels
		/// from startPoint to targetPoint, so the view stays on that point on the way. The offset
		/// from the point is blended in the transform's own frame. Returns false, with the
		/// transform set to the target, when it is already there and no tween is needed.
		/// </summary>
		public bool TweenAroundPoint(Vector3 targetPosition, Quaternion targetRotation, Vector3 startPoint, Vector3 targetPoint)
		{
			EndTween(EndCurveTweenType.CURRENT, false);

			if ((targetPosition - transform.position).magnitude <= EPSILON && targetRotation == transform.rotation)
			{
				transform.position = targetPosition;
				transform.rotation = targetRotation;
				return false;
			}

			IsCurveTweenRunning = true;
			_tweenCoroutine = StartCoroutine(TweenAroundPointCoroutine(targetPosition, targetRotation, startPoint, targetPoint));
			return true;
		}

		/// <summary>
		/// Stops the running tween, leaving the transform where the tween has brought it (CURRENT,
		/// the only end type). No completion callback is held, so callOnComplete changes nothing.
		/// </summary>
		public void EndTween(EndCurveTweenType endType, bool callOnComplete)
		{
			if (_tweenCoroutine != null)
			{
				StopCoroutine(_tweenCoroutine);
				_tweenCoroutine = null;
			}

			IsCurveTweenRunning = false;
		}

		private IEnumerator TweenAroundPointCoroutine(Vector3 targetPosition, Quaternion targetRotation, Vector3 startPoint, Vector3 targetPoint)
		{
			Vector3 startPosition = transform.position;
			Quaternion startRotation = transform.rotation;

			Vector3 startOffset = Quaternion.Inverse(startRotation) * (startPosition - startPoint);
			Vector3 targetOffset = Quaternion.Inverse(targetRotation) * (targetPosition - targetPoint);

			float elapsed = 0f;
			while (elapsed < tweenDuration)
			{
				yield return null;

				elapsed += Time.deltaTime;
				float t = tweenCurve.Evaluate(Mathf.Clamp01(elapsed / tweenDuration));

				Quaternion rotation = Quaternion.Lerp(startRotation, targetRotation, t);
				Vector3 point = Vector3.Lerp(startPoint, targetPoint, t);
				transform.rotation = rotation;
				transform.position = point + rotation * Vector3.Lerp(startOffset, targetOffset, t);
			}

			// The curve need not end exactly at 1, so the target pose is written at the end.
			transform.position = targetPosition;
			transform.rotation = targetRotation;

			_tweenCoroutine = null;
			IsCurveTweenRunning = false;
		}
	}
}
