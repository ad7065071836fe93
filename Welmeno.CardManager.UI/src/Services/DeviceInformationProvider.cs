using System;

using Welmeno.CardManager.Services.ApiGateways;
using Welmeno.Castle.Extensions.Aspects;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Implements <see cref="IDeviceInformationProvider"/>.
    /// </summary>
    [LoggingAspect]
    public class DeviceInformationProvider : IDeviceInformationProvider
    {
        private readonly Infrastructure.IAppVersionProvider appVersionProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInformationProvider"/> class.
        /// </summary>
        /// <param name="appVersionProvider">Instance of <see cref="Infrastructure.IAppVersionProvider"/></param>
        public DeviceInformationProvider(Infrastructure.IAppVersionProvider appVersionProvider)
        {
            Guard.ThrowIfNull(appVersionProvider, nameof(appVersionProvider));

            this.appVersionProvider = appVersionProvider;
            Logger = global::Castle.Core.Logging.NullLogger.Instance;
        }

        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        /// <value>
        /// The logger.
        /// </value>
        public global::Castle.Core.Logging.ILogger Logger { get; set; }

        /// <summary>
        /// The application id is fixed and the device id is the machine name, so two machines with
        /// the same name report the same device.
        /// </summary>
        public DeviceInfo GetDeviceInfo()
        {
            return new DeviceInfo
            {
                AppId = Constants.ApplicationIdentifier,
                AppVersion = appVersionProvider.GetExeVersion(),
                OsVersion = Environment.OSVersion.VersionString,
                DeviceId = Environment.MachineName,
            };
        }
    }
}
