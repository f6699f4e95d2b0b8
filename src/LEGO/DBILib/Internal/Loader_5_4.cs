/*
 * Reads an LXFML 5.4 document into a BuildingInstruction object graph. Load first checks the
 * version, then reads the top-level Cameras, Bricks and GroupSystems sections, registering every
 * object that has a refID in a LoadMap. Only after that does it walk the BuildingInstruction tree,
 * whose elements refer back to those objects by integer id. The walk recurses: ReadSteps reads
 * each Step's InBricks, Explosions and SubBuilds, and ReadSubBuilds reads each SubBuild's own
 * Steps. Every lookup goes through the shared LoadMap, so a reference resolves only if its target
 * was registered earlier in this order; otherwise the lookup throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Xml;

namespace LEGO.DBILib.Internal
{
    internal class Loader_5_4
    {
        /// <summary>
        /// Replaced at the start of each Load call and used by all the Read methods. It holds the
        /// refID tables for the document currently being read.
        /// </summary>
        internal LoadMap loaded;
        GenericParser parser = new GenericParser();

        public BuildingInstruction Load(XmlDocument lxfmlDoc)
        {
            // Loader_5_4 mechanism only works on a single LXFML document. Just create a fresh LoadMap.
            loaded = new LoadMap();

            // SelectSingleNode with a bare name matches only a direct child of the document, and
            // XPath names are case-sensitive, so the root element must be named exactly LXFML.
            var rootNode = lxfmlDoc.SelectSingleNode("LXFML");
            if (rootNode == null)
                throw new FormatException("<lxfml> node doesn't exist");

            var versionMajor = parser.ReadInt(rootNode, "versionMajor");
            var versionMinor = parser.ReadInt(rootNode, "versionMinor");
            // A missing version attribute reads as 0 and is rejected as well. Only exactly 5.4
            // passes; for example 5.3 or 6.4 both throw.
            if (versionMajor != 5 || versionMinor != 4)
                throw new FormatException(String.Format("Unsupported lxfml version {0}.{1}", versionMajor, versionMinor));

            // Bricks register the parts and bones that explosions, arrows and orientation
            // references look up, group systems resolve brick ids, and camera refs are resolved
            // throughout the tree. All three sections must therefore be read before the tree, with
            // bricks before group systems.
            ReadCameras(rootNode);
            ReadBricks(rootNode);
            ReadGroupSystems(rootNode);

            return ReadBuildingInstruction(rootNode);
        }

        private BuildingInstruction ReadBuildingInstruction(XmlNode parentNode)
        {
            if (parentNode == null)
                return null;
            // A document without a BuildingInstruction element yields null instead of throwing,
            // even though the LoadMap has already been filled.
            var node = parentNode.SelectSingleNode("BuildingInstruction");
            if (node == null)
                return null;

            // Note: Even though the root subbuild has no BIOrientationReference and BIOrientation elements, it
            // is 'orientable', and may have explode groups within it.

            var buildingInstruction = new BuildingInstruction
            {
                Name = parser.ReadString(parentNode, "name"), 
                Behaviors = ReadBehaviors(node) 
            };
            // The instruction's Name comes from the LXFML root element, while the root sub-build
            // takes its name and arrow settings from the BuildingInstruction element itself.
            buildingInstruction.RootSubBuild.Name = parser.ReadString(node, "name");
            buildingInstruction.RootSubBuild.ExplosionArrowColor = parser.ReadString(node, "explosionArrowColor");
            buildingInstruction.RootSubBuild.ExplosionArrowStyle = parser.ReadString(node, "explosionArrowStyle");
            buildingInstruction.RootSubBuild.BICamera = ReadBICamera(node);
            buildingInstruction.RootSubBuild.VisibleElementsCameraFitting = parser.ReadBox(node, "visibleFitting");
            buildingInstruction.RootSubBuild.OrientationReference = ReadBIOrientationReference(node, false);
            // With false, ReadBIOrientation always returns an orientation for the root, and any of
            // pivot, rotation or position that is absent reads as zero.
            buildingInstruction.RootSubBuild.Orientation = parser.ReadBIOrientation(node, false);
            // The root's steps sit inside a Steps wrapper element, unlike a nested SubBuild, whose
            // Step elements are read directly beneath it.
            buildingInstruction.RootSubBuild.Steps = ReadSteps(node.SelectSingleNode("Steps"), buildingInstruction.RootSubBuild);
            buildingInstruction.BrickGroupsSystems = loaded.brickGroupSystems;
            return buildingInstruction;
        }

        private void ReadCameras(XmlNode parentNode)
        {
            if (parentNode == null)
                return;
            var cameras = parentNode.SelectSingleNode("Cameras");
            if (cameras == null)
                return;

            foreach (XmlNode node in cameras.SelectNodes("Camera"))
            {
                var camera = loaded.AddCamera(parser.ReadReference(node, "refID"));
                camera.Name = parser.ReadString(node, "name");
                camera.Distance = parser.ReadFloat(node, "distance");
                // The pose comes from a single transformation matrix attribute when one is
                // present, otherwise from separate position and rotation attributes.
                camera.Transformation = parser.ReadTransformation(node);
                camera.Orthographic = parser.ReadBoolean(node, "orthographic");
                camera.OrthographicSize = parser.ReadFloat(node, "orthographicSize");
                camera.HorizontalFieldOfView = parser.ReadFloat(node, "fieldOfView");
            }
        }

        private void ReadBricks(XmlNode parentNode)
        {
            if (parentNode == null)
                return;
            var bricks = parentNode.SelectSingleNode("Bricks");
            if (bricks == null)
                return;

            foreach (XmlNode node in bricks.SelectNodes("Brick"))
            {
                var brick = loaded.AddBrick(parser.ReadReference(node, "refID"));
                brick.Design = parser.ReadIdentifier(node, "designID", "version");
                brick.PersistentId = parser.ReadString(node, "uuid");
                brick.DecorationBrief = parser.ReadIdentifier(node, "decorationBriefId", "decorationBriefVersion");
                brick.ItemNos = parser.ReadString(node, "itemNos");
                brick.Behaviors = ReadBehaviors(node);
                // Parts and their bones are registered while reading each brick, which is what
                // lets later explosions, arrows and orientation references find them by refID.
                brick.Parts = ReadParts(node, brick);
            }
        }

        private List<Part> ReadParts(XmlNode parentNode, Brick parent)
        {
            if (parentNode == null)
                return new List<Part>();
            var parts = new List<Part>();
            foreach (XmlNode node in parentNode.SelectNodes("Part"))
            {
                var part = loaded.AddPart(parser.ReadReference(node, "refID"));
                parts.Add(part);
                // Each part keeps a back-reference to its owning brick.
                part.Parent = parent;
                part.Design = parser.ReadIdentifier(node, "designID", "version");
                part.Surfaces = parser.ReadSurfaceDescriptions(node, "materials");
                part.Variant = parser.ReadIdentifier(node, "variantID", "");
                part.PartType = parser.ReadPartType(node, "partType");
                // Only non-sticker parts get a Decorations list. A sticker keeps its single
                // decoration inside its StickerDescription instead.
                if (part.PartType != Part.Type.sticker)
                    part.Decorations = parser.ReadDecorationDescriptions(node, "decoration");
                else
                {
                    var decorations = parser.ReadDecorationDescriptions(node, "decoration");
                    // A sticker part with zero or with several decoration entries aborts the whole
                    // load.
                    if (decorations.Count != 1)
                        throw new FormatException("Sticker parts must contain exactly one decoration: " + part.Design + " has invalid decorations: " + decorations.Count);
                    var sticker = new StickerDescription
                        {
                            StickerSheet = parser.ReadIdentifier(node, "stickerSheetId", "stickerSheetVersion"),
                            Decoration = decorations[0]
                        };
                    // ReadIdentifier yields Id 0 when stickerSheetId is absent. The sheet id is
                    // then taken from the image id; for example, an image id of 1234_5 gives sheet
                    // 1234, and the new Identifier's Revision is left unset.
                    if (sticker.StickerSheet.Id == 0)
                    {
                        // Missing Sticker sheet id, need to parse from the decorationId
                        var decorationIdParts = sticker.Decoration.ImageId.Split(new [] { '_' });
                        // An image id that does not split into exactly two pieces on underscores
                        // throws, for example 1234 or 1_2_3.
                        if (decorationIdParts.Length != 2)
                            throw new FormatException("Sticker image id is not in the expected format <stickersheetid>_<stickernumber> " + sticker.Decoration.ImageId);
                        sticker.StickerSheet = new Identifier
                            {
                                Id = Convert.ToInt32(decorationIdParts[0])
                            };
                    }
                    part.Sticker = sticker;
                }
                // Bones are registered by refID so that arrows and orientation references
                // elsewhere in the tree can point at them.
                foreach (XmlNode boneNode in node.SelectNodes("Bone"))
                {
                    var bone = loaded.AddBone(parser.ReadReference(boneNode, "refID"));
                    part.Bones.Add(bone);
                    bone.Transformation = parser.ReadTransformation(boneNode);
                    bone.Behaviors = ReadBehaviors(boneNode);
                }
            }
            return parts;
        }

        private List<Behavior> ReadBehaviors(XmlNode parentNode)
        {
            if (parentNode == null)
                return new List<Behavior>();
            var behaviorRoot = parentNode.SelectSingleNode("Behaviors");
            if (behaviorRoot == null)
                return new List<Behavior>();
            var behaviors = new List<Behavior>();
            // Every child element becomes a behavior, keeping its raw attribute collection;
            // comment and text nodes are skipped.
            foreach (XmlNode node in behaviorRoot.SelectNodes("*"))
            {
                var behavior = new Behavior();
                behavior.Name = node.Name;
                behavior.Attributes = node.Attributes;
                behaviors.Add(behavior);
            }
            return behaviors;
        }

        private void ReadGroupSystems(XmlNode parentNode)
        {
            if (parentNode == null)
                return;
            var systemsNode = parentNode.SelectSingleNode("GroupSystems");
            if (systemsNode == null)
                return;
            // Each BrickGroupSystem appends itself to the LoadMap list in document order.
            foreach (XmlNode node in systemsNode.SelectNodes("BrickGroupSystem"))
            {
                ReadBrickGroupSystem(node);
            }
        }

        private void ReadBrickGroupSystem(XmlNode brickGroupSystemNode)
        {
            if (brickGroupSystemNode == null)
                return;

            var brickGroupSystem = new BrickGroupSystem
            {
                Name = parser.ReadString(brickGroupSystemNode, "name")
            };

            foreach (XmlNode node in brickGroupSystemNode.SelectNodes("Group"))
            {
                var brickGroup = new BrickGroup
                {
                    Name = parser.ReadString(node, "name"), 
                    Behaviors = ReadBehaviors(node)
                };

                // brickRefs is a comma-separated list of brick refIDs. For example, 3,7 adds the
                // bricks registered as 3 and 7, in that order. An id that was never registered
                // throws.
                foreach (var brickRef in parser.ReadIntList(node, "brickRefs"))
                {
                    brickGroup.Bricks.Add(loaded.GetBrick(brickRef));
                }
                brickGroupSystem.Groups.Add(brickGroup);
            }

            loaded.brickGroupSystems.Add(brickGroupSystem);
        }

        private List<InBrick> ReadInBricks(XmlNode parentNode)
        {
            if (parentNode == null)
                return new List<InBrick>();
            var inBricks = new List<InBrick>();
            foreach (XmlNode node in parentNode.SelectNodes("In"))
            {
                // A missing brickRef reads as -1 and leaves the InBrick's Brick null rather than
                // failing.
                var brickRef = parser.ReadReference(node, "brickRef");
                inBricks.Add(new InBrick
                    {
                        Brick = loaded.GetBrick(brickRef), 
                        Name = parser.ReadString(node, "name"), 
                        Behaviors = ReadBehaviors(node)
                    });
            }
            return inBricks;
        }

        private List<Explode> ReadExplosions(XmlNode parentNode)
        {
            if (parentNode == null)
                return new List<Explode>();
            var explodes = new List<Explode>();
            foreach (XmlNode node in parentNode.SelectNodes("Explode"))
            {
                var explode = loaded.AddExplode(parser.ReadReference(node, "refID"));
                explodes.Add(explode);
                explode.RigTransformation = parser.ReadTransformation(node);
                // With the explosion prefix, the exploded pose is read from
                // explosionTransformation, or else from explosionPosition and explosionRotation.
                explode.ExplodedTransformation = parser.ReadTransformation(node, "explosion");
                explode.Name = parser.ReadString(node, "name");
                // Explodes are registered as they are read, so parentRef can only name an Explode
                // met earlier in the walk, such as one listed before it in the same step or one in
                // an enclosing step.
                explode.Parent = loaded.GetExplode(parser.ReadReference(node, "parentRef"));

                // Add all exploded parts with default variant
                var partsNode = node.SelectSingleNode("Parts");
                if (partsNode != null)
                {
                    // Each listed part refID becomes one ExplodedPart, kept in list order and
                    // pointing back at this explode.
                    var partsRef = parser.ReadIntList(partsNode, "partRefs");
                    foreach (var partRef in partsRef)
                    {
                        var explodedPart = new ExplodedPart
                            {
                                Parent = explode,
                                Part = loaded.GetPart(partRef)
                            };
                        explode.ExplodedParts.Add(explodedPart);
                    }
                }

                // Update variant for specific parts.
                foreach (XmlNode pvNode in node.SelectNodes("PartVariant"))
                {
                    var part = loaded.GetPart(parser.ReadInt(pvNode, "partRef"));
                    // First throws InvalidOperationException when no exploded part of this explode
                    // matches, so a PartVariant can only refine a part listed in the Parts element
                    // above it.
                    var explodedPart = explode.ExplodedParts.First(p => p.Part == part);
                    explodedPart.Variant = parser.ReadIdentifier(pvNode, "variantID", "");
                }

                // Update shape key for specific parts
                foreach (XmlNode pdNode in node.SelectNodes("PartDeformation"))
                {
                    var shapeKey = new PartDeformation
                    {
                        Type = parser.ReadString(pdNode, "type"),
                        Part = loaded.GetPart(parser.ReadReference(pdNode, "partRef")),
                    };

                    foreach (XmlNode boneNode in pdNode.SelectNodes("Bone"))
                    {
                        var pdBone = new PartDeformationBone
                        {
                            Index = parser.ReadInt(boneNode, "index"),
                            InTangent = parser.ReadVector3(boneNode, "intangent"),
                            OutTangent = parser.ReadVector3(boneNode, "outtangent"),
                            Transformation = parser.ReadTransformation(boneNode)
                        };
                        shapeKey.Bones.Add(pdBone);
                    }

                    // As with PartVariant, the deformed part must already be among this explode's
                    // exploded parts or First throws. A second deformation for the same part
                    // replaces the first one.
                    var explodedPart = explode.ExplodedParts.First(p => p.Part == shapeKey.Part);
                    explodedPart.PartDeformation = shapeKey;
                }


                // Read the arrows
                foreach (XmlNode arrowNode in node.SelectNodes("Arrow"))
                {
                    // The arrow's bone is resolved from the registry, so boneRef must name a bone
                    // registered under some part; a missing boneRef gives a null bone.
                    var arrow = new Arrow
                    {
                        Bone = loaded.GetBone(parser.ReadReference(arrowNode, "boneRef")),
                        Position = parser.ReadVector3(arrowNode, "position"),
                        Color = parser.ReadVector3(arrowNode, "color"),
                        Length = parser.ReadFloat(arrowNode, "length"),
                        HeadOffset = parser.ReadFloat(arrowNode, "headOffset"),
                        HeadTangent = parser.ReadVector3(arrowNode, "headTangent"),
                        TailOffset = parser.ReadFloat(arrowNode, "tailOffset"),
                        TailTangent = parser.ReadVector3(arrowNode, "tailTangent"),
                        HeadTip = parser.ReadBoolean(arrowNode, "headTip"),
                        TailTip = parser.ReadBoolean(arrowNode, "tailTip"),
                        Style = parser.ReadString(arrowNode, "style"),
                        ReverseDirection = parser.ReadBoolean(arrowNode, "reverseDirection")
                    };

                    explode.Arrows.Add(arrow);
                }
            }
            return explodes;
        }

        private List<Step> ReadSteps(XmlNode parentNode, SubBuild parent)
        {
            if (parentNode == null)
                return new List<Step>();
            var steps = new List<Step>();
            foreach (XmlNode node in parentNode.SelectNodes("Step"))
            {
                var step = loaded.AddStep(parser.ReadReference(node, "refID"));
                steps.Add(step);
                step.Name = parser.ReadString(node, "name");
                step.Parent = parent;
                // InBricks and Explosions are read before SubBuilds so that explosions inside a
                // nested sub-build can name this step's explodes as their parent.
                step.InBricks = ReadInBricks(node);
                step.Explosions = ReadExplosions(node);
                step.SubBuilds = ReadSubBuilds(node, step);
                step.Behaviors = ReadBehaviors(node);
                step.BICamera = ReadBICamera(node);
                step.InBricksCameraFitting = parser.ReadBox(node, "inBricksFitting");
                step.VisibleElementsCameraFitting = parser.ReadBox(node, "visibleFitting");
                step.SubBuildElementsCameraFitting = parser.ReadBox(node, "subBuildFitting");
                step.LocalOrientationReference = ReadBIOrientationReference(node, true);
                // Passing true makes this null when the step has none of pivot, rotation or
                // position, whereas sub-builds and the root always receive an orientation.
                step.LocalOrientation = parser.ReadBIOrientation(node, true);
                // LocalIndex is the zero-based position among this parent's steps; for example,
                // the third Step element gets 2.
                step.LocalIndex = steps.Count - 1;
            }
            return steps;
        }

        private List<SubBuild> ReadSubBuilds(XmlNode parentNode, Step parent)
        {
            if (parentNode == null)
                return new List<SubBuild>();
            var subBuilds = new List<SubBuild>();
            foreach (XmlNode node in parentNode.SelectNodes("SubBuild"))
            {
                var subBuild = loaded.AddSubBuild(parser.ReadReference(node, "refID"));
                subBuilds.Add(subBuild);
                subBuild.Parent = parent; 
                subBuild.Name = parser.ReadString(node, "name");
                subBuild.ExplosionArrowStyle = parser.ReadString(node, "explosionArrowStyle");
                subBuild.ExplosionArrowColor = parser.ReadString(node, "explosionArrowColor");
                subBuild.BICamera = ReadBICamera(node);
                subBuild.VisibleElementsCameraFitting = parser.ReadBox(node, "visibleFitting");
                subBuild.OrientationReference = ReadBIOrientationReference(node, false);
                // ReadBIOrientation converts the rotation attribute from degrees to radians; for
                // example, 90 becomes about 1.5708.
                subBuild.Orientation = parser.ReadBIOrientation(node, false);
                subBuild.Behaviors = ReadBehaviors(node);
                // The sub-build's Step children are read directly from the SubBuild element, and
                // each of those may hold further sub-builds, so the recursion follows the tree to
                // any depth.
                subBuild.Steps = ReadSteps(node, subBuild);
            }
            return subBuilds;
        }

        private BICamera ReadBICamera(XmlNode node)
        {
            // A missing cameraRef gives -1 and so no custom camera. A missing cameraType falls
            // back to inherited, and a present one may be written as the enum name or as its
            // number. A missing focus point or distance reads as zero.
            return new BICamera
            {
                CustomCamera = loaded.GetCamera(parser.ReadReference(node, "cameraRef")),
                CameraType = parser.ReadBICameraType(node, "cameraType"),
                FocusPoint = parser.ReadVector3(node, "cameraFocusPoint"),
                CameraDistance = parser.ReadFloat(node, "cameraDistance")
            };
        }

        private BIOrientationReference ReadBIOrientationReference(XmlNode node, bool isStep)
        {
            // Built with isStep so that, when originRef is missing or empty, the object is
            // returned exactly as the constructor set it up.
            var orientationReference = new BIOrientationReference(isStep);
            var originRefString = parser.ReadString(node, "originRef");
            if (string.IsNullOrEmpty(originRefString))
                return orientationReference;
            // The comparison is case-sensitive, so only the exact lowercase none clears the
            // reference. Both branches switch inheritance off.
            if (string.Compare(originRefString, "none", false) == 0)
            {
                orientationReference.OrientationReference = null;
                orientationReference.Inherit = false;
            }
            else
            {
                // Any other value must parse as an integer bone refID, else Int32.Parse throws
                // FormatException. The value -1 yields a null bone, just as none does.
                orientationReference.OrientationReference = loaded.GetBone(Int32.Parse(originRefString));
                orientationReference.Inherit = false;
            }
            return orientationReference;
        }
    }
}
