/*
 * Account levels with explicit values 0, 10 and 20, ordered ascending.
 */
namespace LEGO.LEGOID
{
	public enum AuthorizationLevel
	{
		None = 0,
		PlayAccount = 10,
		EmailVerified = 20,
	}
}
