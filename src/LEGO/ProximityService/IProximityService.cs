using System;
using UnityEngine;
using RSG;

namespace LEGO.ProximityService
{
	/// <summary>
	/// Proximity Service API
	/// </summary>
	public interface IProximityService
	{
		/// <summary>
		/// Request a proximity token
		/// </summary>
		/// <returns>TokenModel</returns>
		IPromise<TokenModel> GetToken();

		/// <summary>
		/// Gets QR-code, presented as Texture2D, for proximity
		/// </summary>
		/// <param name="token">Proximity Token</param>
		/// <returns>QR-code</returns>
		IPromise<Texture2D> GetQrCode( string token );

		/// <summary>
		/// Verifies a proximity token. Use this after a QR-code has been scanned
		/// </summary>
		/// <param name="token">Proximity Token</param>
		IPromise VerifyToken( string token );

		/// <summary>
		/// Get status of Proximity Token
		/// </summary>
		/// <param name="token">Proximity Token</param>
		IPromise GetStatus( string token );

		/// <summary>
		/// Receive a list of connections
		/// </summary>
		/// <param name="nextBatch">Upon listing out connections, a list of 10 connections receives. Empty means no more data</param>
		/// <returns>List of Connections and a reference to get more connections</returns>
		IPromise<ProximityConnectionListModel> GetConnections( string nextBatch = null );
		
		/// <summary>
		/// Delete a specific proximity connection
		/// </summary>
		/// <param name="connectionId">Proximity Connection ID</param>
		IPromise DeleteConnection( string connectionId );

		/// <summary>
		/// Determines if an exception received is related to an expired Proximity Token
		/// </summary>
		/// <param name="ex">Exception</param>
		/// <returns>If Exception is due to expired Proximity Token</returns>
		bool IsTokenExpired( Core.Network.CoreNetworkException ex );

		/// <summary>
		/// Determines if an exception received is related to being already friends with a player
		/// </summary>
		/// <param name="ex">Exception</param>
		/// <returns>True if already friends with a player, otherwise false</returns>
		bool IsAlreadyFriend( Core.Network.CoreNetworkException ex );
	}
}
