/*
 * Adds an arrow flag to the position SetData stores for image steps.
 */
namespace SpaceApp.Models {
    public class MissionNextButton : MissionUIElement {
        public bool arrow { get; set; }
    }
}
