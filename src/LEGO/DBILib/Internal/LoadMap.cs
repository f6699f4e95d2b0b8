/*
 * Keeps one table per object kind that maps an LXFML refID to the object created for it, so
 * elements parsed later can turn integer references into objects built earlier. Each Add method
 * creates a fresh object, registers it and returns it for the caller to fill in, and each Get
 * method looks one up. A refID is unique only within its own kind, so a brick and a part may share
 * the same number. A lookup works only after the matching Add has run, and this fixes the order in
 * which the loader reads the document's sections.
 */
using System;
using System.Collections.Generic;

namespace LEGO.DBILib.Internal
{
    internal class LoadMap
    {
        /// <summary>
        /// Keys are refIDs. Values are the same instances the Add methods return, so anything the
        /// caller sets on a returned object is also seen through the Get methods.
        /// </summary>
        private Dictionary<int, CameraInfo> cameras { get; } = new Dictionary<int, CameraInfo>();
        private Dictionary<int, Brick> bricks { get; } = new Dictionary<int, Brick>();
        private Dictionary<int, Part> parts { get; } = new Dictionary<int, Part>();
        private Dictionary<int, Bone> bones { get; } = new Dictionary<int, Bone>();
        private Dictionary<int, SubBuild> subBuilds { get; } = new Dictionary<int, SubBuild>();
        private Dictionary<int, Explode> explodes { get; } = new Dictionary<int, Explode>();
        private Dictionary<int, Step> steps { get; } = new Dictionary<int, Step>();
        /// <summary>
        /// Filled directly by the loader rather than through an Add method, and handed as this same
        /// list to the finished BuildingInstruction.
        /// </summary>
        public List<BrickGroupSystem> brickGroupSystems { get; } = new List<BrickGroupSystem>();

        public CameraInfo AddCamera(Int32 refId)
        {
            // -1 is what ReadReference yields for a missing refID attribute, so an element without
            // one is rejected here. A refID already used for this kind makes Dictionary.Add throw
            // ArgumentException instead.
            if (refId == -1)
                throw new FormatException("Invalid refId: " + refId);
            var camera =  new CameraInfo();
            cameras.Add(refId, camera);
            return camera;
        }

        public Brick AddBrick(Int32 refId)
        {
            if (refId == -1)
                throw new FormatException("Invalid refId: " + refId);
            var brick =  new Brick();
            bricks.Add(refId, brick);
            return brick;
        }

        public Part AddPart(Int32 refId)
        {
            if (refId == -1)
                throw new FormatException("Invalid refId: " + refId);
            var part = new Part();
            parts.Add(refId, part);
            return part;
        }

        public Bone AddBone(Int32 refId)
        {
            if (refId == -1)
                throw new FormatException("Invalid refId: " + refId);
            var bone = new Bone();
            bones.Add(refId, bone);
            return bone;
        }

        public SubBuild AddSubBuild(Int32 refId)
        {
            if (refId == -1)
                throw new FormatException("Invalid refId: " + refId);
            var subBuild = new SubBuild();
            subBuilds.Add(refId, subBuild);
            return subBuild;
        }

        public Step AddStep(Int32 refId)
        {
            if (refId == -1)
                throw new FormatException("Invalid refId: " + refId);
            var step = new Step();
            steps.Add(refId, step);
            return step;
        }

        public Explode AddExplode(Int32 refId)
        {
            if (refId == -1)
                throw new FormatException("Invalid refId: " + refId);
            var explode = new Explode();
            explodes.Add(refId, explode);
            return explode;
        }

        public CameraInfo GetCamera(int refId)
        {
            // -1 marks an absent reference and maps to null. Any other id that was not registered
            // earlier throws KeyNotFoundException from the dictionary indexer.
            return refId == -1 ? null : cameras[refId];
        }

        public Brick GetBrick(int refId)
        {
            return refId == -1 ? null : bricks[refId];
        }

        public Part GetPart(int refId)
        {
            return refId == -1 ? null : parts[refId];
        }

        public Bone GetBone(int refId)
        {
            return refId == -1 ? null : bones[refId];
        }

        public SubBuild GetSubBuild(int refId)
        {
            return refId == -1 ? null : subBuilds[refId];
        }

        public Explode GetExplode(int refId)
        {
            return refId == -1 ? null : explodes[refId];
        }
    }
}
