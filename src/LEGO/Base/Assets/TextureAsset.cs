/*
 * Holds an image for the Asset base class. CreateRequest builds a buffered web request whose
 * method is the name of Args.operationType. OnFinishedSuccessful decodes the downloaded bytes into
 * a new texture, and GetPostData encodes the current texture as PNG. UnloadResources frees the
 * request and the texture, then puts the status back to Init.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace LEGO.Base.Assets
{
    /// <summary>
    /// An image asset; a web image is read into a texture when its download succeeds.
    /// </summary>
    public class TextureAsset : Asset
    {
        public Texture2D Texture { get; set; }

        public TextureAsset(AssetArgs args, Texture2D texture = null) : base(args)
        {
            Texture = texture;
        }

        public override void CreateRequest(string url)
        {
            WebRequest = new UnityWebRequest(url, Args.operationType.ToString()) { downloadHandler = new DownloadHandlerBuffer() };
        }

        public override bool OnFinishedSuccessful()
        {
            // LoadImage replaces the 1×1 size with the decoded image's own size. If decoding
            // fails, false is returned and Texture keeps its previous value.
            var texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            if (!texture.LoadImage(WebRequest.downloadHandler.data))
                return false;
            Texture = texture;
            return true;
        }

        public override byte[] GetPostData()
        {
            return Texture?.EncodeToPNG();
        }

        public override void UnloadResources()
        {
            DisposeRequest();
            if (Texture != null)
                Object.Destroy(Texture);
            Texture = null;
            EntityStatus = EntityStatus.Init;
        }
    }
}
