/*
 * Enumerates the HTTP verbs that network requests can use.
 */
namespace LEGO.Core.Network
{
	public enum HTTPMethod
	{
		GET,
		POST,
		DELETE,
		CREATE,
		HEAD,
		PUT
	}
}
