/*
 * Collects the brick geometry assets a sub-build's steps use. ReadRecipe gathers the variant IDs
 * from PathBI, and PopulateDataEntities requests one geometry bundle per variant, so ReadRecipe
 * has to run first. There are no base entities, and Progress is computed over the geometry
 * entities alone.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using LEGO.Base;
using LEGO.Base.Assets;
using LEGO.DBIX.Storage;

namespace LEGO.DBIX.Model
{
    public class ExplosionsDraft : CompoundEntity
    {
        HashSet<int> _variants;

        public DBILib.SubBuild PathBI { get; private set; }

        public ExplosionsDraft(DBILib.SubBuild pathBI) : base(true)
        {
            PathBI = pathBI;
        }

        protected override void PopulateBaseEntities()
        {
            _baseEntities = new Entity[] { };
        }

        protected override void ReadRecipe()
        {
            _variants = PathBI.GetVariantIDsInSteps();
        }

        protected override void PopulateDataEntities()
        {
            var localBricks = new List<Entity>();

            foreach (var variant in _variants)
            {
                // Each variant ID becomes a bundle tag with an empty second part. Geometry that
                // several variants return is kept once by the Distinct below.
                var tag = new Tuple<string, string>(variant.ToString(), string.Empty);
                localBricks.AddRange(AssetCache.GetAddBundleAssets<BrickGeometryAsset>(new[] { tag }));
            }

            _dataEntities = localBricks.Distinct().ToArray();
        }

        #region LoadingManager inherited interface

        public override float Progress()
        {
            return RequestOperator.GetNormalizedEntityProgress(_dataEntities);
        }

        #endregion
    }
}
