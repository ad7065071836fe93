/*
 * Asynchronous HTTP client contract covering GET, POST, PUT and DELETE. Each call takes a
 * cancellation token and an optional request identifier. Each call returns the raw
 * HttpResponseMessage for the caller to inspect.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Welmeno.CardManager.Net
{
    public interface IHttpClient
    {
        Task<HttpResponseMessage> GetAsync(string uri, CancellationToken cancellationToken, string requestId = null);

        Task<HttpResponseMessage> PostAsync<T>(string uri, T item, CancellationToken cancellationToken, string requestId = null);

        /// <summary>
        /// Sends raw bytes rather than a typed item, and it alone accepts extra request headers.
        /// </summary>
        Task<HttpResponseMessage> PostBinaryAsync(string uri, byte[] item, CancellationToken cancellationToken,
            IDictionary<string, string> addHeaders = null, string requestId = null);

        Task<HttpResponseMessage> DeleteAsync(string uri, CancellationToken cancellationToken, string requestId = null);

        Task<HttpResponseMessage> PutAsync<T>(string uri, T item, CancellationToken cancellationToken, string requestId = null);
    }
}
