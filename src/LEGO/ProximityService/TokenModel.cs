namespace LEGO.ProximityService
{
	/// <summary>
	/// A proximity token.
	/// </summary>
	public class TokenModel
	{
	}
}
