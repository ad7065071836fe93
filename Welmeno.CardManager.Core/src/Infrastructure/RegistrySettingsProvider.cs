/*
 * Hands out the settings held in Constants.RegistrySettings, the same source AppVersionProvider
 * reads directly. Its Logger defaults to the null logger.
 */
using Castle.Core.Logging;

using Welmeno.Castle.Extensions.Aspects;

namespace Welmeno.CardManager.Infrastructure
{
	[LoggingAspect]
	public class RegistrySettingsProvider : IRegistrySettingsProvider
	{
		#region Locked Properties

		/// <inheritdoc/>
		public ILogger Logger { get; set; }

		#endregion

		#region Construc/Dispose

		public RegistrySettingsProvider()
		{
			Logger = NullLogger.Instance;
		}

		#endregion

		public RegistrySettings GetCurrentSettings()
		{
			return Constants.RegistrySettings;
		}
	}
}
