/*
 * Disposable busy indicator with a settable message and cancellable flag, exposing a read-only
 * cancellation source.
 */
using System;
using System.Threading;

namespace Welmeno.CardManager.Services
{
    public interface IBusyIndicator : IDisposable
    {
        string Message { get; set; }
        bool IsCancellable { get; set; }
        CancellationTokenSource CancellationTokenSource { get; }
    }
}
