/*
 * Intro plus screens; Mission.SetData expects one load per screen, plus three.
 */
using System.Collections.Generic;

namespace SpaceApp.Models {
    public class MissionDetail {
        public MissionIntro intro { get; set; }
        public List<MissionScreen> screens { get; set; }
    }
}
