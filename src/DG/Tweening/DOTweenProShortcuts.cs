/*
 * Adds DOSpiral extension methods for Transform and Rigidbody. Each one builds a Vector3 tween
 * through SpiralPlugin and passes the axis as the tween's end value. It then copies the spiral
 * settings (mode, speed, frequency, depth, snapping) into the tween's plug options before
 * returning it.
 */
using UnityEngine;

using DG.Tweening.Core;
using DG.Tweening.Plugins;

namespace DG.Tweening
{
    public static class DOTweenProShortcuts
    {
        /// <summary>
        /// Creates a SpiralPlugin instance when the class is first used, before any DOSpiral call
        /// runs; the instance is not kept, and the tweens get their plugin from SpiralPlugin.Get().
        /// </summary>
        static DOTweenProShortcuts()
        {
            new SpiralPlugin();
        }

        public static Tweener DOSpiral(this Transform target, float duration, Vector3? axis = null, SpiralMode mode = SpiralMode.Expand, float speed = 1f, float frequency = 10f, float depth = 0f, bool snapping = false)
        {
            // A speed of zero, or close enough for Mathf.Approximately, is replaced by 1.
            if (Mathf.Approximately(speed, 0f)) { speed = 1f; }
            // A null or zero axis falls back to Vector3.forward, so axis.Value below always has a
            // value.
            if (axis == null || axis == Vector3.zero) { axis = Vector3.forward; }

            // Reads and writes localPosition, so the motion is relative to the parent transform.
            TweenerCore<Vector3, Vector3, SpiralOptions> tween = DOTween.To(SpiralPlugin.Get(), () => target.localPosition, x => target.localPosition = x, axis.Value, duration)
                .SetTarget(target);

            tween.plugOptions.mode = mode;
            tween.plugOptions.speed = speed;
            tween.plugOptions.frequency = frequency;
            tween.plugOptions.depth = depth;
            tween.plugOptions.snapping = snapping;
            return tween;
        }

        public static Tweener DOSpiral(this Rigidbody target, float duration, Vector3? axis = null, SpiralMode mode = SpiralMode.Expand, float speed = 1f, float frequency = 10f, float depth = 0f, bool snapping = false)
        {
            if (Mathf.Approximately(speed, 0f)) { speed = 1f; }
            if (axis == null || axis == Vector3.zero) { axis = Vector3.forward; }

            // Reads the world position and writes through Rigidbody.MovePosition instead of
            // setting the transform.
            TweenerCore<Vector3, Vector3, SpiralOptions> tween = DOTween.To(SpiralPlugin.Get(), () => target.position, target.MovePosition, axis.Value, duration)
                .SetTarget(target);

            tween.plugOptions.mode = mode;
            tween.plugOptions.speed = speed;
            tween.plugOptions.frequency = frequency;
            tween.plugOptions.depth = depth;
            tween.plugOptions.snapping = snapping;
            return tween;
        }
    }
}
