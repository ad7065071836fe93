namespace Welmeno.CardManager.Services.ApiGateways
{
  /// <summary>
  /// Třída obsahující základní info pro identifikaci instance systému na zařízení klienta
  /// </summary>
  public class DeviceInfo
  {
    /// <summary>
    /// Identifikátor instance aplikace
    /// </summary>
    public string AppId { get; set; }

    /// <summary>
    /// Verze aplikace
    /// </summary>
    public string AppVersion { get; set; }

    /// <summary>
    /// Verze OS
    /// </summary>
    public string OsVersion { get; set; }

    /// <summary>
    /// Jedinečný identifikátor zařízení, PC, workstationu nebo obdobného
    /// </summary>
    public string DeviceId { get; set; }

    /// <summary>
    /// Vrací textovou reprezentaci objektu
    /// </summary>
    public override string ToString()
    {
      // Prints every field, with doubled braces producing literal braces; none of these fields are
      // masked, unlike ContactInformation.
      return $"{{AppId={AppId},AppVersion={AppVersion},OsVersion={OsVersion},DeviceId={DeviceId}}}";
    }
  }
}
