namespace Welmeno.CardManager.Services.ApiGateways
{
  /// <summary>
  /// Požadavek API na vytvoření ticketu
  /// </summary>
  public class CreateTicketRequest
  {
    /// <summary>
    /// Kontaktní údaje uživatele
    /// </summary>
    public ContactInformation ContactInfo { get; set; }

    /// <summary>
    /// Popis problému
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Informace o systému
    /// </summary>
    public SystemInformation SystemInfo { get; set; }
  }
}
