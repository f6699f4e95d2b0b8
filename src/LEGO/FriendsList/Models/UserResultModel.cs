namespace LEGO.FriendsList.Models
{
	/// <summary>
	/// One user found by a search.
	/// </summary>
	public class UserResultModel
	{
	}
}
