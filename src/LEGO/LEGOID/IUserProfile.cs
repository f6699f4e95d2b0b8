using System;
using UnityEngine;

namespace LEGO.LEGOID
{
	/// <summary>
	/// Read-only account identity and level, plus an avatar texture that can be replaced.
	/// </summary>
	public interface IUserProfile
	{
		String DisplayName { get; }
		String Username { get; }
		AuthorizationLevel AccountLevel { get; }
		String UserID { get; }
		Texture2D Avatar { get; set;  }

	}
}
