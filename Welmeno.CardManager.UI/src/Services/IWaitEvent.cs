/*
 * Disposable event that can be reset, set, and waited on with cancellation.
 */
using System;
using System.Threading;

namespace Welmeno.CardManager.Services
{
    public interface IWaitEvent : IDisposable
    {
        void ResetEvent();
        void SetEvent();
        void Wait(CancellationToken cancellationToken);
    }
}
