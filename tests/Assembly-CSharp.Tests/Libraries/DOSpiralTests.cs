using System;
using DG.Tweening;
using UnityEngine;
using Xunit;

namespace AssemblyCSharp.Tests.Libraries
{
    public class DOSpiralTests : EngineTest
    {
        [Fact]
        public void MovesTheTargetOnASpiralAboutTheAxis()
        {
            var target = new GameObject("Spiral").transform;
            var start = new Vector3(1, 2, 3);
            target.localPosition = start;

            target.DOSpiral(1f, Vector3.up, SpiralMode.Expand, speed: 2f, frequency: 3f, depth: 0.5f);

            float lastElapsed = 0f, lastAngle = 0f;
            for (int i = 0; i < 40; i++)
            {
                EngineHost.Frame();
                Vector3 d = target.localPosition - start;
                // It climbs the axis at `depth` a second, moves away from it at `speed` a second...
                float elapsed = d.y / 0.5f;
                Assert.Equal(2f * elapsed, MathF.Sqrt(d.x * d.x + d.z * d.z), 3);
                // ...and turns about it at `frequency` radians a second.
                float angle = MathF.Atan2(d.z, d.x);
                if (lastElapsed > 0f)
                {
                    float turn = MathF.Abs(MathF.IEEERemainder(angle - lastAngle, 2f * MathF.PI));
                    Assert.Equal(3f * (elapsed - lastElapsed), turn, 3);
                }
                lastElapsed = elapsed;
                lastAngle = angle;
            }
            // It stops after the duration.
            Assert.Equal(1f, lastElapsed, 3);
        }
    }
}
