using System;
using System.Collections;
using Newtonsoft.Json;
using SpaceApp.Models;
using UnityEngine;
using UnityEngine.Networking;

namespace SpaceApp.Network {
	/// <summary>
	/// Downloads the missions' images and asks the media player for the addresses of their videos.
	/// Every callback is called once, with null when the request failed.
	/// </summary>
	public class WebRequests : MonoBehaviour {

		/// <summary>
		/// Address of the media player; the video id is appended to it.
		/// </summary>
		public static string MediaPlayerUrl = "https://mediaplayer.services.example/api/v1/videos/";

		public void GetImage(string url, Action<Sprite> onDone) {
			StartCoroutine(Get(url, (request) => {
				if (request == null) {
					onDone(null);
					return;
				}
				var texture = new Texture2D(2, 2);
				onDone(texture.LoadImage(request.downloadHandler.data) ? Utils.Utils.GetSpriteFromTexture(texture) : null);
			}));
		}

		/// <summary>
		/// With showNetworkError set, a failed request also shows the app's network error.
		/// </summary>
		public void GetMediaPlayer(string videoId, bool showNetworkError, Action<MediaPlayerResponse> onDone) {
			StartCoroutine(Get(MediaPlayerUrl + Uri.EscapeDataString(videoId), (request) => {
				if (request == null) {
					if (showNetworkError) TabSwitcher.Instance.ShowNetworkError();
					onDone(null);
					return;
				}
				onDone(JsonConvert.DeserializeObject<MediaPlayerResponse>(request.downloadHandler.text));
			}));
		}

		/// <summary>
		/// Hands over the finished request, or null when it failed.
		/// </summary>
		private IEnumerator Get(string url, Action<UnityWebRequest> onDone) {
			using (var request = UnityWebRequest.Get(url)) {
				yield return request.SendWebRequest();
				if (request.isNetworkError || request.isHttpError) {
					Debug.LogWarning("Request to " + url + " failed: " + request.error);
					onDone(null);
				}
				else {
					onDone(request);
				}
			}
		}
	}
}
