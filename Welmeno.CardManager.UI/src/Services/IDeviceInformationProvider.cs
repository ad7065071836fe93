using Welmeno.CardManager.Services.ApiGateways;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Describes this application and the machine it runs on.
    /// </summary>
    public interface IDeviceInformationProvider
    {
        /// <summary>
        /// Gets the application id and version, the OS version and the device id.
        /// </summary>
        DeviceInfo GetDeviceInfo();
    }
}
