/*
 * Enum keys for accepted content and for the request and response header fields the network layer
 * uses.
 */
namespace LEGO.Core.Network
{
	public enum HTTPHeaderAcceptedContent
	{
		JSON
	}

	public enum HTTPHeaderResponseField
	{
		ETag,
		LastModified
	}

	public enum HTTPHeaderRequestField
	{
		IfModifiedSince,
		ContentType,
		Accept
	}
}
