namespace LEGO.Core.Boost.Models
{
	/// <summary>
	/// The friends a project is shared with, one page at a time.
	/// </summary>
	public class FriendShareListModel
	{
	}
}
