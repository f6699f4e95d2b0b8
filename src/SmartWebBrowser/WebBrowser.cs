/*
 * Opens a URL in an Android Custom Tab from Unity: it gets the current activity from Unity's
 * player class, builds a default Custom Tabs intent, parses the URL into a Uri, and launches it.
 * Open simply forwards to LaunchUrl.
 */
using UnityEngine;

namespace SmartWebBrowser
{
	public class WebBrowser 
	{
		public static void LaunchUrl(string url)
		{
			// Each using block disposes its Java-side reference when the launch returns.
			using (var unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using (var activity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
			using (var customTabsBuilder = new AndroidJavaObject("android.support.customtabs.CustomTabsIntent$Builder"))
			using (var customTabInstance = customTabsBuilder.Call<AndroidJavaObject>("build"))
			using (var uriClass = new AndroidJavaClass("android.net.Uri"))
			using (var uriObj = uriClass.CallStatic<AndroidJavaObject>("parse", url))
			{
				Debug.Log("URL = " + url);
				customTabInstance.Call("launchUrl", activity, uriObj);
			}
		}

		public static void Open(string url)
		{
			LaunchUrl(url);
		}

		public static void DismissNativeView()
		{
		}
	}
}
