/*
 * Three tracking levels: full, lite, or off.
 */
namespace LEGO.Tracking
{
	public enum TrackingMode
	{
		Full,
		Lite,
		Off
	}
}
