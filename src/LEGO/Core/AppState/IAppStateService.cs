/*
 * Promise-based app state service: upload a named state as JSON, download it, or download friends'
 * copies, optionally for one friend.
 */
using LEGO.Core.Network;
using System.Collections.Generic;
using RSG;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LEGO.Core.AppState
{
	public interface IAppStateService
	{
		IPromise<bool> UpdateState(string stateName, JObject json);
		IPromise<AppStateModel> DownloadState(string stateName);
		IPromise<IEnumerable<AppStateModel>> DownloadFriendsState(string stateName, string friendId = null);
	}
}
