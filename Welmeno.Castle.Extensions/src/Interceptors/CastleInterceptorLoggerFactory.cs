/*
 * Creates one IInterceptorLogger per requested type by asking the Castle ILoggerFactory for that
 * type's logger and wrapping it in CastleInterceptorLogger. A null factory is rejected at
 * construction.
 */
using System;
using global::Castle.Core.Logging;

namespace Welmeno.Castle.Extensions.Interceptors
{
    public class CastleInterceptorLoggerFactory: IInterceptorLoggerFactory
    {
        private readonly ILoggerFactory loggerFactory;

        public CastleInterceptorLoggerFactory(ILoggerFactory loggerFactory)
        {
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        public IInterceptorLogger Create(Type forType) => new CastleInterceptorLogger(this.loggerFactory.Create(forType));
    }
}
