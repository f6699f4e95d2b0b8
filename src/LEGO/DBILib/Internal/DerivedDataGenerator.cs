/*
 * Derives the data a loaded building instruction needs but that the document states only locally.
 * Finish walks the sub-build tree depth-first, listing steps chronologically. For each step it
 * resolves the camera, orientation and orientation reference from the step itself, the previous
 * sibling step or the parent sub-build, then composes the model transformation from them. Siblings
 * are resolved in order, so each step can copy values already resolved on the one before it.
 * Finish then moves the BOMBags groups into Bags and LooseElements.
 */
using System.Numerics;
using System.Linq;

namespace LEGO.DBILib.Internal
{
    internal class BICamera
    {
        public enum Type { inherited, standard, standardReverse, minifigureStandard, minifigureStandardReverse };
        internal CameraInfo CustomCamera { get; set; }
        internal Type CameraType { get; set; }
        internal float CameraDistance { get; set; }
        internal Vector3 FocusPoint { get; set; } = Vector3.Zero;

        /// <summary>
        /// Each preset gives a fixed direction and rotation. The direction is scaled by
        /// CameraDistance and then moved by FocusPoint, so a distance of 2 doubles every component
        /// before the offset. Inherited returns a default Transformation.
        /// </summary>
        internal Transformation ToTransform()
        {
            Vector3 position;
            Quaternion rotation;
            switch (CameraType)
            {
                case BICamera.Type.standard:
                    position = new Vector3(-0.46878204f, 0.57630396f, 0.66941553f);
                    rotation = new Quaternion(-0.2883015f, -0.2866609f, -0.090909414f, 0.90908927f);
                    break;
                case BICamera.Type.standardReverse:
                    position = new Vector3(0.46871194f, 0.57630396f, 0.66946465f);
                    rotation = new Quaternion(-0.28830627f, 0.28661332f, 0.09089432f, 0.9091042f);
                    break;
                case BICamera.Type.minifigureStandard:
                    position = new Vector3(-0.61349887f, 0.28553784f, 0.7362658f);
                    rotation = new Quaternion(-0.13566206f, -0.33684257f, -0.049112998f, 0.9304412f);
                    break;
                case BICamera.Type.minifigureStandardReverse:
                    position = new Vector3(0.48203456f, 0.28553784f, 0.82831806f);
                    rotation = new Quaternion(-0.13929792f, 0.25775388f, 0.037581548f, 0.95537776f);
                    break;
                default:
                    return new Transformation();
            }

            position *= CameraDistance;
            position += FocusPoint;

            return new Transformation(position, rotation);
        }
    }

    internal static class DerivedDataGenerator
    {
        /// <summary>
        /// A group named "Loose bricks" goes to LooseElements, and every other group name is parsed
        /// as a bag number. So "01" and "1" land in the same Bag, while a non-numeric name throws,
        /// which Create turns into a null result.
        /// </summary>
        internal static void Finish(BuildingInstruction buildingInstruction)
        {
            GenerateChronologicalSteps(buildingInstruction, buildingInstruction.RootSubBuild);
            var looseBricksGroupSystem = buildingInstruction.BrickGroupsSystems.Find(system => system.Name.Equals("BOMBags"));
            if (looseBricksGroupSystem != null)
            {
                // The loop below walks looseBricksGroupSystem.Groups, so removing the system first
                // is fine; afterwards its bricks are reachable only through Bags and
                // LooseElements.
                buildingInstruction.BrickGroupsSystems.Remove(looseBricksGroupSystem);
                foreach (var group in looseBricksGroupSystem.Groups)
                {
                    if (group.Name.Equals("Loose bricks"))
                    {
                        foreach (var brick in group.Bricks) buildingInstruction.LooseElements.Bricks.Add(brick);
                        continue;
                    }

                    var bagNumber = uint.Parse(group.Name);
                    if (!buildingInstruction.Bags.ContainsKey(bagNumber))
                    {
                        Bag bag = new Bag { Number = bagNumber };
                        buildingInstruction.Bags.Add(bagNumber, bag);
                    }
                    foreach (var brick in group.Bricks) buildingInstruction.Bags[bagNumber].Elements.Bricks.Add(brick);
                }
            }
        }

        /// <summary>
        /// Recurses into each step's nested sub-builds before appending the step itself, so their
        /// steps come first. For root steps A and B, where B holds sub-build S with steps s1 and
        /// s2, the result is A=0, s1=1, s2=2, B=3. S.ChronologicalSteps becomes [s1, s2] and the
        /// root's holds all four.
        /// </summary>
        private static void GenerateChronologicalSteps(BuildingInstruction buildingInstruction, SubBuild subBuild)
        {
            // Marks where this sub-build's share of the global list begins, so the slice taken at
            // the end includes nested sub-builds' steps as well as its own.
            int chronologicalStepBeginIndex = buildingInstruction.ChronologicalSteps.Count;

            foreach (var step in subBuild.Steps)
            {
                foreach (var subBuildInStep in step.SubBuilds)
                {
                    GenerateChronologicalSteps(buildingInstruction, subBuildInStep);
                }

                step.ChronologicalIndex = buildingInstruction.ChronologicalSteps.Count;
                buildingInstruction.ChronologicalSteps.Add(step);

                // Generation runs right after the step is appended and before the next sibling.
                // The inheritance in the Generate methods relies on that order, because the
                // previous sibling is then already resolved.
                GenerateCamera(step);
                GenerateOrientation(step);
                GenerateOrientationReference(step);
                GenerateModelTransformation(step);
            }

            subBuild.ChronologicalSteps = buildingInstruction.ChronologicalSteps
                .Where((item, index) => index >= chronologicalStepBeginIndex && index < buildingInstruction.ChronologicalSteps.Count)
                .ToList();
        }

        /// <summary>
        /// A custom camera wins outright. An inherited step copies the type and custom camera from
        /// the previous sibling, or from the parent sub-build for step 0, overwriting its own
        /// BICamera so later siblings inherit the resolved values. CameraDistance and FocusPoint
        /// are not copied, so the step's own values feed the preset.
        /// </summary>
        private static void GenerateCamera(Step step)
        {
            if (step.BICamera.CustomCamera != null)
            {
                step.Camera = step.BICamera.CustomCamera;
                return;
            }

            if (step.BICamera.CameraType == BICamera.Type.inherited)
            {
                BICamera previousBICamera =
                    step.LocalIndex != 0
                        ? step.Parent.Steps[step.LocalIndex - 1].BICamera
                        : step.Parent.BICamera;
                step.BICamera.CameraType = previousBICamera.CameraType;
                step.BICamera.CustomCamera = previousBICamera.CustomCamera;
            }

            // Checked again because inheritance may have brought in a custom camera.
            if (step.BICamera.CustomCamera != null)
            {
                step.Camera = step.BICamera.CustomCamera;
                return;
            }

            CameraInfo camera = new CameraInfo { Name = "standard camera",
                                                 Distance = step.BICamera.CameraDistance,
                                                 HorizontalFieldOfView = 25.36f,
                                                 Orthographic = false,
                                                 Transformation = step.BICamera.ToTransform() };

            step.Camera = camera;
        }

        /// <summary>
        /// Falls back from the step's own orientation to the previous sibling's resolved one, then
        /// to the parent sub-build's. An orientation set on one step therefore carries forward
        /// until a later sibling sets its own.
        /// </summary>
        private static void GenerateOrientation(Step step)
        {
            if (step.LocalOrientation != null)
            {
                step.Orientation = step.LocalOrientation;
            }
            else if (step.LocalIndex != 0)
            {
                step.Orientation = step.Parent.Steps[step.LocalIndex - 1].Orientation;
            }
            else
            {
                step.Orientation = step.Parent.Orientation;
            }
        }

        /// <summary>
        /// A bone on the step wins. Without one, an inheriting reference copies the previous
        /// sibling's or the parent's, so a bone can carry through several steps. A non-inheriting
        /// reference keeps the step's own object with no bone, so no reference transform applies.
        /// </summary>
        private static void GenerateOrientationReference(Step step)
        {
            if (step.LocalOrientationReference.OrientationReference != null)
            {
                step.OrientationReference = step.LocalOrientationReference;
            }
            else if (step.LocalOrientationReference.Inherit)
            {
                if (step.LocalIndex != 0)
                {
                    step.OrientationReference = step.Parent.Steps[step.LocalIndex - 1].OrientationReference;
                }
                else
                {
                    step.OrientationReference = step.Parent.OrientationReference;
                }
            }
            else
            {
                step.OrientationReference = step.LocalOrientationReference;
            }
        }

        private static void GenerateModelTransformation(Step step)
        {
            BIOrientation orientation = step.Orientation;

            var xRot = Matrix4x4.CreateRotationX(step.Orientation.Rotation.X);
            var yRot = Matrix4x4.CreateRotationY(step.Orientation.Rotation.Y);
            var zRot = Matrix4x4.CreateRotationZ(step.Orientation.Rotation.Z);
            // Under the System.Numerics row-vector convention this product applies the Z rotation
            // first, then X, then Y.
            var transformation = zRot * xRot * yRot;
            // Makes the matrix rotate about Pivot and then move by Translation: a point p maps to
            // (p − Pivot)R + Pivot + Translation. For Pivot (1, 0, 0), a half turn about Y and
            // zero Translation, Pivot·R is (-1, 0, 0), so the translation is (2, 0, 0) and the
            // pivot stays at (1, 0, 0).
            transformation.Translation = orientation.Translation - Vector3.Transform(orientation.Pivot, transformation) + orientation.Pivot;

            // With a bone, the orientation matrix is multiplied by the inverse of the bone's
            // rotation-plus-position matrix. This expresses it in that bone's frame before it is
            // split into position and rotation.
            Bone reference = step.OrientationReference.OrientationReference;
            if (reference != null)
            {
                var referenceTransform = Matrix4x4.CreateFromQuaternion(reference.Transformation.Rotation.Value);
                referenceTransform.Translation = reference.Transformation.Position.Value;
                Matrix4x4.Invert(referenceTransform, out Matrix4x4 invReferenceTransform);

                Matrix4x4 bonePivotTransform = transformation * invReferenceTransform;

                step.ModelTransformation = new Transformation(bonePivotTransform);
            }
            else
            {
                step.ModelTransformation = new Transformation(transformation);
            }
        }

    }
}
