/*
 * Supplies a synchronous Polly retry policy for operations that fail with a given exception type,
 * with exponential waits and a debug log entry before each retry.
 */
namespace Welmeno.CardManager.Services;

using System;

using global::Castle.Core.Logging;

using global::Polly;
using global::Polly.Retry;

using Welmeno.Castle.Extensions.Aspects;

[LoggingAspect]
public class RetryPolicyProvider : IRetryPolicyProvider
{
    #region Properties

    /// <summary>
    /// Gets or sets the logger.
    /// </summary>
    /// <value>The logger.</value>
    public ILogger Logger { get; set; }

    #endregion

    public RetryPolicyProvider()
    {
        this.Logger = NullLogger.Instance;
    }

    [return: SkipLogging]
    public RetryPolicy<TResult> GetDefaultRetryPolicy<TResult, TException>()
        where TException : Exception
    {
        // Allows three retries after the first attempt, waiting 2^n seconds: 2, 4 and then 8
        // seconds. That gives at most four executions and 14 seconds of waiting, and the waits
        // block the calling thread. Exceptions of other types propagate at once.
        var retry = Policy<TResult>.Handle<TException>()
                                   .WaitAndRetry(3, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)),
                                                 (exception, timeSpan, context) =>
                                                 {
                                                     this.Logger
                                                         .Debug($"{typeof(TException)} caught - retrying. Exception details: {exception?.Exception?.Message}", exception?.Exception);
                                                 });

        return retry;
    }
}
