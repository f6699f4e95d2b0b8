/*
 * Loads what one building path needs. Sticker sheet assets are its base entities, and its data
 * entities are one BrickDraft or StickerDraft per brick plus an ExplosionsDraft. Brick drafts are
 * shared through BrickStore, keyed by the brick's resource tag, so a brick already drafted by
 * another path is reused. PopulateDataEntities reads _stickerSheets and ExplosionDraft, so
 * PopulateBaseEntities and ReadRecipe must run before it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using LEGO.Base;
using LEGO.Base.Assets;
using LEGO.DBIX.Storage;

namespace LEGO.DBIX.Model
{
    public class PathDraft : CompoundEntity
    {
        Dictionary<string, StickerSheetAsset> _stickerSheets;

        readonly string _skuID;
        readonly string _vxID;
        
        public DBILib.SubBuild PathBI { get; private set; }
        public ExplosionsDraft ExplosionDraft { get; private set; }
        public List<DBILib.Brick> AllPathBricks { get; private set; }

        public string SKUID => _skuID;
        public string VXID => _vxID;

        public PathDraft(DBILib.SubBuild pathBI, string skuID, string modelVxID)
            : base(DbixApplication.InterruptProgressOnFail)
        {
            PathBI = pathBI;
            
            _skuID = skuID;
            _vxID = modelVxID;

            _stickerSheets = new Dictionary<string, StickerSheetAsset>();
            // The brick list is taken once here, so later changes to the sub-build are not seen by
            // the populate steps.
            AllPathBricks = PathBI.GetSubBuildBricks();
        }

        #region CompoundXMLAsset implementation
        protected override void PopulateBaseEntities()
        {
            foreach (var brick in AllPathBricks)
            {
                if (brick.IsStickerBrick())
                {
                    string sheetTag = brick.GetStickerSheet().Id.ToString();
                    // The bundle tag pairs SKU_VX_sheet with the sheet revision; for example, SKU
                    // "6", VX "AB" and sheet 7 give "6_AB_7". Only the first asset fetched for
                    // each sheet ID is kept.
                    var tag = new Tuple<string, string>(_skuID + "_" + _vxID + "_" + sheetTag, brick.GetStickerSheet().Revision);
                    Asset sheetAsset = AssetCache.GetAddBundleAssets<StickerSheetAsset>(new[] { tag })[0];
                    if (!_stickerSheets.ContainsKey(sheetTag))
                    {
                        _stickerSheets[sheetTag] = sheetAsset as StickerSheetAsset;
                    }
                }
            }
            _baseEntities = _stickerSheets.Values.ToArray();
        }

        protected override void ReadRecipe()
        {
            // Load explosions from bricks
            ExplosionDraft = new ExplosionsDraft(PathBI);
        }

        protected override void PopulateDataEntities()
        {
            var localBricks = new List<Entity>();

            if(PathBI != null)
            {
                foreach (var brick in AllPathBricks)
                {
                    var id = brick.ResourceTag();

                    BrickDraft brickDraft = null;
                    if (!BrickStore.GetBrickDraft(id, out brickDraft))
                    {
                        if (brick.IsStickerBrick())
                        {
                            // Sticker bricks find their sheet by ID in _stickerSheets, which
                            // PopulateBaseEntities must already have filled for that sheet.
                            brickDraft = new StickerDraft(_stickerSheets[brick.GetStickerSheet().Id.ToString()], brick);
                        }
                        else
                        {
                            brickDraft = new BrickDraft(brick);
                        }
                        BrickStore.AddBrickDraft(id, brickDraft);
                    }

                    localBricks.Add(brickDraft);
                }
            }

            // The explosion draft is added last. Distinct then drops repeated brick drafts where
            // several bricks share a resource tag.
            localBricks.Add(ExplosionDraft);

            _dataEntities = localBricks.Distinct().ToArray();
        }
        #endregion

        #region LoadingManager inherited interface
        public override float Progress()
        {
            return RequestOperator.GetNormalizedEntityProgress(_dataEntities);
        }
        #endregion
    }
}
