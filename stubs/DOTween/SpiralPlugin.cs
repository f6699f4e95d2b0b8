// Stand-in for DOTween Pro's spiral plugin (DG.Tweening.Plugins): moves a position on a spiral about an axis.
using System;
using UnityEngine;
using DG.Tweening.Plugins.Core;

namespace DG.Tweening
{
    public enum SpiralMode
    {
        Expand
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
    // second while its distance from the axis grows by `speed` units a second and it moves `depth` units a second
    // along the axis; `snapping` rounds to whole units.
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
            Vector3 side = Vector3.Cross(dir, MathF.Abs(dir.y) < 0.99f ? Vector3.up : Vector3.right).normalized;
            Vector3 side2 = Vector3.Cross(dir, side);
            float radius = options.speed * elapsed;
            float angle = options.frequency * elapsed;
            Vector3 p = start + (side * MathF.Cos(angle) + side2 * MathF.Sin(angle)) * radius + dir * (options.depth * elapsed);
            if (options.snapping)
            {
                p = new Vector3(MathF.Round(p.x), MathF.Round(p.y), MathF.Round(p.z));
            }
            return p;
        }
    }
}
