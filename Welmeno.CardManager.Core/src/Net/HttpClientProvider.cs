/*
 * Builds and caches one IHttpClient per HttpClientPurpose, so later calls for the same purpose
 * return the same instance. GetClient creates the underlying HttpClient with the configured
 * timeout. The service locator then resolves either a "ResilientHttpClient" that wraps it in a
 * Polly retry policy or a "StandardHttpClient", depending on UseResilientHttp. The retry policy
 * retries HttpRequestException with exponential back-off and logs a warning for each retry.
 */
using System.Collections.Concurrent;
using System.Net.Http;
using Castle.Core.Logging;
using Welmeno.Castle.Extensions.Aspects;
using Welmeno.CardManager.Infrastructure;
using Welmeno.CardManager.Services;
using Polly;

namespace Welmeno.CardManager.Net
{
  /// <summary>
  /// Poskytuje http klienty pro volání služeb
  /// </summary>
  [LoggingAspect]
  public class HttpClientProvider : IHttpClientProvider
  {
    private readonly IServiceLocator serviceLocator;
    private readonly IJsonConvertService jsonConvertService;
    private readonly HttpClientConfiguration httpClientConfiguration;
    /// <summary>
    /// Used only when the configuration's RetryCount is null; the default configuration sets 3.
    /// </summary>
    public const int DefaultResilientHttpRetryCount = 4;

    public HttpClientProvider(IServiceLocator serviceLocator, IJsonConvertService jsonConvertService, HttpClientConfiguration httpClientConfiguration)
    {
      Guard.ThrowIfNull(serviceLocator, nameof(serviceLocator));
      Guard.ThrowIfNull(jsonConvertService, nameof(jsonConvertService));
      Guard.ThrowIfNull(httpClientConfiguration, nameof(httpClientConfiguration));
      
      this.serviceLocator = serviceLocator;
      this.jsonConvertService = jsonConvertService;
      this.httpClientConfiguration = httpClientConfiguration;

      Logger = NullLogger.Instance;
    }

    /// <summary>
    /// Resolved clients keyed by purpose; entries are only written, never removed, so each purpose
    /// keeps its client for the provider's lifetime.
    /// </summary>
    private readonly IDictionary<HttpClientPurpose, IHttpClient> httpClients =
      new ConcurrentDictionary<HttpClientPurpose, IHttpClient>();

    public ILogger Logger { get; set; }

    /// <summary>
    /// Vrací klienta
    /// </summary>
    /// <param name="clientPurpose">Účel klienta</param>
    /// <returns>Instanci http klientu</returns>
    public IHttpClient GetHttpClient(HttpClientPurpose clientPurpose)
    {
      if (httpClients.ContainsKey(clientPurpose))
      {
        return httpClients[clientPurpose];
      }

      var httpClientConfig = httpClientConfiguration;
      HttpClient httpClient = GetClient(clientPurpose, httpClientConfig);

      // A null configuration would count as resilient.
      if (httpClientConfig?.UseResilientHttp ?? true)
      {
        Logger.Debug($"Nakonfigurováno použití ResilientHttpClient s parametry {httpClientConfig}");
        int retryCount = (httpClientConfiguration.RetryCount ?? DefaultResilientHttpRetryCount);
        // The resilient client calls this factory with a normalized origin, but the origin is
        // ignored, so every origin gets the same single retry policy.
        Func<string, IEnumerable<IAsyncPolicy>> policyCreator = (s) =>
        {
          return CreatePolicies(retryCount);
        };

        // The dictionary keys match the ResilientHttpClient constructor parameter names
        // httpClient, policyCreator and jsonConvertService.
        var ret = serviceLocator.Resolve<IHttpClient>("ResilientHttpClient",
          new Dictionary<string, object> { { "httpClient", httpClient }, { "policyCreator", policyCreator }, { "jsonConvertService", jsonConvertService } });
        httpClients[clientPurpose] = ret;

        return ret;
      }
      else
      {
        Logger.Debug($"Nakonfigurováno použití StandardHttpClient s parametry {httpClientConfig}");
        var ret = serviceLocator.Resolve<IHttpClient>("StandardHttpClient", new Dictionary<string, object> { { "httpClient", httpClient }, { "jsonConvertService", jsonConvertService } });
        httpClients[clientPurpose] = ret;

        return ret;
      }
    }

    private HttpClient GetClient(HttpClientPurpose clientPurpose, HttpClientConfiguration httpClientConfig)
    {
      switch (clientPurpose)
      {
        case HttpClientPurpose.SupportServiceClient:
          return CreateSupportServiceClient(httpClientConfig);
        default:
          // Only SupportServiceClient is handled; any other purpose throws here, before anything
          // is cached.
          throw new ArgumentException($"Unknown http client purpose: {clientPurpose}");
      }
    }

    private HttpClient CreateSupportServiceClient(HttpClientConfiguration httpClientConfig)
    {
      var ret = new HttpClient(new HttpClientHandler());
      if (httpClientConfig != null)
      {
        // With the default of 90 the client times out after 90 seconds; when Timeout is null the
        // HttpClient default stays.
        if (httpClientConfig.Timeout.HasValue)
        {
          ret.Timeout = TimeSpan.FromSeconds(httpClientConfig.Timeout.Value);
        }
      }

      return ret;
    }

    private IAsyncPolicy[] CreatePolicies(int retryCount)
    {
      return new[] {GenerateRetryWithBackoff(retryCount)};
    }

    private IAsyncPolicy GenerateRetryWithBackoff(int retryCount)
    {
      IAsyncPolicy retryPolicy =
        Policy.Handle<HttpRequestException>()
          .WaitAndRetryAsync(retryCount, retryAttempt =>
          {
            // The wait doubles per attempt, and attempts are numbered from 1, so retryCount 3
            // waits 2, 4 and 8 seconds.
            return TimeSpan.FromSeconds(Math.Pow(2, retryAttempt));
          }, (exception, timeSpan, retryCountParam, context) =>
          {
            var msg = $"Retry {retryCountParam} occured with" +
                      $"of {context.PolicyKey} " +
                      $"at {context.OperationKey}, " +
                      $"due to: {exception}.";
            Logger.Warn(msg);
          });

      return retryPolicy;
    }
  }
}
