/*
 * Calls the support service to create a ticket, attach a file to it and end it. Each call goes
 * through the HTTP client the provider supplies for the SupportServiceClient purpose. Ticket
 * creation posts the request as JSON to the base URL and deserializes the reply into
 * CreateTicketResponse; the other two calls build sub-paths under the ticket id. Every call uses
 * CancellationToken.None and throws through EnsureSuccessStatusCode on a non-success status, and
 * each response is disposed after use.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Castle.Core.Logging;
using Welmeno.Castle.Extensions.Aspects;
using Welmeno.CardManager.Net;

namespace Welmeno.CardManager.Services.ApiGateways
{
  /// <summary>
  /// Klient služby svc-support
  /// </summary>
  [LoggingAspect]
  public class SupportServiceClient : ISupportServiceClient
  {
    private readonly IJsonConvertService jsonConvertService;
    private readonly IHttpClientProvider httpClientProvider;
    private readonly string serviceUrl;

    /// <summary>
    /// Konstruktor.
    /// </summary>
    /// <param name="httpClientProvider">Http client</param>
    /// <param name="jsonConvertService">Služba pro provádění konverzí z/do json formátu</param>
    /// <param name="serviceUrl">URL API</param>
    public SupportServiceClient(IHttpClientProvider httpClientProvider, IJsonConvertService jsonConvertService, string serviceUrl)
    {
      Guard.ThrowIfNull(httpClientProvider, nameof(httpClientProvider));
      Guard.ThrowIfNull(jsonConvertService, nameof(jsonConvertService));
      Guard.ThrowIfNullOrEmpty(serviceUrl, nameof(serviceUrl));

      this.httpClientProvider = httpClientProvider;
      this.jsonConvertService = jsonConvertService;
      this.serviceUrl = serviceUrl;
      Logger = NullLogger.Instance;
    }

    /// <summary>
    /// Logger třídy.
    /// </summary>
    public ILogger Logger { get; set; }

    /// <summary>
    /// Zajistí vytvoření HD-TICKET v systému
    /// </summary>
    /// <param name="request">Data požadavku</param>
    /// <returns>Odpověď serveru</returns>
    public async Task<CreateTicketResponse> CreateTicketAsync(CreateTicketRequest request)
    {
      var url = GetBasicUrl();
      // The using block disposes the response, so its content must be read before the method
      // returns.
      using (var response = await GetHttpClient().PostAsync(url, request, CancellationToken.None).ConfigureAwait(false))
      {
        response.EnsureSuccessStatusCode();
        var responseString =
          await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);

        return jsonConvertService.DeserializeObject<CreateTicketResponse>(responseString);
      }
    }

    /// <summary>
    /// Metoda zajistí přidání přílohy k tiketu
    /// </summary>
    /// <param name="ticketId">Identifikátor ticketu</param>
    /// <param name="fileName">Název souboru</param>
    /// <param name="fileContent">Data</param>
    public async Task AddAttachment(string ticketId, string fileName, byte[] fileContent)
    {
      // With id 42 the path becomes the base URL followed by /42/attachments; the id is inserted
      // as given, without escaping.
      var url = $"{GetBasicUrl()}/{ticketId}/attachments";
      // The file name goes in a File-Name request header because the body carries only the raw
      // bytes.
      var headers = new Dictionary<string, string>()
      {
        {
          "File-Name", fileName
        }
      };
      using HttpResponseMessage response =
        await GetHttpClient().PostBinaryAsync(uri: url, item: fileContent, cancellationToken: CancellationToken.None, addHeaders: headers).ConfigureAwait(continueOnCapturedContext: false);
      response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Ukončí ticket
    /// </summary>
    public async Task EndTicket(string ticketId)
    {
      var url = $"{GetBasicUrl()}/{ticketId}/end";
      using HttpResponseMessage response =
        await GetHttpClient().PostAsync(uri: url, item: new { }, cancellationToken: CancellationToken.None).ConfigureAwait(continueOnCapturedContext: false);
      response.EnsureSuccessStatusCode();
    }

    private IHttpClient GetHttpClient()
    {
      // Called on every request; after the first call the provider returns its cached client.
      return httpClientProvider.GetHttpClient(HttpClientPurpose.SupportServiceClient);
    }

    private string GetBasicUrl()
    {
      return serviceUrl;
    }
  }
}
