/*
 * Video id that SetData passes to GetMediaPlayer to fetch playback URLs.
 */
namespace SpaceApp.Models {
	public class MissionVideo {
		public string videoid { get; set; }
	}
}
