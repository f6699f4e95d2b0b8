/*
 * Checks that BuildingInstructionFactory reads the sample model's sub-builds, step order, bags,
 * cameras, transformations, explosions and stickers. Also checks that bad input gives null
 * together with exactly one fatal log message. Parse routes the static Log to a list of fatal
 * messages only for the length of one Create call.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using LEGO.DBILib;
using Xunit;

namespace AssemblyCSharp.Tests
{
    public class BuildingInstructionFactoryTests
    {
        private static BuildingInstruction Parse(string xml, List<string> fatal)
        {
            // Only fatal messages are collected. Log.Delegate is static, so it is cleared in
            // finally even when Create throws, keeping this hook out of other tests.
            Log.Delegate = (severity, message) => { if (severity == Log.Severity.fatal) fatal.Add(message); };
            try
            {
                return BuildingInstructionFactory.Create(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
            }
            finally
            {
                Log.Delegate = null;
            }
        }

        [Fact]
        public void ReadsTheSampleModel()
        {
            BuildingInstruction bi;
            using (var stream = File.OpenRead(TestPaths.Sku("house.lxfml")))
                bi = BuildingInstructionFactory.Create(stream);

            Assert.NotNull(bi);
            Assert.Equal("House", bi.Name);
            // Sub-build steps come before the root step that holds them.
            Assert.Equal(new[] { "Walls", "Walls", "Walls", "House", "Roof", "Roof", "House" },
                bi.ChronologicalSteps.Select(s => s.Parent.Name));
            // ChronologicalIndex numbers the steps 0 to 6 in exactly that order.
            Assert.Equal(Enumerable.Range(0, 7), bi.ChronologicalSteps.Select(s => s.ChronologicalIndex));
            // The first sub-build of the root's first step is Walls, whose three steps lead the
            // list.
            var walls = bi.RootSubBuild.Steps[0].SubBuilds[0];
            Assert.Same(bi.RootSubBuild.Steps[0], walls.Parent);
            Assert.Equal(3, walls.ChronologicalSteps.Count);

            // One numbered bag and the loose bricks.
            Assert.Equal(new uint[] { 1 }, bi.Bags.Keys);
            Assert.Equal(new[] { "brick-0", "brick-1", "brick-2" }, bi.Bags[1].Elements.Bricks.Select(b => b.PersistentId));
            Assert.Equal(new[] { "brick-3", "brick-4" }, bi.LooseElements.Bricks.Select(b => b.PersistentId));
            Assert.Empty(bi.BrickGroupsSystems);

            // A preset camera sits its distance along the preset direction from the focus point.
            var first = walls.Steps[0];
            Assert.Equal(25.36f, first.Camera.HorizontalFieldOfView);
            var position = first.Camera.Transformation.Position.Value;
            // Each coordinate is compared after rounding to three decimals. For example, y is
            // 0.57630396 × 30 + 1 ≈ 18.289.
            Assert.Equal(-0.46878204f * 30, position.X, 3);
            Assert.Equal(0.57630396f * 30 + 1, position.Y, 3);
            Assert.Equal(0.66941553f * 30, position.Z, 3);
            // The custom camera wins.
            Assert.Equal("side", walls.Steps[2].Camera.Name);

            // The model turns about its pivot, then moves: the pivot (1,0,0) maps to itself plus (0,0,5).
            var moved = walls.Steps[1].ModelTransformation.Position.Value;
            Assert.Equal(2f, moved.X, 3);
            Assert.Equal(5f, moved.Z, 3);

            // The explosion lifts its part, the sticker names its sheet, and noEOP is read.
            var explode = Assert.Single(walls.Steps[2].Explosions);
            Assert.Equal(2f, explode.ExplodedTransformation.Position.Value.Y, 3);
            // The exploded part is the first part of the step's first incoming brick, compared by
            // reference.
            Assert.Same(walls.Steps[2].InBricks[0].Brick.Parts[0], Assert.Single(explode.ExplodedParts).Part);
            // The second part of the first loose brick, brick-3.
            var sticker = bi.LooseElements.Bricks[0].Parts[1];
            Assert.Equal(Part.Type.sticker, sticker.PartType);
            Assert.Equal(5001, sticker.Sticker.StickerSheet.Id);
            // Read on the second step of the sub-build under the root's second step.
            Assert.True(bi.RootSubBuild.Steps[1].SubBuilds[0].Steps[1].DontShowEop);
        }

        /// <summary>
        /// Each case must give null and exactly one fatal message containing the expected text:
        /// empty input, a document without an LXFML root, and a file of version 5.3.
        /// </summary>
        [Theory]
        [InlineData("", "empty")]
        [InlineData("<Other/>", "<lxfml> node doesn't exist")]
        [InlineData("<LXFML versionMajor=\"5\" versionMinor=\"3\"/>", "Unsupported lxfml version 5.3")]
        public void BadInputGivesNullAndAFatalMessage(string xml, string expected)
        {
            var fatal = new List<string>();

            Assert.Null(Parse(xml, fatal));

            Assert.Contains(expected, Assert.Single(fatal));
        }
    }
}
