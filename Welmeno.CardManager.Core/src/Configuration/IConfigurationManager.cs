/*
 * Abstraction for looking up a configured string value by key.
 */
namespace Welmeno.CardManager.Configuration
{
    public interface IConfigurationManager
    {
        string GetConfiguredValue(string key);
    }
}
