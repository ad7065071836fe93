/*
 * Checks that ResilientHttpClient retries a POST after a 5xx answer but not after a 404. A handler
 * replays a fixed list of statuses in place of a network. The policy passed in retries once on
 * HttpRequestException, so a server error must reach it as that exception, while a 404 comes back
 * as a response without a retry.
 */
using System.Net;
using Polly;
using Welmeno.CardManager.Net;
using Welmeno.CardManager.Services;
using Xunit;

namespace Welmeno.CardManager.Tests.Core;

public class ResilientHttpClientTests
{
    /// <summary>
    /// Answers each request with the next status of the list and counts the requests.
    /// </summary>
    private sealed class StatusSequenceHandler(params HttpStatusCode[] statuses) : HttpMessageHandler
    {
        public int Requests { get; private set; }

        /// <summary>
        /// Requests++ both picks the status and counts the call. Past the end of the list, the last
        /// status repeats.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(statuses[Math.Min(Requests++, statuses.Length - 1)]));
    }

    [Theory]
    [InlineData(HttpStatusCode.InternalServerError, 2, HttpStatusCode.OK)]
    [InlineData(HttpStatusCode.NotFound, 1, HttpStatusCode.NotFound)]
    public async Task OnlyAServerError_IsRetried(HttpStatusCode first, int expectedRequests, HttpStatusCode expectedStatus)
    {
        var handler = new StatusSequenceHandler(first, HttpStatusCode.OK);
        var client = new ResilientHttpClient(new HttpClient(handler),
            _ => new[] { Policy.Handle<HttpRequestException>().RetryAsync(1) },
            new JsonConvertService());

        // Nothing is sent to this address; the handler answers every request.
        using var response = await client.PostAsync("http://127.0.0.1:1/tickets", new { description = "x" }, CancellationToken.None);

        Assert.Equal(expectedStatus, response.StatusCode);
        Assert.Equal(expectedRequests, handler.Requests);
    }
}
