/*
 * Contract returning the application's current version and its executable version as strings.
 */
namespace Welmeno.CardManager.Infrastructure
{
    public interface IAppVersionProvider
    {
        string GetCurrentVersion();

        string GetExeVersion();
    }
}
