using System;
using RSG;

namespace LEGO.LEGOID
{
	/// <summary>
	/// Account lifecycle calls; watch OnAuthenticationChanged rather than polling IsAuthenticated.
	/// </summary>
	public interface ILEGOIDService
	{
		bool IsAuthenticated { get; }

		/// <summary>
		/// Event is invoked when the users authentication status changes.
		/// </summary>
		event Action OnAuthenticationChanged;

		/// <summary>
		/// The adult flag selects the adult flow, while the parameterless overloads are obsolete.
		/// </summary>
		IPromise Register(bool adult);
		[Obsolete("Register() is deprecated, please use Register(bool adult) instead.")]
		IPromise Register();
		IPromise Login(bool adult);
		[Obsolete("Login() is deprecated, please use Login(bool adult) instead.")]
		IPromise Login();
		IPromise Logout();
		[Obsolete("Upgrade() is deprecated, please use Upgrade(bool adult) instead.")]
		IPromise Upgrade();
		IPromise Upgrade(bool adult);
		IPromise EditProfile();
		IPromise CreateGuestAccount();
		/// <summary>
		/// Event is invoked when IDService is initialized.
		/// </summary>
		event Action OnInitialized;
	}
}
