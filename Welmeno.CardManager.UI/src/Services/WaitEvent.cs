/*
 * Wraps a ManualResetEventSlim behind IWaitEvent. SetEvent releases all waiters, and the event
 * stays signalled until ResetEvent is called. The default initial state is signalled, so Wait
 * returns at once until a reset. A cancelled token makes Wait throw OperationCanceledException.
 */
using System;
using System.Threading;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Wait event primitive implementation based on <see cref="ManualResetEventSlim"/>.
    /// </summary>
    public class WaitEvent : IWaitEvent, IDisposable
    {
        private readonly ManualResetEventSlim userInputWaitEvent;

        /// <summary>
        /// Constructor.
        /// </summary>
        public WaitEvent(bool initialState = true)
        {
            userInputWaitEvent = new ManualResetEventSlim(initialState);
        }

        /// <inheritdoc />
        public void ResetEvent()
        {
            userInputWaitEvent.Reset();
        }

        /// <inheritdoc />
        public void SetEvent()
        {
            userInputWaitEvent.Set();
        }

        /// <inheritdoc />
        public void Wait(CancellationToken cancellationToken)
        {
            // This blocks the calling thread until the event is set or the token is cancelled.
            userInputWaitEvent.Wait(cancellationToken);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            userInputWaitEvent.Dispose();
        }
    }
}
