/*
 * Holds XML text for the Asset base class. An asset built with text starts Complete and needs no
 * download; otherwise CreateRequest makes a buffered request, and OnFinishedSuccessful keeps the
 * response text. GetPostData sends the text as UTF-8, and UnloadResources clears it and resets the
 * status to Init.
 */
using System.Text;
using UnityEngine.Networking;

namespace LEGO.Base.Assets
{
    /// <summary>
    /// A text (XML) asset; one made from text is complete at once.
    /// </summary>
    public class XmlAsset : Asset
    {
        public string XmlText { get; set; }

        public XmlAsset(AssetArgs args, string text = null) : base(args)
        {
            XmlText = text;
            if (text != null)
                EntityStatus = EntityStatus.Complete;
        }

        public override void CreateRequest(string url)
        {
            WebRequest = new UnityWebRequest(url, Args.operationType.ToString()) { downloadHandler = new DownloadHandlerBuffer() };
        }

        public override bool OnFinishedSuccessful()
        {
            XmlText = WebRequest.downloadHandler.text;
            return XmlText != null;
        }

        public override byte[] GetPostData()
        {
            // Null text is posted as an empty body, not as null.
            return Encoding.UTF8.GetBytes(XmlText ?? "");
        }

        public override void UnloadResources()
        {
            DisposeRequest();
            XmlText = null;
            EntityStatus = EntityStatus.Init;
        }
    }
}
