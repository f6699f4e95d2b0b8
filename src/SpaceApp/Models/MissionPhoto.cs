/*
 * Image URL, position and height; SetData truncates the height to an int.
 */
namespace SpaceApp.Models {
    public class MissionPhoto : MissionUIElement {
        public string url { get; set; }
        public float height { get; set; }
    }
}
