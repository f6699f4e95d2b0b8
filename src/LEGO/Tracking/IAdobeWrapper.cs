/*
 * Analytics surface: toggle logging, set context, collect or pause lifecycle data, and track
 * actions and states, each with string context data.
 */
using System.Collections.Generic;

namespace LEGO.Tracking
{
	public interface IAdobeWrapper
	{
		void Logging(bool enable);
		void SetContext();
		void CollectLifecycleData( Dictionary<string, string> cdata );
		void PauseCollectingLifecycleData();
		void TrackAction( string action, Dictionary<string, string> cdata );
		void TrackState(string state, Dictionary<string, string> cdata);
	}
}
