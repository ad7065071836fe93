/*
 * The small logging surface the interceptors use: a debug check, debug text and errors.
 */
namespace Welmeno.Castle.Extensions.Interceptors;

using System;

public interface IInterceptorLogger
{
    bool IsDebugEnabled { get; }
    
    void Debug(string message);
    
    void Error(string message, Exception exc);
}
