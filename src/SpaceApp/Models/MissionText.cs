/*
 * Text content, position and size, stored for badge and text-on-image steps.
 */
namespace SpaceApp.Models {
    public class MissionText : MissionUIElement {
        public string content { get; set; }
        public float width { get; set; }
        public float height { get; set; }
    }
}
