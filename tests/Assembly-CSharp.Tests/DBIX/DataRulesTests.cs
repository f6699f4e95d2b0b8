/*
 * Checks the building-instruction data read from the shipped house.lxfml of SKU 10001: sub-builds
 * found by name, the tags and sticker data its bricks report, and how a Transformation becomes a
 * Unity matrix. Each test reads the file afresh through House(), so the tests share no state.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LEGO.DBILib;
using LEGO.DBIX;
using LEGO.DBIX.UI;
using UnityEngine;
using Xunit;

namespace AssemblyCSharp.Tests.DBIX
{
    public class DataRulesTests : EngineTest
    {
        private static BuildingInstruction House()
        {
            // The stream is disposed as soon as Create returns, so Create has to read everything
            // it needs before returning.
            using (var stream = File.OpenRead(TestPaths.Sku("house.lxfml")))
                return BuildingInstructionFactory.Create(stream);
        }

        [Fact]
        public void SubBuildsAreFoundByNameWithTheirStepsAndBricks()
        {
            var house = House();

            // A name lookup from the root; a name with no sub-build gives null rather than an
            // exception, as the Garden check shows.
            var walls = house.RootSubBuild.GetSubBuildWithName("Walls");
            Assert.Equal(new[] { "1", "2", "3" }, walls.GetSubBuildSteps().Select(s => s.Name));
            Assert.Equal(new[] { "brick-0", "brick-1", "brick-2" }, walls.GetSubBuildBricks().Select(b => b.PersistentId));
            Assert.Null(house.RootSubBuild.GetSubBuildWithName("Garden"));
            // The lists are the caller's own.
            walls.GetSubBuildSteps().Clear();
            // The count is still three after Clear, which is what shows GetSubBuildSteps returns a
            // list separate from ChronologicalSteps.
            Assert.Equal(3, walls.ChronologicalSteps.Count);
        }

        [Fact]
        public void BricksAreTaggedByWhatTheyLoadAndHowTheyLook()
        {
            var bricks = House().RootSubBuild.GetSubBuildBricks();
            // The roles rest on the bricks' order in the file: 0 and 1 plain, 2 decorated, 3 a
            // sticker.
            var plain = bricks[0];
            var decorated = bricks[2];
            var sticker = bricks[3];

            Assert.Equal("3001", plain.ResourceTag());
            // A decorated brick's tag carries a suffix after its design's number, so it loads
            // something other than the plain design.
            Assert.Equal("3003_d100", decorated.ResourceTag());
            Assert.True(sticker.IsStickerBrick());
            Assert.False(plain.IsStickerBrick() || plain.IsFlexBrick() || plain.IsVariantBrick());
            // The sticker brick names its sheet, and the decoration's image id begins with that
            // sheet's id.
            Assert.Equal(5001, sticker.GetStickerSheet().Id);
            Assert.Equal("5001_1", sticker.GetStickerDecorationDescription().ImageId);
            // A sticker's own shape is named by the brick in the model, by its design in the parts list.
            Assert.Equal("brick-3", sticker.GetBrickPartInstanceID(sticker.Parts[1], true));
            Assert.Equal("90001", sticker.GetBrickPartInstanceID(sticker.Parts[1], false));
            // Two bricks of one design and colour share a parts-list entry; a decorated one does not.
            Assert.Equal(plain.UniqueEOPTag(), bricks[1].UniqueEOPTag());
            Assert.NotEqual(plain.UniqueEOPTag(), decorated.UniqueEOPTag());
        }

        [Fact]
        public void ConversionsKeepTheMirroredHandedness()
        {
            // Half a radian about Y; in System.Numerics this turns forward (0,0,1) towards +X by
            // sin 0.5, about 0.479.
            var rotation = System.Numerics.Quaternion.CreateFromAxisAngle(System.Numerics.Vector3.UnitY, 0.5f);
            var transformation = new Transformation(new System.Numerics.Vector3(1, 2, 3), rotation);

            var matrix = transformation.ToTRSMatrix4x4();

            // X is mirrored, and the rotation turns the other way about Y.
            Assert.Equal(new Vector3(-1, 2, 3), matrix.MultiplyPoint3x4(Vector3.zero));
            var turned = matrix.MultiplyPoint3x4(Vector3.forward) - new Vector3(-1, 2, 3);
            var expected = transformation.Rotation.UnityValue.ToUnityQuaternion() * Vector3.forward;
            // The tolerance allows for float rounding between the two conversion paths.
            Assert.True(Vector3.Distance(expected, turned) < 1e-4f);
            // Without the mirror, x would be about +0.479, so a negative x shows the turn was
            // flipped along with X.
            Assert.True(turned.x < 0);
            Assert.Equal(new Vector3(-1, 2, 3), transformation.Position.UnityValue.ToUnityVector3());
        }
    }
}
