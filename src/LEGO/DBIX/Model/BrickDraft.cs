/*
 * Builds a compound entity for one brick. Its data entities are the geometry bundle assets of the
 * brick's parts and, if the brick has one, its compound decoration asset, both requested from
 * AssetCache. The second constructor skips that work: it takes the given entities and marks the
 * draft complete. Base entities are always empty, and reading the recipe does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LEGO.Base;
using LEGO.Base.Assets;
using LEGO.DBILib;

namespace LEGO.DBIX.Model
{
    /// <summary>
    /// A Draft is a CompoundEntity which holds all information about one flexible Brick
    /// </summary>
    public class BrickDraft : CompoundEntity
    {
        public DBILib.Brick Brick { get; private set; }

        public BrickDraft(DBILib.Brick brick) : base(true)
        {
            Brick = brick;
        }

        public BrickDraft(DBILib.Brick brick, params Entity[] resourceEntities) : base(true)
        {
            Brick = brick;
            _dataEntities = resourceEntities;
            EntityStatus = EntityStatus.Complete;
        }

        protected override void PopulateBaseEntities()
        {
            _baseEntities = new Entity[] { };
        }

        protected override void ReadRecipe()
        {
        }

        protected override void PopulateDataEntities()
        {
            List<Entity> dataEntities = new List<Entity>();

            List<Tuple<string, string>> bricks = new List<Tuple<string, string>>();
            foreach (var p in Brick.Parts)
            {
                string revision = p.Design.Revision;
                // A non-zero variant id adds the variant ahead of the design, and both get a null
                // revision. For example, design 3001 with revision "2" and variant 0 gives
                // ("3001","2"). With variant 5 it gives ("5",null) and then ("3001",null).
                if (p.Variant.Id != 0)
                {
                    // swap important so the order of the created entities is correct
                    bricks.Add(new Tuple<string, string>(p.Variant.Id.ToString(), null));
                    revision = null;
                }

                bricks.Add(new Tuple<string, string>(p.Design.Id.ToString(), revision));
            }

            dataEntities.AddRange(AssetCache.GetAddBundleAssets<BrickGeometryAsset>(bricks.ToArray()));

            // A decoration id of 0 means the brick has no decoration, so no decoration asset is
            // requested.
            if (Brick.DecorationBrief.Id != 0)
            {
                Tuple<string, string> decoArt = new Tuple<string, string>(Brick.DecorationBrief.Id.ToString(), Brick.DecorationBrief.Revision);
                dataEntities.AddRange(AssetCache.GetAddBundleAssets<CompoundDecorationAsset>(decoArt));
            }

            // remove duplicates
            _dataEntities = dataEntities.Distinct().ToArray();
        }

        public override float Progress()
        {
            // Progress is computed only over the data entities, because base entities are always
            // empty.
            return RequestOperator.GetNormalizedEntityProgress(_dataEntities);
        }
    }
}
