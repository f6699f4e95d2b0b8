/*
 * Title plus image and badge URLs; SetData fetches both and saves the badge.
 */
namespace SpaceApp.Models {
    public class MissionIntro {
        public string title { get; set; }
        public string image { get; set; }
        public string badge { get; set; }
    }
}
