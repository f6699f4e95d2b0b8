using LEGO.LEGOID.Models;
using RSG;

namespace LEGO.LEGOID
{
	/// <summary>
	/// Holds authentication data and an access token, with refresh, clear and active-session
	/// checks.
	/// </summary>
	public interface ISession
	{
		IPromise Refresh();
		bool HasActiveSession();
		void Clear();
		void SetAuthData(AuthenticationModel authenticationModel);

		string AccessToken { get; }

	}
}
