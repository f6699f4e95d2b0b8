/*
 * Loads a sticker as a brick draft whose assets come from a sticker sheet rather than from base
 * entities. ReadRecipe takes the sticker number from the decoration image id. PopulateDataEntities
 * fills three data entities in a fixed order: the diecut geometry (keyed by the first part's
 * design id), the deformed geometry (keyed by the brick's persistent id), and the decoration.
 */
using System.Linq;
using UnityEngine;
using LEGO.Base;
using LEGO.Base.Assets;
using LEGO.DBILib;

namespace LEGO.DBIX.Model {
	public class StickerDraft : BrickDraft {
		public string StickerNumber { get; private set; }
		private StickerSheetAsset _stickerSheet;

		public StickerDraft(StickerSheetAsset stickerSheet, Brick brick) : base(brick) {
			_stickerSheet = stickerSheet;
		}

		public string GetStickerSheetID() {
			return _stickerSheet.Args.ID;
		}

		protected override void PopulateBaseEntities() {
			// A sticker has no base entities, so an empty array is used here.
			_baseEntities = new Entity[0];
		}

		protected override void ReadRecipe() {
			// This takes the second field of the image id split on '_'; for "x_123_y" it gives
			// "123". An id with no underscore throws.
			StickerNumber = Brick.GetStickerDecorationDescription().ImageId.Split(new char[] { '_' })[1];
		}

		protected override void PopulateDataEntities() {
			_dataEntities = new Entity[3];

			var diecutFN = Brick.Parts.First().Design.Id.ToString();
			var deformFN = Brick.PersistentId;
			var stickerCode = Brick.GetStickerDecorationDescription().ImageId;

			var stickerDiecutGO = _stickerSheet.GetStickerGeometry(diecutFN);
			var stickerDeformGO = _stickerSheet.GetStickerGeometry(deformFN);
			var stickerDeco = _stickerSheet.GetStickerDeco(stickerCode);

			if(stickerDiecutGO == null) {
				LEGOLogger.LogWarning("Diecut '{0}' of sticker ID '{1}' missing in sticker sheet '{2}'", diecutFN, StickerNumber, _stickerSheet.Args.ID);
			}
			if(stickerDeformGO == null) {
				LEGOLogger.LogWarning("Deformed sticker '{0}' of sticker ID '{1}' missing in sticker sheet '{2}'", deformFN, StickerNumber, _stickerSheet.Args.ID);
			}
			if(stickerDeco == null) {
				LEGOLogger.LogWarning("Sticker Deco '{0}' of sticker ID '{1}' missing in sticker sheet '{2}'", stickerCode, StickerNumber, _stickerSheet.Args.ID);
			}

			// Missing assets are logged above but still wrapped, so each index keeps its meaning.
			_dataEntities[0] = new BrickGeometryAsset(stickerDiecutGO);
			_dataEntities[1] = new BrickGeometryAsset(stickerDeformGO);
			_dataEntities[2] = new DecorationAsset(stickerDeco);
		}

		public override float Progress() {
			// Progress always reports 1, since sticker assets come from an already loaded sheet.
			return 1f;
		}
	}
}
