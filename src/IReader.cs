/*
 * Contract for a ZXing scanner: set a pixel frame, then scan it with cancellation, getting the
 * result through a callback.
 */
using System.Threading;
using UnityEngine;
using ZXing;

public interface IReader
{
    void SetData(Color32[] pixels, int width, int height);
    void Scan(System.Action<Result> callback, CancellationToken token);
}
