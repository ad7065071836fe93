/*
 * Creates an IInterceptorLogger per type from a Microsoft ILoggerFactory through
 * CreateLogger(Type), which names the logger after that type, and wraps it in
 * MicrosoftInterceptorLogger; a null factory is rejected.
 */
using System;
using Microsoft.Extensions.Logging;

namespace Welmeno.Castle.Extensions.Interceptors
{
    public class MicrosoftInterceptorLoggerFactory: IInterceptorLoggerFactory
    {
        private readonly ILoggerFactory loggerFactory;

        public MicrosoftInterceptorLoggerFactory(ILoggerFactory loggerFactory)
        {
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        public IInterceptorLogger Create(Type forType) => new MicrosoftInterceptorLogger(this.loggerFactory.CreateLogger(forType));
    }
}
