/*
 * Builds an IInterceptorLogger for a given type; LoggingInterceptor calls it once for each target
 * type.
 */
namespace Welmeno.Castle.Extensions.Interceptors
{
    using System;

    public interface IInterceptorLoggerFactory
    {
        IInterceptorLogger Create(Type forType);
    }
}
