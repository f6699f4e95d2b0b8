/*
 * Authentication provider contract: it is refreshed from a user profile, adds credentials to
 * outgoing request configs, checks responses through a promise, and raises an event when an
 * unauthorized reply arrives.
 */
using LEGO.LEGOID;
using LEGO.Core.Network;
using RSG;

namespace LEGO.Core.Authentication
{
	public delegate void UnauthorizedReceivedEventHandler();

	public interface IAuthenticationProvider
	{
		int AuthorizationLevel { get; }

		void UpdateAuthentication(IUserProfile userProfile);

		void AddAuthentication(HTTPRequestConfig httpRequestConfig);

		IPromise ValidateAuthenticationResponse(HTTPResponse response);

		event UnauthorizedReceivedEventHandler ReceivedUnauthorized;
	}
}
