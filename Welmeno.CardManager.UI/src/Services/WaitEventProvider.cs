/*
 * A factory in which each call returns a new, independent WaitEvent. The provider keeps no
 * reference to it, so disposing the event falls to the caller. Logger stays a no-op NullLogger
 * until it is replaced.
 */
using Castle.Core.Logging;
using Welmeno.Castle.Extensions.Aspects;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Implementation of <see cref="IWaitEventProvider"/> interface.
    /// </summary>
    [LoggingAspect]
    public class WaitEventProvider : IWaitEventProvider
    {
        /// <inheritdoc />
        public ILogger Logger { get; set; }

        public WaitEventProvider()
        {
            Logger = NullLogger.Instance;
        }

        /// <inheritdoc />
        [return: SkipLogging()]
        public IWaitEvent GetWaitEvent(bool initialState = true)
        {
            return new WaitEvent(initialState);
        }
    }
}
