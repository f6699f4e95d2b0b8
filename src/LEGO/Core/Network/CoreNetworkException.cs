using System;

namespace LEGO.Core.Network
{
	/// <summary>
	/// A failed request, as the services reject their promises with it.
	/// </summary>
	public class CoreNetworkException : Exception
	{
	}
}
