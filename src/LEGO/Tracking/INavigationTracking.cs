/*
 * Records screen states, optionally with integer metrics, and jumps to another app or URL.
 */
using System.Collections.Generic;

namespace LEGO.Tracking
{
	public interface INavigationTracking
	{
		void TrackState(string statename);
		void TrackState(string statename, Dictionary<string, int> metrics);
		void JumpToApp(string appname);
		void BrowseToUrl(string url);
	}
}
