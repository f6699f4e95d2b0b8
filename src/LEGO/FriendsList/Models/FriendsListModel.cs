namespace LEGO.FriendsList.Models
{
	/// <summary>
	/// A list of friends or of pending friend requests.
	/// </summary>
	public class FriendsListModel
	{
	}
}
