/*
 * Declares avatar image sizes and a promise-based service that fetches avatar textures for one
 * user GUID or a batch of them.
 */
using System.Collections.Generic;
using RSG;
using UnityEngine;

namespace LEGO.AvatarService
{
	public enum AvatarImageType
	{
		Head,
		BigHead,
		Large
	}

	public interface IAvatarService
	{
		IPromise<IEnumerable<Texture2D>> FetchAvatarBatch(string[] userGuids, AvatarImageType avatarType);
		IPromise<Texture2D> FetchAvatar(string userGuid, AvatarImageType avatarType);
	}
}
