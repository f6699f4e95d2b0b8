// Stand-in for DOTween Pro's spiral plugin (DG.Tweening.Plugins): moves a position on a spiral about an axis.
using System;
using UnityEngine;
using DG.Tweening.Plugins.Core;

namespace DG.Tweening
{
    public enum SpiralMode
    {
        Expand,
        ExpandThenContract
    }
}

namespace DG.Tweening.Plugins
{
    public struct SpiralOptions
    {
        public SpiralMode mode;
        public float speed;
        public float frequency;
        public float depth;
        public bool snapping;
    }

    // The end value is the spiral's axis. From the start position the point circles the axis at `frequency` radians a
    // second while its distance from the axis grows by `speed` units a second (ExpandThenContract: shrinks back to
    // zero over the second half) and it moves `depth` units a second along the axis; `snapping` rounds to whole units.
    public class SpiralPlugin : ABSTweenPlugin<Vector3, Vector3, SpiralOptions>
    {
        private static SpiralPlugin instance;

        public static SpiralPlugin Get()
        {
            return instance ??= new SpiralPlugin();
        }

        internal override Vector3 Evaluate(SpiralOptions options, Vector3 start, Vector3 axis, float elapsed, float duration)
        {
            Vector3 dir = axis.normalized;
            Vector3 side = Cross(dir, MathF.Abs(dir.y) < 0.99f ? Vector3.up : Vector3.right).normalized;
            Vector3 side2 = Cross(dir, side);
            bool contracting = options.mode == SpiralMode.ExpandThenContract && elapsed > duration * 0.5f;
            float radius = options.speed * (contracting ? duration - elapsed : elapsed);
            float angle = options.frequency * elapsed;
            Vector3 p = start + (side * MathF.Cos(angle) + side2 * MathF.Sin(angle)) * radius + dir * (options.depth * elapsed);
            if (options.snapping)
            {
                p = new Vector3(MathF.Round(p.x), MathF.Round(p.y), MathF.Round(p.z));
            }
            return p;
        }

        private static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }
    }
}
