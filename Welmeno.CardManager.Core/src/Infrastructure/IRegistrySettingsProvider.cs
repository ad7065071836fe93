/*
 * Contract returning a RegistrySettings object for the current settings.
 */
namespace Welmeno.CardManager.Infrastructure
{
    public interface IRegistrySettingsProvider
    {
        RegistrySettings GetCurrentSettings();
    }
}
