/*
 * Single-method contract that uploads one game event model and returns a promise that settles when
 * the upload ends.
 */
using LEGO.Core.GameEvents.Models;
using LEGO.Core.Network;
using Newtonsoft.Json;
using RSG;
using UnityEngine;
using HTTPResponse = LEGO.Core.Network.HTTPResponse;

namespace LEGO.Core.GameEvents
{
	public interface IGameEventsService
	{
		IPromise UploadGameEvent(GameEventModel model);
	}
}
