namespace LEGO.Core.Network
{
	/// <summary>
	/// The answer to one request.
	/// </summary>
	public class HTTPResponse
	{
	}
}
