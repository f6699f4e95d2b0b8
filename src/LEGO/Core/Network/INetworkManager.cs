/*
 * Groups the HTTP client and the connectivity monitor behind one read-only access point.
 */
using LEGO.Core.Network.Connectivity;

namespace LEGO.Core.Network
{
	public interface INetworkManager
	{
		IHTTPService HTTPService { get; }
		IConnectivityService ConnectivityService { get; }
	}
}
