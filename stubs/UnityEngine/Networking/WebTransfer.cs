// Stand-in for the engine's network layer behind UnityWebRequest and WWW (UnityEngine.Networking): real transfers to files and loopback only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    internal sealed class WebResult
    {
        public long responseCode;
        public string error;
        public bool networkError;
        public string status;
        public byte[] data = Array.Empty<byte>();

        public static WebResult Failed(string error) => new WebResult { error = error, networkError = true };
    }

    // file:// URLs and plain paths read the file; http(s) to localhost, 127.x.x.x or [::1] goes through
    // HttpClient; any other host fails as if there were no network, without sending anything.
    internal static class WebTransfer
    {
        /// <summary>
        /// Redirects are not followed here, so a 3xx answer comes back to the request as it is,
        /// while UnityWebRequest follows redirects by default.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler { UseProxy = false, AllowAutoRedirect = false })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        public static Task<WebResult> Send(string url, string method, byte[] body,
            Dictionary<string, string> headers, int timeoutSeconds, CancellationToken abort)
        {
            bool isHttp = url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
            if (!isHttp)
            {
                return Task.FromResult(ReadFile(url));
            }
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                return Task.FromResult(WebResult.Failed("Malformed URL"));
            }
            if (!uri.IsLoopback)
            {
                return Task.FromResult(WebResult.Failed("Cannot resolve destination host"));
            }
            // Off the caller's synchronization context: the frame loop never yields to it.
            return Task.Run(() => SendHttp(uri, method, body, headers, timeoutSeconds, abort));
        }

        private static WebResult ReadFile(string url)
        {
            string path = Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.IsFile ? uri.LocalPath : url;
            try
            {
                return new WebResult { data = File.ReadAllBytes(path) };
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return WebResult.Failed("Cannot connect to destination host");
            }
        }

        private static async Task<WebResult> SendHttp(Uri uri, string method, byte[] body,
            Dictionary<string, string> headers, int timeoutSeconds, CancellationToken abort)
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(abort);
            if (timeoutSeconds > 0)
            {
                cts.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
            }
            using var request = new HttpRequestMessage(new HttpMethod(method), uri);
            if (body != null)
            {
                request.Content = new ByteArrayContent(body);
                request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/octet-stream");
            }
            foreach (var header in headers)
            {
                if (request.Content != null && header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    request.Content.Headers.Remove("Content-Type");
                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                else
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            try
            {
                using var response = await Client.SendAsync(request, cts.Token).ConfigureAwait(false);
                return new WebResult
                {
                    responseCode = (int)response.StatusCode,
                    status = (int)response.StatusCode + " " + response.ReasonPhrase,
                    data = await response.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false)
                };
            }
            catch (OperationCanceledException)
            {
                return WebResult.Failed(abort.IsCancellationRequested ? "Request aborted" : "Request timeout");
            }
            catch (HttpRequestException)
            {
                return WebResult.Failed("Cannot connect to destination host");
            }
        }
    }
}
