/*
 * Sends GET, POST, PUT and DELETE requests through an injected HttpClient. POST and PUT bodies are
 * serialized to JSON by the injected service, and binary uploads send raw bytes. POST and PUT
 * share DoPostPutAsync. Each method builds a fresh HttpRequestMessage and may attach a request id
 * header. Responses are returned unchanged, except that JSON POST, JSON PUT and binary POST turn a
 * 500 status into an HttpRequestException; other error codes are left for the caller to inspect.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Castle.Core.Logging;

using Welmeno.Castle.Extensions.Aspects;
using Welmeno.CardManager.Services;

namespace Welmeno.CardManager.Net
{
	/// <summary>
	/// Standard http client.
	/// </summary>
	[LoggingAspect]
	public class StandardHttpClient: IHttpClient
	{
		/// <summary>
		/// Header name for the request id on JSON POST and PUT; binary POST and DELETE add
		/// x-requestid instead.
		/// </summary>
		private const string RequestIdHeaderName = "x-request-id";
		
		private readonly HttpClient httpClient;
		private readonly IJsonConvertService jsonConvertService;

		/// <summary>
		/// Constructor with dependency injection.
		/// </summary>
		/// <param name="httpClient">http client</param>
		/// <param name="jsonConvertService">json serialization service</param>
		public StandardHttpClient(HttpClient httpClient, IJsonConvertService jsonConvertService)
		{
			Guard.ThrowIfNull(
				httpClient, nameof(httpClient));
			Guard.ThrowIfNull(
				jsonConvertService, nameof(jsonConvertService));

			this.httpClient = httpClient;
			this.jsonConvertService = jsonConvertService;
			Logger = NullLogger.Instance;
		}

		#region Locked properties

		/// <inheritdoc/>
		public ILogger Logger { get; set; }

		#endregion

		#region Locked methods

		/// <inheritdoc/>
		public async Task<HttpResponseMessage> GetAsync(string uri, CancellationToken cancellationToken, string requestId = null)
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get,
			                                                    uri);
			
			// Each await here uses ConfigureAwait(false), so continuations do not resume on the
			// caller's synchronization context. This keeps a caller that blocks on the task from a
			// UI thread from deadlocking.
			HttpResponseMessage result = await httpClient.SendAsync(
				                             request,
				                             cancellationToken).
				                             ConfigureAwait(
					                             false);

			// The response is returned whatever its status code, including 500.
			return result;
		}

		/// <inheritdoc/>
		public async Task<HttpResponseMessage> PostAsync<T>(string uri, T item, CancellationToken cancellationToken, string requestId = null)
		{
			HttpResponseMessage result = await DoPostPutAsync(
				                             HttpMethod.Post,
				                             uri,
				                             item,
				                             cancellationToken,
				                             requestId).
				                             ConfigureAwait(
					                             false);
			return result;
		}

		/// <inheritdoc/>
		public async Task<HttpResponseMessage> PostBinaryAsync(string uri, byte[] item, CancellationToken cancellationToken, IDictionary<string, string> addHeaders = null, string requestId = null)
		{
			HttpMethod method = HttpMethod.Post;

			ByteArrayContent content = new ByteArrayContent(item);
			// The Content-Type is removed first, so the header ends up with the single value
			// application/octet-stream.
			content.Headers.Remove("Content-Type");
			content.Headers.Add("Content-Type", "application/octet-stream");

			var request = new HttpRequestMessage(method, uri)
			{
				Content = content
			};
			
			if (requestId != null)
			{
				request.Headers.Add("x-requestid", requestId);
			}

			if (addHeaders != null)
			{
				foreach (KeyValuePair<string, string> keyValuePair in addHeaders)
				{
					// Entries go on the request headers. Content headers such as Content-Type
					// passed here make Add throw InvalidOperationException.
					request.Headers.Add(keyValuePair.Key, keyValuePair.Value);
				}
			}

			var result = await httpClient.SendAsync(
				request,
				cancellationToken).
				ConfigureAwait(
					false);

			// Only status 500 throws, and the exception carries no message and no response. A 404
			// or 503 is returned normally.
			if (result.StatusCode == HttpStatusCode.InternalServerError)
			{
				throw new HttpRequestException();
			}
			return result;
		}

		/// <inheritdoc/>
		public async Task<HttpResponseMessage> PutAsync<T>(string uri, T item, CancellationToken cancellationToken, string requestId = null)
		{
			HttpResponseMessage result = await DoPostPutAsync(
				                             HttpMethod.Put,
				                             uri,
				                             item,
				                             cancellationToken,
				                             requestId).
				                             ConfigureAwait(
					                             false);
			
			return result;
		}

		/// <inheritdoc/>
		public async Task<HttpResponseMessage> DeleteAsync(string uri, CancellationToken cancellationToken, string requestId = null)
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Delete,
			                                                    uri);
			// The id travels in x-requestid, the same header the binary POST uses.
			if (requestId != null)
			{
				request.Headers.Add("x-requestid", requestId);
			}

			HttpResponseMessage result = await httpClient.SendAsync(
				                             request,
				                             cancellationToken).
				                             ConfigureAwait(
					                             false);

			return result;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// POST or PUT request
		/// </summary>
		private async Task<HttpResponseMessage> DoPostPutAsync<T>(HttpMethod method, string uri, T item, CancellationToken cancellationToken, string requestId = null)
		{
			// HttpMethod instances compare by method name, so any POST or PUT instance passes.
			// Other methods throw ArgumentException before anything is serialized.
			if (method != HttpMethod.Post && method != HttpMethod.Put)
			{
				throw new ArgumentException(
					@"Value must be either post or put.",
					"method");
			}
			
			// The body is the serializer's output encoded as UTF-8, sent with Content-Type
			// application/json; charset=utf-8.
			var request = new HttpRequestMessage(method, uri)
			{
				Content = new StringContent(jsonConvertService.SerializeObject<T>(item),
				                            Encoding.UTF8,
				                            "application/json")
			};

			if (requestId != null)
			{
				request.Headers.Add(RequestIdHeaderName, requestId);
			}

			HttpResponseMessage r = await httpClient.SendAsync(
				                        request,
				                        cancellationToken).
				                        ConfigureAwait(
					                        false);

			if (r.StatusCode == HttpStatusCode.InternalServerError)
			{
				throw new HttpRequestException();
			}

			return r;
		}

		#endregion
	}
}
