/*
 * Base class for assets fetched over the network and run as coroutines. The constructor fills in a
 * default timeout, and Process then builds the request through ConstructOp (URL, queries, headers
 * and upload body, with subclasses supplying CreateRequest, GetPostData and OnFinishedSuccessful).
 * It sends the request, polls it once per frame until it finishes or its status changes, sorts the
 * result into a status, and invokes the caller's callback together with FinishedCallback.
 * Authenticated XML assets never get a UnityWebRequest: they are handed to LEGOLifeRESTHelper,
 * which completes them later. The static fields are hooks shared by every asset: tracking, the
 * default timeout and disposal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;

using UnityEngine;

namespace LEGO.Base.Assets
{
    public abstract class Asset : Entity
    {
        public AssetArgs Args { get; protected set; }
        public UnityWebRequest WebRequest { get; protected set; }

        private Asset() { }
        /// <summary>
        /// Writes into the passed AssetArgs: a timeout of 0 becomes DefaultTimeoutInterval as it is
        /// at construction time, so changing the default later does not affect assets already
        /// built. Null args are accepted here, and Process then fails the asset with FailedData.
        /// </summary>
        public Asset(AssetArgs args)
        {
            Args = args;
            if (Args != null && Args.timeout == 0)
            {
                Args.timeout = DefaultTimeoutInterval;
            }
        }

        public static ITracking Tracking = null;

        public static float DefaultTimeoutInterval;

        /// <summary>
        /// Receives each request to dispose of; if it is unset, DisposeRequest does nothing beyond
        /// the optional abort.
        /// </summary>
        public static Action<UnityWebRequest> DisposeRequestWhenDone;

        /// <summary>
        /// Abort runs before the hook so that a transfer still in flight is stopped before the
        /// request is handed over.
        /// </summary>
        public void DisposeRequest(bool abort=false)
        {
            if (WebRequest != null)
            {
                if (abort)
                    WebRequest.Abort();

                DisposeRequestWhenDone?.Invoke(WebRequest);
            }
        }

        public abstract void CreateRequest(string url);

        /// <summary>
        /// POST and DELETE report upload progress and every other operation reports download
        /// progress; with no request yet, or any status other than Progress or Complete, the result
        /// is 0.
        /// </summary>
        public override float Progress()
        {
            if (EntityStatus == EntityStatus.Complete)
            {
                return 1f;
            }

            if (WebRequest != null && EntityStatus == EntityStatus.Progress)
            {
                if (Args.operationType == WebOperationType.POST || Args.operationType == WebOperationType.DELETE)
                    return WebRequest.uploadProgress;
                else
                    return WebRequest.downloadProgress;
            }
            return 0f;
        }

        public abstract bool OnFinishedSuccessful();
        public abstract byte[] GetPostData();

        private void ConstructOp()
        {
            string url;

            // Both branches trim a trailing slash so that AddQueries can attach "?" directly to
            // the path.
            if (Args.AddIDToURL)

                url = new Uri(Args.baseUrl).Append(Args.ID).AbsoluteUri.TrimEnd('/');
            else
                url = Args.baseUrl.TrimEnd('/');

            url = AddQueries(ref url);

            // The enum name, lowercased, becomes the Accept subtype; for example, XML gives
            // "application/xml".
            string lowerAcceptType = Args.preferredResponseType.ToString().ToLower();

            // Authenticated XML is sent by LEGOLifeRESTHelper with XmlText as the body, and no
            // WebRequest is created; any other type only logs here, and Process then marks it
            // FailedData.
            if (Args.addAuthInfo)
            {
                if (this is XmlAsset)
                {
                    XmlAsset x = (XmlAsset)this;
                    LEGOLifeRESTHelper.WrapSendRESTRequest(url, x.XmlText, x);
                    return;
                }
                LEGOLogger.LogError<NotSupportedException>("We don't support authenticated upload/download of non-text assets");
                return;
            }

            // CreateRequest has to assign WebRequest, because every header, upload handler and
            // timeout below is set on it.
            CreateRequest(url);

            if (Args.preferredResponseType == ResponseRequestType.XML)
            {
                WebRequest.SetRequestHeader("Content-Type", "text/xml; charset=UTF-8");
            }
            WebRequest.SetRequestHeader("Accept", "application/" + lowerAcceptType);

            // Entries with null or empty values are skipped instead of being sent as empty
            // headers.
            if (Args.customHeaders != null)
            {
                foreach (var keyPair in Args.customHeaders)
                {
                    if (!String.IsNullOrEmpty(keyPair.Value))
                    {
                        WebRequest.SetRequestHeader(keyPair.Key, keyPair.Value);
                    }
                }
            }

            if (Args.operationType == WebOperationType.POST)
            {
                byte[] data = null;
                // Only XmlAsset and TextureAsset bodies are read through GetPostData; for other
                // types data stays null.
                if (this is XmlAsset || this is TextureAsset)
                {
                    data = GetPostData();
                }
                else
                {
                    LEGOLogger.LogError<NotSupportedException>("We don't support upload of '{0}' types", this.GetType().FullName);
                }

                var uploadHandler = new UploadHandlerRaw(data);

                WebRequest.uploadHandler = uploadHandler;
            }
            // The cast truncates, so a timeout of 7.9 becomes 7 seconds.
            WebRequest.timeout = (int)Args.timeout;
        }

        public override IEnumerator Process(OnEntityResult onEntityResult)
        {
            if (Args == null)
            {
                EntityStatus = EntityStatus.FailedData;
                FailAsset(onEntityResult);
                yield break;
            }
            EntityStatus = EntityStatus.Progress;
            ConstructOp();

            // Authenticated requests finish later through LEGOLifeRESTHelper.CompleteRESTRequest,
            // so this coroutine stops here; other assets, which cannot be sent that way, fail.
            if (Args.addAuthInfo)
            {
                if (!(this is XmlAsset))
                {
                    EntityStatus = EntityStatus.FailedData;
                    FailAsset(onEntityResult);
                }
                yield break;
            }

            WebRequest.SendWebRequest();

            // The loop also ends when something else changes EntityStatus away from Progress, and
            // that is how a cancellation is detected below.
            while (WebRequest != null && EntityStatus == EntityStatus.Progress && WebRequest.isDone == false)
            {
                yield return null;
            }

            //Progress ended because of cancellation
            if (EntityStatus != EntityStatus.Progress)
            {
                DisposeRequest();
                yield break;
            }

            // An error flag is not enough on its own; the code must also be 0 or at least 400. For
            // example, a 404 with isHttpError becomes FailedNetwork and is reported to Tracking.
            if ((WebRequest.isNetworkError || WebRequest.isHttpError) && (WebRequest.responseCode == 0 || WebRequest.responseCode >= 400))
            {
                EntityStatus = EntityStatus.FailedNetwork;
                Tracking?.RecordMissingAssetError(GetType(), Args);
                FailAsset(onEntityResult);
                yield break;
            }
            // Only 200 or 0 count as success; for example, a 204 without an error goes to the else
            // branch as FailedData. OnFinishedSuccessful can still reject the received data.
            if (WebRequest.responseCode == 200 || WebRequest.responseCode == 0)
            {
                if (!OnFinishedSuccessful())
                {
                    EntityStatus = EntityStatus.FailedData;
                    FailAsset(onEntityResult);
                    yield break;
                }
                EntityStatus = EntityStatus.Complete;
                DisposeRequest();
                (onEntityResult + FinishedCallback)(EntityStatus, this);
                // The reset stops the registered callback from firing again for this asset.
                FinishedCallback = (status, asset) => { };
            }
            else
            {
                EntityStatus = EntityStatus.FailedData;
                FailAsset(onEntityResult);
            }
        }

        /// <summary>
        /// Uses null-conditionals because WebRequest is null when Args were missing or no request
        /// was built, and clears FinishedCallback after invoking it.
        /// </summary>
        private void FailAsset(OnEntityResult onEntityResult)
        {
            LEGOLogger.LogInfo("Asset FAILED!!; URL->{0}; Type->{1}; Error->{2}; HTTPCode->{3}", this.WebRequest?.url, this.GetType().FullName, this.WebRequest?.error, this.WebRequest?.responseCode.ToString());

            DisposeRequest();
            (onEntityResult + FinishedCallback)(EntityStatus, this);
            FinishedCallback = null;
        }

        /// <summary>
        /// Builds the query in order and also writes it back through ref. Example: with
        /// suppressResponseCode set and queries {a:"1", b:"", c:"2"}, the result is
        /// "…?suppressResponseCodes=true&amp;a=1&amp;c=2"; without suppressResponseCode it is
        /// "…?a=1&amp;c=2".
        /// </summary>
        private string AddQueries(ref string url)
        {
            bool mark = false;

            if (Args.suppressResponseCode)
            {
                url += "?suppressResponseCodes=true";
                mark = true;
            }

            url = url.Replace(Environment.NewLine, "");

            if (Args.queries != null)
            {
                foreach (var keyPair in Args.queries)
                {
                    if (!String.IsNullOrEmpty(keyPair.Value))
                    {
                        {
                            url += (mark ? "&" : "?") + keyPair.Key + "=" + keyPair.Value;
                            mark = true;
                        }
                    }
                }
            }
            return url;
        }

        public override abstract void UnloadResources();
    }
}
