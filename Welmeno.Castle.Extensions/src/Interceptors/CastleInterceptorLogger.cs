/*
 * Adapts a Castle.Core ILogger to IInterceptorLogger, passing the debug check, debug messages and
 * errors with their exception straight through; a null logger fails at construction.
 */
using System;
using global::Castle.Core.Logging;

namespace Welmeno.Castle.Extensions.Interceptors
{
    public class CastleInterceptorLogger: IInterceptorLogger
    {
        private readonly ILogger logger;

        public CastleInterceptorLogger(ILogger logger)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public bool IsDebugEnabled => this.logger.IsDebugEnabled;

        public void Debug(string message) => this.logger.Debug(message);

        public void Error(string message, Exception exc) => this.logger.Error(message, exc);
    }
}
