namespace LEGO.Core.Network
{
	/// <summary>
	/// Everything one request needs; authentication providers add their credentials to it.
	/// </summary>
	public class HTTPRequestConfig
	{
	}
}
