// Stand-in for the Unity engine's WWW and WWWForm (UnityEngine): only the members this project calls.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    // Starts its request at once (see WebTransfer); isDone turns true as soon as the answer is in.
    public partial class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly Task<WebResult> _task;
        private readonly CancellationTokenSource _abort = new CancellationTokenSource();

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers = null)
        {
            this.url = url;
            headers ??= new Dictionary<string, string>();
            _task = WebTransfer.Send(url, postData == null ? "GET" : "POST", postData, "application/x-www-form-urlencoded", headers, 0, _abort.Token);
        }

        public string url { get; }

        public bool isDone => _task.IsCompleted;

        public override bool keepWaiting => !isDone;

        public float progress => isDone ? 1f : 0f;

        private WebResult Result => isDone ? _task.Result : null;

        public string error => Result == null ? null : Result.error ?? (Result.responseCode >= 400 ? Result.status : null);

        public byte[] bytes => Result?.data ?? Array.Empty<byte>();

        public string text => Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');

        public void Dispose()
        {
            _abort.Cancel();
        }
    }

    public partial class WWWForm
    {
        private readonly StringBuilder _fields = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            _fields.Append(_fields.Length == 0 ? "" : "&").Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
        }

        public byte[] data => Encoding.UTF8.GetBytes(_fields.ToString());

        public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
    }
}
