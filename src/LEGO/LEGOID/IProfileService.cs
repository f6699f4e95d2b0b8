/*
 * Downloads the user profile, exposes the current one, and can clear it.
 */
using System;
using RSG;

namespace LEGO.LEGOID
{
	public interface IProfileService
	{
		event Action OnProfileUpdateEvent;
		IPromise<IUserProfile> Download();
		void Clear();

		IUserProfile UserProfile { get; }
	}
}
