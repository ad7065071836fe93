using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Welmeno.Castle.Extensions.Aspects;
using Polly;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Castle.Core.Logging;
using Welmeno.CardManager.Services;

namespace Welmeno.CardManager.Net
{
  /// <summary>
  /// Http klient implementující logiku pro opakované pokusy v případě selhání a dalších totožných requestů následujících v krátké době.
  /// </summary>
  [LoggingAspect]
  public class ResilientHttpClient : IHttpClient
  {
    /// <summary>
    /// One policy per origin, so retry state is shared by requests to the same host and port.
    /// </summary>
    private System.Collections.Concurrent.ConcurrentDictionary<string, IAsyncPolicy> policies;

    private readonly HttpClient httpClient;
    private Func<string, IEnumerable<IAsyncPolicy>> policyCreator;
    private const string RequestIdHeaderName = "x-request-id";

    private readonly IJsonConvertService jsonConvertService;

    /// <summary>
    /// Logger třídy.
    /// </summary>
    public ILogger Logger { get; set; }

    public ResilientHttpClient(HttpClient httpClient, Func<string, IEnumerable<IAsyncPolicy>> policyCreator,
      IJsonConvertService jsonConvertService)
    {
      Guard.ThrowIfNull(httpClient, nameof(httpClient));
      Guard.ThrowIfNull(policyCreator, nameof(policyCreator));
      Guard.ThrowIfNull(jsonConvertService, nameof(jsonConvertService));
      
      this.httpClient = httpClient;
      this.SetPolicies(policyCreator);
      this.jsonConvertService = jsonConvertService;

      Logger = NullLogger.Instance;
    }

    private void SetPolicies(Func<string, IEnumerable<IAsyncPolicy>> policyCreator)
    {
      this.policies = new ConcurrentDictionary<string, IAsyncPolicy>();
      this.policyCreator = policyCreator;
    }

    /// <summary>
    /// Zajištuje metodu POST
    /// </summary>
    /// <typeparam name="T">Typy vstupního parametru</typeparam>
    /// <param name="uri">Url adresa</param>
    /// <param name="item">Vstupní parametr</param>
    /// <param name="requestId">ID požadavku</param>
    /// <param name="cancellationToken">Token zrušení požadavku</param>
    /// <returns>Http zpráva</returns>
    public Task<HttpResponseMessage> PostAsync<T>(string uri, T item, [SkipLogging] CancellationToken cancellationToken,
      string requestId = null)
    {
      return DoPostPutAsync(HttpMethod.Post, uri, item, cancellationToken, requestId);
    }

    /// <summary>
    /// Zajištuje metodu POST pro binární data
    /// </summary>
    /// <param name="uri">Url adresa</param>
    /// <param name="item">Vstupní parametr</param>
    /// <param name="requestId">ID požadavku</param>
    /// <param name="cancellationToken">Token zrušení požadavku</param>
    /// <param name="addHeaders">Volitelné hlavičky</param>
    /// <returns>Http zpráva</returns>
    public Task<HttpResponseMessage> PostBinaryAsync(string uri, [SkipLogging] byte[] item,
      [SkipLogging] CancellationToken cancellationToken, IDictionary<string, string> addHeaders = null,
      string requestId = null)
    {
      var origin = GetOriginFromUri(uri);
      var method = HttpMethod.Post;

      return HttpInvoker(origin, async (ctx) =>
      {
        var byteContent = new ByteArrayContent(item);
        // Replaces any default content type so the body is always sent as raw octet-stream.
        byteContent.Headers.Remove(name: "Content-Type");
        byteContent.Headers.Add(name: "Content-Type", "application/octet-stream");
        var requestMessage = new HttpRequestMessage(method, uri)
        {
          Content = byteContent
        };

        if (requestId != null)
        {
          requestMessage.Headers.Add(RequestIdHeaderName, requestId);
        }

        if (addHeaders != null)
        {
          foreach (var kvp in addHeaders)
          {
            // Headers.Add throws on content headers or on a duplicate of x-request-id.
            requestMessage.Headers.Add(kvp.Key, kvp.Value);
          }
        }

        // The content is built inside the delegate, so each retry sends a new request.
        var response = await httpClient.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false);

        if (response.StatusCode == HttpStatusCode.InternalServerError)
        {
          // Only a 500 status turns into an exception that the retry policy handles; other error
          // statuses are returned without retry.
          throw new HttpRequestException();
        }

        return response;
      });
    }

    /// <summary>
    /// Zajištuje metodu PUT
    /// </summary>
    /// <typeparam name="T">Typy vstupního parametru</typeparam>
    /// <param name="uri">Url adresa</param>
    /// <param name="item">Vstupní parametr</param>
    /// <param name="requestId">ID požadavku</param>
    /// <param name="cancellationToken">Token zrušení požadavku</param>
    /// <returns>Http zpráva</returns>
    public Task<HttpResponseMessage> PutAsync<T>(string uri, T item, [SkipLogging] CancellationToken cancellationToken,
      string requestId = null)
    {
      return DoPostPutAsync(HttpMethod.Put, uri, item, cancellationToken, requestId);
    }

    /// <summary>
    /// Zajištuje metodu DELETE
    /// </summary>
    /// <param name="uri">Url adresa</param>
    /// <param name="requestId">ID požadavku</param>
    /// <param name="cancellationToken">Token zrušení požadavku</param>
    /// <returns>Http zpráva</returns>
    public Task<HttpResponseMessage> DeleteAsync(string uri, [SkipLogging] CancellationToken cancellationToken,
      string requestId = null)
    {
      var origin = GetOriginFromUri(uri);

      return HttpInvoker(origin, async (ctx) =>
      {
        var requestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);

        if (requestId != null)
        {
          requestMessage.Headers.Add(RequestIdHeaderName, requestId);
        }

        // Unlike the other methods, a 500 response is not turned into an exception here, so DELETE
        // never retries on a 500 status.
        return await httpClient.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false);
      });
    }

    /// <summary>
    /// Zajištuje metodu GET
    /// </summary>
    /// <param name="uri">Url adresa</param>
    /// <param name="cancellationToken">Token zrušení požadavku</param>
    /// <param name="requestId">ID požadavku</param>
    /// <returns>Http zpráva</returns>
    public Task<HttpResponseMessage> GetAsync(string uri, [SkipLogging] CancellationToken cancellationToken,
      string requestId = null)
    {
      var origin = GetOriginFromUri(uri);

      return HttpInvoker(origin, async (ctx) =>
      {
        // GET sends no request-id header, even when requestId is given.
        var requestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

        var response = await httpClient.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false);

        if (response.StatusCode == HttpStatusCode.InternalServerError)
        {
          throw new HttpRequestException();
        }

        return response;
      });
    }

    private Task<HttpResponseMessage> DoPostPutAsync<T>(HttpMethod method, string uri, T item,
      CancellationToken cancellationToken, string requestId = null)
    {
      if (method != HttpMethod.Post && method != HttpMethod.Put)
      {
        throw new ArgumentException(message: "Value must be either post or put.", nameof(method));
      }

      // a new StringContent must be created for each retry 
      // as it is disposed after each call

      var origin = GetOriginFromUri(uri);

      return HttpInvoker(origin, async (ctx) =>
      {
        var requestMessage = new HttpRequestMessage(method, uri)
        {
          Content = new StringContent(jsonConvertService.SerializeObject(item), Encoding.UTF8, "application/json")
        };

        if (requestId != null)
        {
          requestMessage.Headers.Add(RequestIdHeaderName, requestId);
        }

        var response = await httpClient.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false);

        if (response.StatusCode == HttpStatusCode.InternalServerError)
        {
          throw new HttpRequestException();
        }

        return response;
      });
    }

    /// <summary>
    /// Provádí akci
    /// </summary>
    /// <typeparam name="T">Návratový typ</typeparam>
    /// <param name="origin">URL</param>
    /// <param name="action">Delegát akce</param>
    /// <returns>Wrapped http request v Polly policies</returns>
    private async Task<T> HttpInvoker<T>(string origin, Func<Context, Task<T>> action)
    {
      var normalizedOrigin = NormalizeOrigin(origin);

      if (!policies.TryGetValue(normalizedOrigin, out IAsyncPolicy? policy))
      {
        // Policies are created once per normalized origin and reused for every later call to it.
        IAsyncPolicy[] policyWrap = policyCreator(normalizedOrigin).ToArray();

        if (policyWrap.Length == 1)
        {
          policy = policyWrap.First();
          policies.TryAdd(normalizedOrigin, policy);
        }
        else
        {
          // Several policies are wrapped into one, with the first in the array as the outermost.
          policy = Policy.WrapAsync(policyWrap);
          policies.TryAdd(normalizedOrigin, policy);
        }
      }

      return await policy.ExecuteAsync(action, new Context(normalizedOrigin)).ConfigureAwait(continueOnCapturedContext: false);
    }

    private static string NormalizeOrigin(string origin)
    {
      // Lower-casing makes origins that differ only in case share one policy.
      return origin?.Trim()?.ToLower();
    }

    private static string GetOriginFromUri(string uri)
    {
      var url = new Uri(uri);
      var origin = $"{url.Scheme}://{url.DnsSafeHost}:{url.Port}";

      return origin;
    }
  }
}
