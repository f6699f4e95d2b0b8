/*
 * Exposes a session identifier string through a read-only property.
 */
namespace LEGO.Tracking
{
	public interface ISessionHandler
	{
		string GetSessionID { get; }
	}
}
