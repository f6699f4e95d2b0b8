/*
 * Tracks actions, navigation and custom events with string dictionaries; one custom overload also
 * takes integer-keyed integer event counts, and a helper reshapes input strings to a naming
 * convention.
 */
using System.Collections.Generic;

namespace LEGO.Tracking
{
	public interface ITrackingService
	{
		void TrackAction(string actionName, Dictionary<string, string> dict);
		void TrackNavigation(string statename, Dictionary<string, string> dict);
		void TrackCustom(Dictionary<string, string> dict);
		void TrackCustom(string name, Dictionary<string, string> dict);
		void TrackCustom(string name, Dictionary<string, string> dict, Dictionary<int, int> events);
		string EnforceNamingConvention(string inputvalue);
	}
}
