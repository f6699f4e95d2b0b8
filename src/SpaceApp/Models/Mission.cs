using System;
using System.Collections.Generic;
using SpaceApp.Models;
using SpaceApp.Network;
using SpaceApp.Utils;
using UnityEngine;

namespace SpaceApp.Models {
    /// <summary>
    /// Filled at runtime by SetData; broadcasts msgDoneLoadingMission with its index once the
    /// counted loads reach StuffToLoad.
    /// </summary>
    [CreateAssetMenu(fileName = "New Mission", menuName = "Missions/Blank")]
    public class Mission : ScriptableObject {

		public List<StepType> steps;
		public int index;
		public Sprite preview;
		public Sprite reward;
		public List<Sprite> imagesWithoutText;
		public List<Sprite> imageWithText;
		public List<MissionText> textsOnImages;
		public List<MissionUIElement> nextButtonPositions;
		public List<Vector2> backgroundImageCoords;
		public List<int> backgroundImageHeights;
		public List<string> videos;
		public string title;

		private int _stuffLoaded;
		private int StuffToLoad;
		private int StuffLoaded {
			get {
				return _stuffLoaded;
			}
			set {
				_stuffLoaded = value;
				// Zero is excluded so the reset never broadcasts while StuffToLoad is still zero.
				if (_stuffLoaded != 0 && _stuffLoaded == StuffToLoad) {
					Messenger<int>.Broadcast("msgDoneLoadingMission", index);
				}
			}
		}
    
    
        public void SetData(int index, MissionDetail detail) {

			this.index = index;

			title = detail.intro.title;

			StuffLoaded = 0;
			// With 5 screens the total is 8; each screen counts once, and this class once when
			// SetData has gone through every screen.
			StuffToLoad = detail.screens.Count + 3; // +1 = preview, +1 = reward/icon, +1 = this class

			Singleton<WebRequests>.Instance.GetImage(detail.intro.image, (sprite) => {
				preview = sprite;
				++StuffLoaded;
			});

			Singleton<WebRequests>.Instance.GetImage(detail.intro.badge, (sprite) => {
				reward = sprite;
				// The file name uses index + 1, so mission 0 saves as mission_1_badge.png.
				Utils.Utils.SaveBadgeForMission(this.index + 1, sprite);
				++StuffLoaded;
			});


			this.steps = new List<StepType>(detail.screens.Count + 2); // +2 for start and
    		imagesWithoutText = new List<Sprite>();
			imageWithText = new List<Sprite>();
			textsOnImages = new List<MissionText>();
			nextButtonPositions = new List<MissionUIElement>();
			backgroundImageCoords = new List<Vector2>();
			backgroundImageHeights = new List<int>();
			videos = new List<string>();

			foreach (var item in detail.screens) {

				if (item.video != null) {
					steps.Add(StepType.VIDEO);

					// NOTE: Videos response might not be deterministic, so we need to put a tag for which responses
					// correspond to videos. If we get a "load done" without certainty of the video responses being the last to
					// load, there will be a split second of "done loading" when in reality it is not.
					videos.Add(null);
					var videoIndex = videos.Count - 1; // NOTE: This works because there is no removal of slide steps
					Singleton<WebRequests>.Instance.GetMediaPlayer(item.video.videoid, false, (mpr) => {
						// An empty string marks a failed or partial response; null means the
						// request has not answered yet.
						if (mpr != null && mpr.Url != null && mpr.Url_WebM != null) videos[videoIndex] = mpr.Url_WebM;
						else videos[videoIndex] = "";
						StuffLoaded++;
					});

					continue;
				}

				// Only an explicit true makes photo steps; nothing is downloaded, so it counts as
				// loaded at once.
				if (item.camera != null && item.camera.Value) {
					steps.Add(StepType.TAKE_PHOTO);
					steps.Add(StepType.PHOTO_PREVIEW);
					++StuffLoaded;
					continue;
				}

				if (item.badge != null) {
					steps.Add(StepType.BADGE);
					textsOnImages.Add(item.text);
					nextButtonPositions.Add(item.badge);
					// The null placeholder reserves a slot so each callback fills its own screen,
					// whatever order the responses arrive in.
					imageWithText.Add(null);
					var imageIndex = imageWithText.Count - 1;
					// Badge screens add a coordinate but no height, so these two lists can differ
					// in length.
					backgroundImageCoords.Add(new Vector2(item.image.x, item.image.y));
					Singleton<WebRequests>.Instance.GetImage(item.image.url, (sprite) => {
						imageWithText[imageIndex] = sprite;
						++StuffLoaded;
					});
					continue;
				}

				// A screen with none of these fields adds no step; it counts as loaded at once.
				if (item.image == null) {
					++StuffLoaded;
					continue;
				}

				if (item.text == null) {

					steps.Add(StepType.IMAGE_NO_TEXT);
					nextButtonPositions.Add(item.nextbutton);
					imagesWithoutText.Add(null);
					var imageIndex = imagesWithoutText.Count - 1;
					backgroundImageCoords.Add(new Vector2(item.image.x, item.image.y));
					backgroundImageHeights.Add((int)item.image.height);

					Singleton<WebRequests>.Instance.GetImage(item.image.url, (sprite) => {
						imagesWithoutText[imageIndex] = sprite;
						++StuffLoaded;
					});

				}
				else {
					// We want to start a web request in background to prepare for the moment she need it
					steps.Add(StepType.IMAGE_WITH_TEXT);
					textsOnImages.Add(item.text);
					nextButtonPositions.Add(item.nextbutton);
					imageWithText.Add(null);
					var imageIndex = imageWithText.Count - 1;
					backgroundImageCoords.Add(new Vector2(item.image.x, item.image.y));
					backgroundImageHeights.Add((int)item.image.height);

					Singleton<WebRequests>.Instance.GetImage(item.image.url, (sprite) => {
						imageWithText[imageIndex] = sprite;
						++StuffLoaded;
					});
				}
			}
			++StuffLoaded;
		}
    }

	/// <summary>
	/// Inactive missions keep a null slot so list indices match the listed missions.
	/// </summary>
	public static class MissionDataHolder {
		private static List<Mission> missionData;

		static MissionDataHolder() {
			missionData = new List<Mission>(8);
		}

		public static void InitializeMissions(Missions missions) {
			foreach (BasicMission item in missions.missions) {
				if (item.active == true) {
					missionData.Add(new Mission());
				}
				else {
					missionData.Add(null);
				}
			}
		}

		public static void SetMission(int index, MissionDetail missionDetail) {
			var mission = missionData[index];
			if (mission != null) mission.SetData(index, missionDetail);
		}

		public static Mission GetMission(int index) {
			return missionData[index];
		}

		public static bool IsMissionActive(int index) {
			if (missionData.Count <= index) return false;
			return missionData[index] != null;
		}
		
	}
}
