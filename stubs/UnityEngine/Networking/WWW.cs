// Stand-in for the Unity engine's WWW and WWWForm (UnityEngine): only the members this project calls.
using System;
using System.Collections.Generic;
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

        public WWW(string url)
        {
            _task = WebTransfer.Send(url, "GET", null, new Dictionary<string, string>(), 0, _abort.Token);
        }

        public bool isDone => _task.IsCompleted;

        public override bool keepWaiting => !isDone;

        private WebResult Result => isDone ? _task.Result : null;

        public string error => Result == null ? null : Result.error ?? (Result.responseCode >= 400 ? Result.status : null);

        public void Dispose()
        {
            _abort.Cancel();
        }
    }

    // src only names it.
    public partial class WWWForm
    {
    }
}
