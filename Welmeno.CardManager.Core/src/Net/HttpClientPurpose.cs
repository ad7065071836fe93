/*
 * Names the purposes an HTTP client can be requested for; the only member is a support service
 * client.
 */
namespace Welmeno.CardManager.Net
{
    public enum HttpClientPurpose
    {
        SupportServiceClient
    }
}
