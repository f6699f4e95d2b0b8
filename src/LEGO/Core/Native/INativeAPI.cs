/*
 * Native platform contract for the device locale and a display name for a locale string.
 */
using UnityEngine;

namespace LEGO.Core.Native
{
	public interface INativeAPI
	{
		string GetDeviceLocale();
		string GetDisplayStringForLocale(string locale);
	}
}
