/*
 * Sends authenticated XML requests through the active application's Main and completes them when a
 * reply arrives. Each request is tagged with a new GUID and kept in assetsInProgress until
 * CompleteRESTRequest receives a reply carrying that GUID. The reply then sets the asset's status
 * and, on success, its text, invokes RequestOperator's completion handler together with the
 * asset's FinishedCallback, and removes the entry.
 */
using LEGO.Base.Assets;
using System;
using System.Collections.Generic;

namespace LEGO.Base
{
    public static class LEGOLifeRESTHelper
    {
        public static void WrapSendRESTRequest(string url, string postData, XmlAsset asset)
        {
            // A new GUID for each call keeps concurrent requests for the same asset apart.
            string id = Guid.NewGuid().ToString();
            assetsInProgress[id] = asset;

            if (LEGOApplication.Active != null)
                LEGOApplication.Active.Main?.SendRESTRequest(id, url, asset.Args.operationType.ToString(), postData);
            else
                LEGOLogger.LogError<InvalidOperationException>("An active LEGOApplication is not set.");
        }

        public static void CompleteRESTRequest(string receivedData)
        {
            // Replies have the form "id|status|text"; the text part, which may hold '|' itself, is
            // read only when the status is Complete.
            string[] dataParts = receivedData.Split(new[] { '|' }, 3);

            if (assetsInProgress.ContainsKey(dataParts[0]))
            {
                var asset = assetsInProgress[dataParts[0]];
                // Any status other than Complete leaves XmlText as it was, while the callbacks
                // still run.
                var status = Utils.TryParseEnum<EntityStatus>(dataParts[1]);
                asset.EntityStatus = status;
                if (status ==EntityStatus.Complete)
                    asset.XmlText = dataParts[2];

                (new OnEntityResult(RequestOperator.Instance.OnEntityComplete) + asset.FinishedCallback)(status, asset);
                assetsInProgress.Remove(dataParts[0]);
            }
            else
            {
                LEGOLogger.LogWarning("Asset not found in REST Helper. This should never happen");
            }
        }

        /// <summary>
        /// Keyed by GUID, and filled only by WrapSendRESTRequest.
        /// </summary>
        private static Dictionary<string, XmlAsset> assetsInProgress = new Dictionary<string, XmlAsset>();
    }
}
