/*
 * Contract returning the state of a named Windows service as a string.
 */
namespace Welmeno.CardManager.Infrastructure
{
    public interface IWindowsService
    {
        string GetServiceState(string serviceName);
    }
}
