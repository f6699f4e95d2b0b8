// Stand-in for the Unity engine's UnityWebRequest and its handlers (UnityEngine.Networking): only the members this project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    // Requests are real (see WebTransfer). The answer is taken in on the main thread, at the first isDone
    // check on a frame after SendWebRequest once the transfer has finished.
    public partial class UnityWebRequest : IDisposable
    {
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
        private readonly CancellationTokenSource _abort = new CancellationTokenSource();
        private Task<WebResult> _task;
        private int _sentFrame;
        private bool _done;
        private string _cacheFile;

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler = null, UploadHandler uploadHandler = null)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        /// <summary>
        /// Both progress values jump straight from 0 to 1 when the request is taken in, while Unity
        /// reports the fractions in between during a transfer.
        /// </summary>
        public float uploadProgress => isDone ? 1f : 0f;
        public float downloadProgress => isDone ? 1f : 0f;

        public bool isDone
        {
            get
            {
                if (!_done && _task != null && _task.IsCompleted && Time.frameCount > _sentFrame)
                {
                    Finish(_task.Result);
                }
                return _done;
            }
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer());

        /// <summary>
        /// The crc argument is ignored, so no checksum is ever compared and a mismatch never fails
        /// the request as it does in Unity.
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string uri, uint crc = 0) => new UnityWebRequest(uri, "GET", new DownloadHandlerAssetBundle());

        // A bundle already in Caching.currentCacheForWriting under this name and hash is read from there.
        public static UnityWebRequest GetAssetBundle(string uri, CachedAssetBundle cachedAssetBundle, uint crc = 0)
        {
            var request = GetAssetBundle(uri, crc);
            var cache = Caching.currentCacheForWriting;
            if (cache.valid)
            {
                request._cacheFile = Path.Combine(cache.path, cachedAssetBundle.name ?? "", cachedAssetBundle.hash.ToString());
            }
            return request;
        }

        public void SetRequestHeader(string name, string value) => _headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            _sentFrame = Time.frameCount;
            string source = _cacheFile != null && File.Exists(_cacheFile) ? _cacheFile : url;
            _task = WebTransfer.Send(source, method, uploadHandler?.data, _headers, timeout, _abort.Token);
            return new UnityWebRequestAsyncOperation(this);
        }

        public void Abort()
        {
            if (_task != null && !_done)
            {
                _abort.Cancel();
                Finish(WebResult.Failed("Request aborted"));
            }
        }

        public void Dispose()
        {
            Abort();
        }

        private void Finish(WebResult result)
        {
            _done = true;
            responseCode = result.responseCode;
            isNetworkError = result.networkError;
            error = result.error ?? (result.responseCode >= 400 ? "HTTP/1.1 " + result.status : null);
            if (!result.networkError)
            {
                downloadHandler?.Receive(result.data);
                if (_cacheFile != null && result.responseCode < 400 && !File.Exists(_cacheFile))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_cacheFile));
                    File.WriteAllBytes(_cacheFile, result.data);
                }
            }
        }
    }

    public partial class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; }

        public override bool isDone => webRequest.isDone;

        public override float progress => webRequest.downloadProgress;
    }

    public partial class UploadHandler
    {
        public byte[] data { get; protected set; }
    }

    public partial class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public partial class DownloadHandler
    {
        public byte[] data { get; private set; }

        public string text => data == null ? null : Encoding.UTF8.GetString(data).TrimStart('\uFEFF');

        internal virtual void Receive(byte[] bytes)
        {
            data = bytes;
        }
    }

    public partial class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public partial class DownloadHandlerAssetBundle : DownloadHandler
    {
        public AssetBundle assetBundle { get; private set; }

        internal override void Receive(byte[] bytes)
        {
            base.Receive(bytes);
            assetBundle = AssetBundle.LoadFromMemory(bytes);
        }

        public static AssetBundle GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
    }
}
