using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using UnityEngine.Networking;

using LEGO.Base;
using LEGO.Base.Assets;

namespace LEGO
{
    /// <summary>
    /// Base of the developer test screens. The tester stands in for the parent app: it holds the
    /// settings an app is started with and answers the app's requests and tracking.
    /// </summary>
    public class Tester : MonoBehaviour
    {
        [Header("Start Settings")]
        public BackendEnv Environment = BackendEnv.OFFLINE;
        public string ChosenLocale = "en-US";
        public bool IsSoundEnabled = true;
        public GameObject loadingScreenGo;

        /// <summary>
        /// The integration hub is the platform that hosts the apps; without it the tester sets
        /// itself up.
        /// </summary>
        [Header("Integration Hub")]
        public bool UseIntegrationHub = false;

        [Header("Shared Settings")]
        public LEGOLogger.LogCategory LogTarget = LEGOLogger.LogCategory.Verbose;
        public int OverrideMemorySize = 0;
        public int TargetFramerate = 0;
        public int FontSize = 50;

        /// <summary>
        /// Set by the integration hub: hands over its configuration, then calls back.
        /// </summary>
        protected Action<Action> Rig;

        /// <summary>
        /// The bridge object that the integration hub creates for the app.
        /// </summary>
        protected GameObject ABBridge;

        #region Parent app callbacks

        public Action<string, string, string, string> PerformRequest;
        public Action<string, Dictionary<string, string>> TrackNavigationEvent;
        public Action<string, Dictionary<string, string>> TrackActionEvent;

        #endregion

        protected virtual void Awake()
        {
            PerformRequest = SendRequest;
            TrackNavigationEvent = LogNavigationEvent;
            TrackActionEvent = LogActionEvent;
        }

        /// <summary>
        /// Stand-in for the integration hub, the hosting platform, which is not here: it creates the
        /// bridge object for the app and a rig that hands the tester's start settings over as its
        /// configuration and calls back; then setup goes on.
        /// </summary>
        protected void SetupIntegrationHub(Action onReady)
        {
            ABBridge = new GameObject("ABBridge");
            Rig = configurationReceived =>
            {
                Debug.Log("Integration hub: configuration " + Environment + ", " + ChosenLocale);
                configurationReceived();
            };
            onReady();
        }

        /// <summary>
        /// Turns the tester and its GUI on or off.
        /// </summary>
        public void SetActive(bool active)
        {
            enabled = active;
        }

        /// <summary>
        /// Allows or forbids autorotation to every orientation.
        /// </summary>
        protected void SetAllOrientations(bool allowed)
        {
            Screen.autorotateToPortrait = allowed;
            Screen.autorotateToPortraitUpsideDown = allowed;
            Screen.autorotateToLandscapeLeft = allowed;
            Screen.autorotateToLandscapeRight = allowed;
        }

        #region Parent app callback implementations

        private void SendRequest(string guid, string url, string requestType, string postData)
        {
            StartCoroutine(SendRequestCoroutine(guid, url, requestType, postData));
        }

        /// <summary>
        /// Performs the request with the user's token and answers the app as "id|status|text".
        /// </summary>
        private IEnumerator SendRequestCoroutine(string guid, string url, string requestType, string postData)
        {
            using (var request = new UnityWebRequest(url, requestType, new DownloadHandlerBuffer(), null))
            {
                if (requestType == WebOperationType.POST.ToString())
                {
                    request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? ""));
                    request.SetRequestHeader("Content-Type", "text/xml; charset=UTF-8");
                }
                foreach (var header in AssetProvider.GetAuthHeader())
                {
                    request.SetRequestHeader(header.Key, header.Value);
                }

                yield return request.SendWebRequest();

                EntityStatus status = request.isNetworkError || request.isHttpError ? EntityStatus.FailedNetwork : EntityStatus.Complete;
                LEGOLifeRESTHelper.CompleteRESTRequest(guid + "|" + status + "|" + request.downloadHandler.text);
            }
        }

        private void LogNavigationEvent(string state, Dictionary<string, string> data)
        {
            Debug.Log("Tracked navigation: " + state + FormatData(data));
        }

        private void LogActionEvent(string state, Dictionary<string, string> data)
        {
            Debug.Log("Tracked action: " + state + FormatData(data));
        }

        private static string FormatData(Dictionary<string, string> data)
        {
            var text = new StringBuilder();
            foreach (var pair in data)
            {
                text.Append(" ").Append(pair.Key).Append("=").Append(pair.Value);
            }
            return text.ToString();
        }

        #endregion
    }
}
