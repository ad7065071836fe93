using System.Threading.Tasks;

namespace Welmeno.CardManager.Services.ApiGateways
{
  /// <summary>
  /// Klient služby svc-support
  /// </summary>
  public interface ISupportServiceClient
  {
    /// <summary>
    /// Zajistí vytvoření HD-TICKET v systému
    /// </summary>
    Task<CreateTicketResponse> CreateTicketAsync(CreateTicketRequest request);

    /// <summary>
    /// Přidá přílohu k tiketu
    /// </summary>
    Task AddAttachment(string ticketId, string fileName, byte[] fileContent);

    /// <summary>
    /// Ukončí ticket
    /// </summary>
    Task EndTicket(string ticketId);
  }
}
