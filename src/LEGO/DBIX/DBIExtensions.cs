using System.Collections.Generic;
using System.Text;
using UnityEngine;
using LEGO.DBILib;

namespace LEGO.DBIX
{
    /// <summary>
    /// Extension methods on the building instruction model, its System.Numerics values, and on
    /// materials and textures.
    /// </summary>
    public static class DBIExtensions
    {
        /// <summary>
        /// The suffix the engine gives a material when a renderer makes its own copy of it.
        /// </summary>
        private const string INSTANCE_SUFFIX = " (Instance)";

        #region SubBuild

        /// <summary>
        /// Searches the sub-builds inside this sub-build's steps, depth first; the sub-build itself
        /// is not a match. Returns null when no sub-build has the name.
        /// </summary>
        public static SubBuild GetSubBuildWithName(this SubBuild subBuild, string name)
        {
            foreach (Step step in subBuild.Steps)
            {
                foreach (SubBuild child in step.SubBuilds)
                {
                    if (child.Name == name)
                        return child;

                    SubBuild found = child.GetSubBuildWithName(name);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The steps of the sub-build and of the sub-builds nested in it, in chronological order. A
        /// new list, so callers may add to it or clear it without touching the model.
        /// </summary>
        public static List<Step> GetSubBuildSteps(this SubBuild subBuild)
        {
            return new List<Step>(subBuild.ChronologicalSteps);
        }

        /// <summary>
        /// The bricks placed in the sub-build's steps, nested sub-builds included, in chronological
        /// order. A null sub-build (a path name that was not found) gives an empty list.
        /// </summary>
        public static List<Brick> GetSubBuildBricks(this SubBuild subBuild)
        {
            List<Brick> bricks = new List<Brick>();
            if (subBuild == null)
                return bricks;

            foreach (Step step in subBuild.ChronologicalSteps)
            {
                foreach (InBrick inBrick in step.InBricks)
                {
                    bricks.Add(inBrick.Brick);
                }
            }
            return bricks;
        }

        /// <summary>
        /// The variant ids that the explosions of the sub-build's steps swap parts to; 0 (no
        /// variant) is left out.
        /// </summary>
        public static HashSet<int> GetVariantIDsInSteps(this SubBuild subBuild)
        {
            HashSet<int> variants = new HashSet<int>();
            foreach (Step step in subBuild.ChronologicalSteps)
            {
                foreach (Explode explode in step.Explosions)
                {
                    foreach (ExplodedPart explodedPart in explode.ExplodedParts)
                    {
                        if (explodedPart.Variant.Id != 0)
                            variants.Add(explodedPart.Variant.Id);
                    }
                }
            }
            return variants;
        }

        #endregion

        #region Brick

        public static bool IsStickerBrick(this Brick brick)
        {
            return GetStickerPart(brick) != null;
        }

        public static bool IsFlexBrick(this Brick brick)
        {
            return brick.Parts.Exists(p => p.PartType == Part.Type.flex);
        }

        /// <summary>
        /// True when a part is placed in the model as a variant of its design.
        /// </summary>
        public static bool IsVariantBrick(this Brick brick)
        {
            return brick.Parts.Exists(p => p.Variant.Id != 0);
        }

        /// <summary>
        /// Only for sticker bricks: the sheet of the sticker part.
        /// </summary>
        public static Identifier GetStickerSheet(this Brick brick)
        {
            return GetStickerPart(brick).Sticker.StickerSheet;
        }

        /// <summary>
        /// Only for sticker bricks: the image ("sheet_number") of the sticker part.
        /// </summary>
        public static DecorationDescription GetStickerDecorationDescription(this Brick brick)
        {
            return GetStickerPart(brick).Sticker.Decoration;
        }

        /// <summary>
        /// The key of the brick's draft in the BrickStore: bricks with the same tag load the same
        /// bundles. A sticker's deformed shape is its own (named by the brick's uuid), so a sticker
        /// brick is tagged by its uuid; other bricks by design, part variants and decoration, e.g.
        /// "3001", "3001_d4567" or "62531_v62532".
        /// </summary>
        public static string ResourceTag(this Brick brick)
        {
            if (brick.IsStickerBrick())
                return brick.PersistentId;

            StringBuilder tag = new StringBuilder(brick.Design.Id.ToString());
            foreach (Part part in brick.Parts)
            {
                if (part.Variant.Id != 0)
                    tag.Append("_v").Append(part.Variant.Id);
            }
            if (brick.DecorationBrief.Id != 0)
                tag.Append("_d").Append(brick.DecorationBrief.Id);
            return tag.ToString();
        }

        /// <summary>
        /// Groups the parts list: bricks that look alike there share the tag. That is the design
        /// with each part's colours and decorations, or for a sticker its design and image. Variants
        /// and flex poses are left out, as the parts list shows every part in its plain shape.
        /// </summary>
        public static string UniqueEOPTag(this Brick brick)
        {
            StringBuilder tag = new StringBuilder(brick.Design.Id.ToString());
            if (brick.IsStickerBrick())
                return tag.Append("_s").Append(brick.GetStickerDecorationDescription().ImageId).ToString();

            foreach (Part part in brick.Parts)
            {
                tag.Append('_').Append(part.Design.Id);
                foreach (SurfaceDescription surface in part.Surfaces)
                {
                    tag.Append(':').Append(surface.ColorId).Append('/').Append((int)surface.ShaderId);
                }
                foreach (DecorationDescription decoration in part.Decorations)
                {
                    tag.Append("_d").Append(decoration.ImageId).Append('@').Append(decoration.SurfaceName);
                }
            }
            return tag.ToString();
        }

        /// <summary>
        /// The id of the geometry that shows the part, as the brick's draft holds it. In the model a
        /// sticker is its deformed shape (the brick's uuid) and a variant part its variant; in the
        /// parts list (isModelBrick false) both show their plain design.
        /// </summary>
        public static string GetBrickPartInstanceID(this Brick brick, Part part, bool isModelBrick)
        {
            if (brick.IsStickerBrick())
                return isModelBrick ? brick.PersistentId : part.Design.Id.ToString();

            if (isModelBrick && part.Variant.Id != 0)
                return part.Variant.Id.ToString();

            return part.Design.Id.ToString();
        }

        private static Part GetStickerPart(Brick brick)
        {
            return brick.Parts.Find(p => p.PartType == Part.Type.sticker);
        }

        #endregion

        #region Conversions

        /// <summary>
        /// Copies the components; the change of handedness is done by DBILib's UnityValue.
        /// </summary>
        public static Vector3 ToUnityVector3(this System.Numerics.Vector3 v)
        {
            return new Vector3(v.X, v.Y, v.Z);
        }

        /// <summary>
        /// Copies the components; the change of handedness is done by DBILib's UnityValue.
        /// </summary>
        public static Quaternion ToUnityQuaternion(this System.Numerics.Quaternion q)
        {
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }

        /// <summary>
        /// The transformation in the engine's space, unscaled.
        /// </summary>
        public static Matrix4x4 ToTRSMatrix4x4(this Transformation transformation)
        {
            return Matrix4x4.TRS(transformation.Position.UnityValue.ToUnityVector3(), transformation.Rotation.UnityValue.ToUnityQuaternion(), Vector3.one);
        }

        #endregion

        #region Material and Texture

        /// <summary>
        /// The material's name without the " (Instance)" the engine adds to a renderer's own copy,
        /// i.e. the name it is cached under.
        /// </summary>
        public static string CleanName(this Material material)
        {
            return material.name.Replace(INSTANCE_SUFFIX, "");
        }

        /// <summary>
        /// A new texture with the same image, name, size, wrap and filter modes.
        /// </summary>
        public static Texture2D CopyTexture(this Texture2D texture)
        {
            Texture2D copy = new Texture2D(texture.width, texture.height);
            copy.LoadImage(texture.EncodeToPNG());
            copy.name = texture.name;
            copy.wrapMode = texture.wrapMode;
            copy.filterMode = texture.filterMode;
            return copy;
        }

        #endregion
    }
}
