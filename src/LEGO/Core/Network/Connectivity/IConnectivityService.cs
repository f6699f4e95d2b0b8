/*
 * Exposes the current connection state, an on-demand check that resolves to a bool, and a change
 * event carrying the new state.
 */
using RSG;

namespace LEGO.Core.Network.Connectivity
{
	public delegate void ConnectivityChangedEventHandler( bool isConnected );

	public interface IConnectivityService
	{
		bool IsConnected { get; }
		IPromise<bool> CheckConnectivity();
		event ConnectivityChangedEventHandler ConnectivityChanged;
	}
}
