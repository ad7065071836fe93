namespace Welmeno.CardManager.ViewModels;

/// <summary>
/// Keys of the appSettings values that the view models read through IConfigurationManager.
/// </summary>
public static class ConfigurationKey
{
    public const string RemoteUnblockContactInfo = nameof(RemoteUnblockContactInfo);
}
