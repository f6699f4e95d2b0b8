/*
 * Mission.SetData keeps Url_WebM only when Url and Url_WebM are both non-null.
 */
namespace SpaceApp.Models
{

	public class MediaPlayerResponse
	{
		public int length { get; set; }
		public string Url { get; set; }
		public string Url_WebM { get; set; }
	}

}
