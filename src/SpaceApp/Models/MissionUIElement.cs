/*
 * Base x/y position shared by text, photo, button and badge placement.
 */
namespace SpaceApp.Models {
    public class MissionUIElement {
        public float x { get; set; }
        public float y { get; set; }
    }
}
