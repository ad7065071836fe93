namespace Welmeno.CardManager.Services.ApiGateways
{
  /// <summary>
  /// Odpověď API na požadavek o vytvoření ticketu
  /// </summary>
  public class CreateTicketResponse
  {
    /// <summary>
    /// Identifikátor vytvořeného ticketu
    /// </summary>
    public string TicketId { get; set; }

    /// <summary>
    /// Vrací textovou reprezentaci objektu
    /// </summary>
    public override string ToString()
    {
      // Doubled braces are escapes in the interpolated string, so the output is wrapped in literal
      // braces, e.g. "{TicketId=42}".
      return $"{{TicketId={TicketId}}}";
    }
  }
}
