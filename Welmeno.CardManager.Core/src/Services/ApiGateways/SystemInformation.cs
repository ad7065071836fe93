namespace Welmeno.CardManager.Services.ApiGateways
{
  /// <summary>
  /// Třída obsahující základní informace o systému
  /// </summary>
  public class SystemInformation
  {
    /// <summary>
    /// Identifikátor aplikace
    /// </summary>
    public string ApplicationId { get; set; }

    /// <summary>
    /// Verze aplikace
    /// </summary>
    public string ApplicationVersion { get; set; }

    /// <summary>
    /// Verze operačního systému
    /// </summary>
    public string OsVersion { get; set; }

    /// <summary>
    /// Jedinečný identifikátor počítače
    /// </summary>
    public string DeviceId { get; set; }

    /// <summary>
    /// Vrací textovou reprezentaci
    /// </summary>
    /// <returns>Textová reprezentace objektu</returns>
    public override string ToString()
    {
      // Same field order as DeviceInfo, so log lines of both types read alike. Literal braces come
      // from the doubled braces; null properties print as empty text.
      return $"{{ApplicationId={ApplicationId},ApplicationVersion={ApplicationVersion},OsVersion={OsVersion},DeviceId={DeviceId}}}";
    }
  }
}
