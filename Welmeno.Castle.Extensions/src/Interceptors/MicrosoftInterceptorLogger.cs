/*
 * Adapts a Microsoft.Extensions.Logging ILogger to IInterceptorLogger: the debug check maps to
 * IsEnabled(LogLevel.Debug), and errors pass the exception first, as LogError expects. A null
 * logger is rejected at construction.
 */
using System;
using Microsoft.Extensions.Logging;

namespace Welmeno.Castle.Extensions.Interceptors
{
    public class MicrosoftInterceptorLogger: IInterceptorLogger
    {
        private readonly ILogger logger;

        public MicrosoftInterceptorLogger(ILogger logger)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public bool IsDebugEnabled => this.logger.IsEnabled(LogLevel.Debug);

        public void Debug(string message) => this.logger.LogDebug(message);

        public void Error(string message, Exception exc) => this.logger.LogError(exc, message);
    }
}
