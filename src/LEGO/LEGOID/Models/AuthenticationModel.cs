namespace LEGO.LEGOID.Models
{
	/// <summary>
	/// The authentication data a session is set from.
	/// </summary>
	public class AuthenticationModel
	{
	}
}
