/*
 * Enumerates asset load sources; NONE is first, so it is the enum's default value.
 */
using RSG;
using LEGO.Core.Services;

namespace LEGO.Base.Assets
{
	public enum LoadMethod
	{
		NONE,
		FILESYSTEM,
		RESOURCES,
		WEB,
		STREAMING_ASSETS
	}
	
}
