/*
 * Holds the settings that choose between a resilient and a standard HTTP client, its retry count
 * and its request timeout.
 */
namespace Welmeno.CardManager.Net
{
  public class HttpClientConfiguration
  {
    public override string ToString()
    {
      return $"{{UseResilientHttp={UseResilientHttp},RetryCount={RetryCount},Timeout={Timeout}}}";
    }

    public bool UseResilientHttp { get; set; } = true;
    public int? RetryCount { get; set; } = 3;
    /// <summary>
    /// Timeout in seconds, applied to HttpClient.Timeout by the provider.
    /// </summary>
    public int? Timeout { get; set; } = 90;

    public static HttpClientConfiguration Default { get; } = new()
    {
      UseResilientHttp = true,
      RetryCount = 3,
      Timeout = 90
    };
  }
}
