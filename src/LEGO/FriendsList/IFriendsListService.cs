using System.Collections.Generic;
using LEGO.FriendsList.Models;
using RSG;

namespace LEGO.FriendsList
{
	/// <summary>
	/// Friend search, friend lists and friend request actions; every call is asynchronous.
	/// </summary>
	public interface IFriendsListService
	{
		/// <summary>
		/// Search for a user
		/// </summary>
		/// <param name="keywords">The search keywords, a display name probably</param>
		/// <returns>If successful, a list of users</returns>
		IPromise<IEnumerable<UserResultModel>> GetUserResults( string keywords );

		/// <summary>
		/// Get list of friends. If successful, a list of friends
		/// </summary>
		/// <returns>If successful, a list of friends</returns>
		IPromise<FriendsListModel> GetFriends();

		/// <summary>
		/// Get list of pending friend requests
		/// </summary>
		/// <returns>If successful, a list of poending friends</returns>
		IPromise<FriendsListModel> GetPendingFriends();

		/// <summary>
		/// Request a friendship with an opponent
		/// </summary>
		/// <param name="userId">Id of user to invite</param>
		IPromise RequestFriendship( string userId );

		/// <summary>
		/// Accept a friendship
		/// </summary>
		/// <param name="userId">Id of user request to accept</param>
		IPromise AcceptFriendship( string userId );

		/// <summary>
		/// Reject a friendship
		/// </summary>
		/// <param name="userId">Id of user request to reject</param>
		IPromise RejectFriendship( string userId );

		/// <summary>
		/// Removes a friend from the users list of friends
		/// </summary>
		/// <param name="userId">Id of friend to remove</param>
		IPromise RemoveFriend( string userId );
	}
}
