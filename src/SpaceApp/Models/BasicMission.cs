/*
 * MissionDataHolder.InitializeMissions creates a Mission only where active is true.
 */
namespace SpaceApp.Models {
    public class BasicMission {
        public int index { get; set; }
        public bool active { get; set; }
    }
}
