/*
 * Missions lists mission flags; in each MissionScreen, the first set field, checked as video,
 * camera, badge, then image, picks its steps.
 */
using System.Collections.Generic;

namespace SpaceApp.Models
{

	public class Missions
	{
		public List<BasicMission> missions { get; set; }
    
	}


	public class MissionScreen
	{
	    public MissionVideo video { get; set; }
	    public MissionPhoto image { get; set; }
	    public MissionNextButton nextbutton { get; set; }
	    public MissionText text { get; set; }
	    /// <summary>
	    /// Null or false adds no photo steps.
	    /// </summary>
	    public bool? camera { get; set; }
	    public MissionUIElement badge { get; set; }
	}

}
