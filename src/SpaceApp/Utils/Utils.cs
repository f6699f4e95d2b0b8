/*
 * Badge helpers: save a sprite's texture as a PNG under the persistent data path, and wrap a
 * texture as a centred sprite.
 */
using UnityEngine;

namespace SpaceApp.Utils {
	public static class Utils {

		public static string SaveBadgeForMission(int missionIndex, Sprite badge) {
			string fileName = GetBadgePathForMission(missionIndex);
			byte[] png = badge.texture.EncodeToPNG();
			System.IO.File.WriteAllBytes(fileName, png);
			return fileName;
		}

		public static string GetBadgePathForMission(int missionIndex) {
			// Index 0 gives mission_0_badge.png, but SetData passes index + 1.
			return Application.persistentDataPath + "/mission_" + missionIndex + "_badge.png";
		}

		public static Sprite GetSpriteFromTexture(Texture2D tex) {
			return Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
		}
	}
}
