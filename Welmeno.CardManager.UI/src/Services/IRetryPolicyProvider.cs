/*
 * Supplies a default Polly RetryPolicy for result type TResult, parameterized by TException.
 */
using System;
using Polly.Retry;

namespace Welmeno.CardManager.Services
{
    public interface IRetryPolicyProvider
    {
        RetryPolicy<TResult> GetDefaultRetryPolicy<TResult, TException>() where TException : Exception;
    }
}
