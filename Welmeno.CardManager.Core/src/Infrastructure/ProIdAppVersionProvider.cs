/*
 * Reports the entry assembly's informational version as both the current version and the
 * executable version, so both methods return the same value.
 */
using System;
using System.Reflection;

using Castle.Core.Logging;

using Welmeno.Castle.Extensions.Aspects;

namespace Welmeno.CardManager.Infrastructure
{
	[LoggingAspect]
	public class ProIdAppVersionProvider: IAppVersionProvider
	{
		private readonly IAssemblyVersionProvider assemblyVersionProvider;
		
		public ProIdAppVersionProvider(
			  		IAssemblyVersionProvider assemblyVersionProvider)
		{
			Guard.ThrowIfNull(
				assemblyVersionProvider, nameof(assemblyVersionProvider));
			
			this.assemblyVersionProvider = assemblyVersionProvider;
		}
		
		public string GetCurrentVersion()
		{
			return GetInformationalVersion();
		}

		public string GetExeVersion()
		{
			return GetInformationalVersion();
		}

		private string GetInformationalVersion()
		{
			Assembly assembly = Assembly.GetEntryAssembly();

			var attrs = Attribute.GetCustomAttribute(
				assembly,
				typeof(AssemblyInformationalVersionAttribute));
			AssemblyInformationalVersionAttribute versionAttr =
				attrs as AssemblyInformationalVersionAttribute;
			
			// Without an AssemblyInformationalVersion attribute, the method falls back to the
			// numeric assembly version from the injected provider.
			if (versionAttr == null)
			{
				return assemblyVersionProvider.GetVersion();
			}
			return versionAttr.InformationalVersion;
		}
	}
}
