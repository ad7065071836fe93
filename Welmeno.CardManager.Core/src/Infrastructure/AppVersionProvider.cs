/*
 * Reads the application's version string from the registry and the executable's version from the
 * entry assembly. GetCurrentVersion takes a key name from configuration and the hive, key template
 * and value name from Constants.RegistrySettings, then passes them to the registry service. Any
 * exception during that lookup is logged and replaced by a fixed fallback version. GetExeVersion
 * just forwards to the assembly version provider.
 */
using Castle.Core.Logging;

using Welmeno.Castle.Extensions.Aspects;
using Welmeno.CardManager.Configuration;

namespace Welmeno.CardManager.Infrastructure
{
	[LoggingAspect]
	public class AppVersionProvider: IAppVersionProvider
	{
		/// <summary>
		/// Returned by GetCurrentVersion whenever the registry lookup throws, including when the
		/// configuration setting or any registry setting is empty.
		/// </summary>
		private const string FallBackApplicationVersion = "1.0";
		
		private readonly IRegistryService registryService;
		private readonly IAssemblyVersionProvider assemblyVersionProvider;
		private readonly IConfigurationManager configurationManager;
		
		public AppVersionProvider(IRegistryService registryService,
							  		IAssemblyVersionProvider assemblyVersionProvider,
							  		IConfigurationManager configurationManager)
		{
			Guard.ThrowIfNull(
				registryService, nameof(registryService));
			Guard.ThrowIfNull(
				assemblyVersionProvider, nameof(assemblyVersionProvider));
			Guard.ThrowIfNull(
				configurationManager, nameof(configurationManager));
			
			
			Logger = NullLogger.Instance;
			this.registryService = registryService;
			this.assemblyVersionProvider = assemblyVersionProvider;
			this.configurationManager = configurationManager;
		}
		
		public ILogger Logger { get; set; }
		
		public string GetCurrentVersion()
		{
			return GetAppVersionFromRegistry();
		}

		public string GetExeVersion()
		{
			return assemblyVersionProvider.GetVersion();
		}
		
		private string GetAppVersionFromRegistry()
		{
			try
			{
				string appVersionRegistryKeyName =
					GetConfiguredAppVersionKeyRegistryName();

				RegistrySettings registrySettings = Constants.RegistrySettings;

				string hiveMachineName = registrySettings.HiveMachineName;
				if (string.IsNullOrEmpty(hiveMachineName))
				{
					throw new System.InvalidOperationException(
						"Unexpected hiveMachineName. hiveMachineName is empty.");
				}
				// The settings' key name is a format template whose {0} receives the configured
				// name: template Root\{0} with configured Main gives Root\Main. A template without
				// {0} ignores the configured name.
				string appVersionKeyName = string.Format(registrySettings.AppVersionKeyName, appVersionRegistryKeyName);
				if (string.IsNullOrEmpty(appVersionKeyName))
				{
					throw new System.InvalidOperationException(
						"Unexpected appVersionKeyName. appVersionKeyName is empty.");
				}
				string appVersionValueName = registrySettings.AppVersionValueName;
				if (string.IsNullOrEmpty(appVersionValueName))
				{
					throw new System.InvalidOperationException(
						"Unexpected appVersionValueName. appVersionValueName is empty.");
				}
				// A missing key or value makes GetValue return null, which is passed back as is
				// and is not replaced by the fallback.
				return registryService.GetValue(
					hiveMachineName,
					appVersionKeyName,
					appVersionValueName);
			}
			catch (System.Exception ex)
			{
				Logger.Error(
					"Chyba při čtení verze aplikace z registru: " +
					ex.Message,
					ex);

				//zde fallback
				return FallBackApplicationVersion;
			}
		}

		/// <summary>
		/// Throws when the AppVersionRegistryKey setting is missing or empty, and the caller turns
		/// that exception into the fallback version.
		/// </summary>
		private string GetConfiguredAppVersionKeyRegistryName()
		{
			string result = configurationManager.GetConfiguredValue(
				"AppVersionRegistryKey");

			if (string.IsNullOrEmpty(result))
			{
				throw new System.InvalidOperationException(
					"Parameter AppVersionRegistryKey not found in configuration file");
			}

			return result;
		}
	}

	public class RegistrySettings
	{
		public string HiveMachineName { get; set; }
		public string AppVersionKeyName { get; set; }
		public string AppVersionValueName { get; set; }
		
		public RegistrySettings()
		{
		}
	}
}
