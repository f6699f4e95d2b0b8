/*
 * Lists plain handling plus the texture and asset bundle cases.
 */
namespace LEGO.Core.Network
{
	public enum SpecialNetworkObjectHandling
	{
		None,
		Texture,
		AssetBundle
	}
}
