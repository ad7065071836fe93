/*
 * Contract that supplies an IHttpClient for a given HttpClientPurpose.
 */
namespace Welmeno.CardManager.Net
{
    public interface IHttpClientProvider
    {
        IHttpClient GetHttpClient(HttpClientPurpose clientPurpose);
    }
}
