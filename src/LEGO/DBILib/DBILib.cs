/*
 * Builds an in-memory model of a building instruction from an LXFML stream, with a single entry
 * point that produces it. BuildingInstructionFactory.Create parses the stream as XML, checks the
 * LXFML root and its version attributes, and hands the document to the 5.4 loader.
 * DerivedDataGenerator then fills in chronological steps, cameras, orientations and bags. Model
 * setters are internal, so outside callers only read the result while the loader and generator
 * populate it. Sub-builds and steps form a tree through Parent links that the generator walks, and
 * Log routes messages, load failures included, to a caller-supplied delegate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Xml;

namespace LEGO.DBILib
{
    public struct Position3D
    {
        public Vector3 Value { get; internal set; }
        public Position3D(float x, float y, float z)
        {
            Value = new Vector3(x, y, z);
        }
        public Position3D(Vector3 v)
        {
            Value = v;
        }
        /// <summary>
        /// Mirrors the point across the YZ plane by negating only X, so (1, 2, 3) becomes (-1, 2,
        /// 3) while Y and Z pass through unchanged.
        /// </summary>
        public Vector3 UnityValue
        {
            get
            {
                return new Vector3(-Value.X, Value.Y, Value.Z);
            }
        }
    }

    public struct Rotation3D
    {
        public Quaternion Value { get; internal set; }
        public Rotation3D(float x, float y, float z, float w) { Value = new Quaternion(x, y, z, w); }
        public Rotation3D(Quaternion q) { Value = q; }

        /// <summary>
        /// Negates the Y and Z vector parts and keeps X and W. This is the rotation that matches
        /// the X-negated positions from Position3D.UnityValue, so mirroring a rotated point agrees
        /// with applying the mirrored rotation to the mirrored point.
        /// </summary>
        public Quaternion UnityValue
        {
            get
            {
                return new Quaternion(Value.X, -Value.Y, -Value.Z, Value.W);
            }
        }
    }

    public struct Transformation
    {
        public Position3D Position { get; internal set; }
        public Rotation3D Rotation { get; internal set; }

        public Transformation(Vector3 position, Quaternion rotation) { Position = new Position3D { Value = position }; Rotation = new Rotation3D { Value = rotation }; }
        /// <summary>
        /// Splits an affine matrix into its Translation row and a quaternion built from its upper
        /// 3×3. CreateFromRotationMatrix reads that block as a pure rotation, so any scale in the
        /// matrix is not separated out. GenerateModelTransformation builds step transformations
        /// through this constructor.
        /// </summary>
        public Transformation(Matrix4x4 a)
        {
            Position = new Position3D { Value = a.Translation };
            Rotation = new Rotation3D { Value = Quaternion.CreateFromRotationMatrix(a) };
        }
    }

    public struct Identifier
    {
        public int Id { get; internal set; }
        public string Revision { get; internal set; }
        /// <summary>
        /// Formats both fields for logging, so Id 12 with Revision "2" gives "Identifier, Id:12,
        /// Revision:2".
        /// </summary>
        public override string ToString()
        {
            return $"Identifier, Id:{Id}, Revision:{Revision}";
        }
    }

    /// <summary>
    /// DerivedDataGenerator.Finish creates one Bag per distinct number found among the BOMBags
    /// groups and appends those groups' bricks to Elements.
    /// </summary>
    public class Bag
    {
        public uint Number { get; internal set; }
        public Elements Elements { get; internal set; } = new Elements();
    }

    /// <summary>
    /// Bricks has no setter but starts as an empty list, so callers append to it rather than
    /// replace it, as Finish does for bags and loose elements.
    /// </summary>
    public class Elements
    {
        public List<Brick> Bricks { get; } = new List<Brick>();
    }

    /// <summary>
    /// Keeps the element's XML attributes as the raw XmlAttributeCollection, so reading values
    /// needs the System.Xml API; Step's flag properties match only on Name.
    /// </summary>
    public class Behavior
    {
        public string Name { get; internal set; }
        public XmlAttributeCollection Attributes { get; internal set; }
    }

    /// <summary>
    /// Bags and LooseElements start empty and are filled by Finish from the BOMbags group system,
    /// which is then removed from BrickGroupsSystems. ChronologicalSteps holds every step of the
    /// sub-build tree in depth-first order, with nested sub-build steps listed before the step that
    /// holds them.
    /// </summary>
    public class BuildingInstruction
    {
        public string Name { get; internal set; }
        public List<Behavior> Behaviors { get; internal set; } = new List<Behavior>();
        public Dictionary<uint, Bag> Bags { get; } = new Dictionary<uint, Bag>();
        public Elements LooseElements { get; } = new Elements();
        public List<BrickGroupSystem> BrickGroupsSystems { get; internal set; } = new List<BrickGroupSystem>();
        public SubBuild RootSubBuild { get; internal set; } = new SubBuild();
        public List<Step> ChronologicalSteps { get; } = new List<Step>();
    }

    public class CameraInfo
    {
        public string Name { get; internal set; }
        public float HorizontalFieldOfView { get; internal set; }
        public float Distance { get; internal set; }
        public Transformation Transformation { get; internal set; }
        public bool Orthographic { get; internal set; }
        public float OrthographicSize { get; internal set; }

        /// <summary>
        /// Converts the horizontal angle from degrees to radians and takes the tangent of half of
        /// it. It divides that by the width/height aspect ratio and converts twice the arctangent
        /// back to degrees. For 90° and aspect 2: tan 45° = 1, 1 / 2 = 0.5, atan 0.5 ≈ 26.57°,
        /// result ≈ 53.13°. Angles at or beyond 0 and 180 return 0 instead.
        /// </summary>
        public static float GetVerticalFieldOfView(float horizontalFieldOfView, float aspectRatio)
        {
            if (horizontalFieldOfView <= 0 || horizontalFieldOfView >= 180)
            {
                return 0;
            }
            var hFieldOfViewRadians = (horizontalFieldOfView * Math.PI) / 180;
            return Convert.ToSingle(2 * Math.Atan(Math.Tan(hFieldOfViewRadians / 2) / aspectRatio) * 180.0f / Math.PI);
        }
    }

    /// <summary>
    /// Rotation is passed per axis to Matrix4x4.CreateRotationX/Y/Z, so its components are radians;
    /// GenerateModelTransformation rotates about Pivot and then adds Translation.
    /// </summary>
    public class BIOrientation
    {
        public Vector3 Pivot { get; set; } = Vector3.Zero;
        public Vector3 Rotation { get; set; } = Vector3.Zero;
        public Vector3 Translation { get; set; } = Vector3.Zero;
    }

    /// <summary>
    /// Inherit decides what happens when no bone is set. If it is true,
    /// GenerateOrientationReference copies the previous step's or parent sub-build's reference
    /// instead. Step's local reference starts with Inherit true and SubBuild's with false.
    /// </summary>
    public class BIOrientationReference
    {
        public Bone OrientationReference { get; internal set; }
        internal bool Inherit { get; set; }
        internal BIOrientationReference(bool inherit)
        {
            Inherit = inherit;
        }
    }

    /// <summary>
    /// Both constructors store the corners as given without reordering, so Min holds the lower
    /// corner only if the caller passes it that way.
    /// </summary>
    public struct Box
    {
        public Position3D Min { get; internal set; }
        public Position3D Max { get; internal set; }
        public Box(float minX, float minY, float minZ, float maxX, float maxY, float maxZ)
        {
            Min = new Position3D { Value = new Vector3(minX, minY, minZ) };
            Max = new Position3D { Value = new Vector3(maxX, maxY, maxZ) };
        }
        public Box(Vector3 min, Vector3 max)
        {
            Min = new Position3D { Value = min };
            Max = new Position3D { Value = max };
        }
    }

    public class Part
    {
        public enum Type { rigid, flex, sticker };
        public Brick Parent { get; internal set; }
        public Type PartType { get; internal set; }
        public Identifier Design { get; internal set; }
        public Identifier Variant { get; internal set; }
        public List<Bone> Bones { get; internal set; } = new List<Bone>();
        public List<SurfaceDescription> Surfaces { get; internal set; } = new List<SurfaceDescription>();
        public StickerDescription Sticker { get; internal set; }
        public List<DecorationDescription> Decorations { get; internal set; } = new List<DecorationDescription>();
        public List<Behavior> Behaviors { get; internal set; } = new List<Behavior>();
    }

    public class Arrow
    {
        public Bone Bone { get; internal set; }
        public float Length { get; internal set; }
        public float HeadOffset { get; internal set; }
        public float TailOffset { get; internal set; }
        public Vector3 Color { get; internal set; } = Vector3.Zero;
        public bool HeadTip { get; internal set; }
        public bool TailTip { get; internal set; }
        public Vector3 Position { get; internal set; } = Vector3.Zero;
        public Vector3 HeadTangent { get; internal set; } = Vector3.Zero;
        public Vector3 TailTangent { get; internal set; } = Vector3.Zero;
        public string Style { get; internal set; }
        public bool ReverseDirection { get; internal set; }
    }

    public class BrickGroupSystem
    {
        public string Name { get; internal set; }
        public List<BrickGroup> Groups { get; internal set; } = new List<BrickGroup>();
    }

    /// <summary>
    /// Finish reads the groups of the BOMBags system by Name, expecting either "Loose bricks" or a
    /// bag number.
    /// </summary>
    public class BrickGroup
    {
        public string Name { get; internal set; }
        public List<Brick> Bricks { get; internal set; } = new List<Brick>();
        public List<Behavior> Behaviors { get; internal set; } = new List<Behavior>();
    }

    public struct DecorationDescription
    {
        public string ImageId { get; internal set; }
        public string SurfaceName { get; internal set; }
    }

    public struct StickerDescription
    {
        public Identifier StickerSheet { get; internal set; }
        public DecorationDescription Decoration { get; internal set; }
    }

    public class ExplodedPart
    {
        public Explode Parent { get; internal set; }
        public Part Part { get; internal set; }
        public Identifier Variant { get; internal set; }
        public PartDeformation PartDeformation { get; internal set; }
    }

    public class PartDeformation
    {
        public string Type { get; internal set; }
        public Part Part { get; internal set; }
        public List<PartDeformationBone> Bones { get; internal set; } = new List<PartDeformationBone>();
    }

    public class PartDeformationBone
    {
        public int Index { get; internal set; }
        public Transformation Transformation { get; internal set; }
        public Vector3 InTangent { get; internal set; } = Vector3.Zero;
        public Vector3 OutTangent { get; internal set; } = Vector3.Zero;
    }

    public struct SurfaceDescription
    {
        public int ColorId { get; internal set; }
        public enum Shader { shinyPlastic, mattePlastic, shinySteel, brushedSteel, matteSteel, glitter }
        public Shader ShaderId { get; internal set; }
    }

    public class InBrick
    {
        public string Name { get; internal set; }
        public Brick Brick { get; internal set; }
        public List<Behavior> Behaviors { get; set; } = new List<Behavior>();
    }

    public class Explode
    {
        public Explode Parent { get; internal set; }
        public string Name { get; internal set; }
        public Transformation RigTransformation { get; internal set; }
        public Transformation ExplodedTransformation { get; internal set; }
        public List<ExplodedPart> ExplodedParts { get; internal set; } = new List<ExplodedPart>();
        public List<Arrow> Arrows { get; internal set; } = new List<Arrow>();
    }

    /// <summary>
    /// The internal BICamera, Orientation and OrientationReference are what the first entry of
    /// Steps falls back to when it has none of its own. Steps is the local order, while the
    /// generator fills ChronologicalSteps with this sub-build's own and nested steps in depth-first
    /// order.
    /// </summary>
    public class SubBuild
    {
        public Step Parent { get; internal set; }
        public string Name { get; internal set; }
        public List<Behavior> Behaviors { get; internal set; } = new List<Behavior>();
        internal Box VisibleElementsCameraFitting { get; set; }
        public List<Step> Steps { get; internal set; } = new List<Step>();
        public List<Step> ChronologicalSteps { get; internal set; } = new List<Step>();
        internal Internal.BICamera BICamera { get; set; }
        internal BIOrientation Orientation { get; set; }
        /// <summary>
        /// Starts with Inherit false, so a first step inheriting from this sub-build receives this
        /// object even when it holds no bone.
        /// </summary>
        internal BIOrientationReference OrientationReference { get; set; } = new BIOrientationReference(false);
        public string ExplosionArrowColor { get; internal set; }
        public string ExplosionArrowStyle { get; internal set; }
    }

    public class Step
    {
        public string Name { get; internal set; }
        public SubBuild Parent { get; internal set; }
        /// <summary>
        /// Each flag scans Behaviors for an exact name on every read, so it follows later changes
        /// to the list and costs a linear search.
        /// </summary>
        public bool DontShootInEye { get { return Behaviors.Find(b => b.Name == "dontShootInTheEye") != null; } }
        public bool DontShowEop { get { return Behaviors.Find(b => b.Name == "noEOP") != null; } }
        public bool MinibuildEop { get { return Behaviors.Find(b => b.Name == "showMiniBuild") != null; } }
        public List<Behavior> Behaviors { get; internal set; } = new List<Behavior>();
        public List<InBrick> InBricks { get; internal set; } = new List<InBrick>();
        public List<Explode> Explosions { get; internal set; } = new List<Explode>();
        /// <summary>
        /// The step's position in BuildingInstruction.ChronologicalSteps, assigned by the generator
        /// when the step is appended.
        /// </summary>
        public int ChronologicalIndex { get; internal set; }
        public CameraInfo Camera { get; internal set; }
        public Transformation ModelTransformation { get; internal set; }
        public BIOrientation Orientation { get; internal set; }
        public BIOrientationReference OrientationReference { get; internal set; }
        public Box InBricksCameraFitting { get; internal set; }
        public Box VisibleElementsCameraFitting { get; internal set; }
        public Box SubBuildElementsCameraFitting { get; internal set; }
        public List<SubBuild> SubBuilds { get; internal set; } = new List<SubBuild>();
        /// <summary>
        /// Loaded camera settings that the generator resolves into Camera; for an inherited type it
        /// overwrites this object's type and custom camera.
        /// </summary>
        internal Internal.BICamera BICamera { get; set; }
        internal BIOrientation LocalOrientation { get; set; }
        /// <summary>
        /// Defaults to Inherit true, so a step without its own bone reuses the previous step's or
        /// parent sub-build's reference.
        /// </summary>
        internal BIOrientationReference LocalOrientationReference { get; set; } = new BIOrientationReference(true);
        /// <summary>
        /// Must equal the step's position in Parent.Steps. The generator reads
        /// Parent.Steps[LocalIndex - 1] as the previous step and treats 0 as the first step, which
        /// falls back to the parent sub-build.
        /// </summary>
        internal int LocalIndex { get; set; }

    }

    public class Bone
    {
        public Transformation Transformation { get; internal set; }
        public List<Behavior> Behaviors { get; internal set; } = new List<Behavior>();
    }

    public class Brick
    {
        public Identifier Design { get; internal set; }
        public Identifier DecorationBrief { get; internal set; }
        public List<Behavior> Behaviors { get; internal set; } = new List<Behavior>();
        public List<Part> Parts { get; internal set; } = new List<Part>();
        public string PersistentId { get; internal set; }
        public string ItemNos { get; internal set; }
    }

    public static class Log
    {
        public enum Severity { info, debug, warning, fatal }

        public delegate void LoggingDelegate(Severity severity, string message);
        /// <summary>
        /// Messages are dropped while no delegate is set. The getter is internal, so callers
        /// install a handler through the public setter and only this library invokes it.
        /// </summary>
        public static LoggingDelegate Delegate { internal get; set; }

        internal static void Info(string message)
        {
            LogMessage(Severity.info, message);
        }

        internal static void Debug(string message)
        {
            LogMessage(Severity.debug, message);
        }

        internal static void Warning(string message)
        {
            LogMessage(Severity.warning, message);
        }

        internal static void Fatal(string message)
        {
            LogMessage(Severity.fatal, message);
        }

        private static void LogMessage(Severity severity, string message)
        {
            Delegate?.Invoke(severity, message);
        }
    }

    public static class BuildingInstructionFactory
    {
        /// <summary>
        /// Every exception, including the format errors raised here, is caught, logged as fatal and
        /// turned into a null return, so callers check for null rather than catching.
        /// </summary>
        public static BuildingInstruction Create(Stream lxfml)
        {
            try
            {
                // Reading Length needs a seekable stream; a stream that can't report it throws,
                // which ends in the same null return.
                if (lxfml.Length == 0)
                {
                    throw new FormatException($"lxfml stream is empty");
                }

                var genericParser = new Internal.GenericParser();
                XmlDocument lxfmlDocument = new XmlDocument();
                // With no resolver, external resources the document refers to, such as DTDs or
                // external entities, are not fetched while loading.
                lxfmlDocument.XmlResolver = null;
                lxfmlDocument.Load(lxfml);
                // This XPath matches only a root element named exactly LXFML, because XPath names
                // are case-sensitive.
                var lxfmlNode = lxfmlDocument.SelectSingleNode("LXFML");
                if (lxfmlNode == null)
                {
                    throw new FormatException($"<lxfml> node doesn't exist");
                }

                int versionMajor = genericParser.ReadInt(lxfmlNode, "versionMajor");
                int versionMinor = genericParser.ReadInt(lxfmlNode, "versionMinor");

                BuildingInstruction buildingInstruction = null;

                // Only 5.4 has a loader; any other pair leaves buildingInstruction null and
                // reaches the unsupported-version error below.
                if (versionMajor == 5 && versionMinor == 4)
                {
                    var loader = new Internal.Loader_5_4();
                    buildingInstruction = loader.Load(lxfmlDocument);
                }

                if (buildingInstruction == null)
                {
                    throw new FormatException($"Unsupported lxfml version {versionMajor}.{versionMinor}");
                }

                // Runs only after a successful load, since it walks the RootSubBuild tree and
                // reads the BrickGroupsSystems the loader built.
                Internal.DerivedDataGenerator.Finish(buildingInstruction);

                return buildingInstruction;
            }
            catch (Exception e)
            {
                // The full exception text, stack trace included, goes to the log and nothing is
                // rethrown.
                Log.Fatal($"Failed to load building instruction: {e}");
                return null;
            }
        }
    }
}
