/*
 * Builds the full path of the application's executable. It appends ".exe" to the entry assembly's
 * simple name and combines the result with the directory from the location provider.
 */
using System.IO;
using System.Reflection;

namespace Welmeno.CardManager.Infrastructure
{
	/// <summary>
	/// Poskytuje jméno exe souboru aplikace.
	/// </summary>
	public class AssemblyFileNameProvider: IAssemblyFileNameProvider
	{
		private readonly IAssemblyLocationProvider assemblyLocationProvider;
		
		public AssemblyFileNameProvider(IAssemblyLocationProvider assemblyLocationProvider)
		{
			Guard.ThrowIfNull(
				assemblyLocationProvider, nameof(assemblyLocationProvider));

			this.assemblyLocationProvider = assemblyLocationProvider;
		}

		public string GetFileName()
		{
			// GetEntryAssembly can return null when there is no managed entry point, and the
			// overload then throws ArgumentNullException.
			Assembly assembly = Assembly.GetEntryAssembly();
			return GetFileName(assembly);
		}
		
		/// <summary>
		/// Vrací název assembly + ".exe" zadané assembly.
		/// </summary>
		/// <exception cref="System.ArgumentNullException"></exception>
		public string GetFileName(Assembly assembly)
		{
			if (assembly == null)
			{
				throw new System.ArgumentNullException(
					"assembly");
			}

			// An assembly named CardManager in base directory D:\App gives D:\App\CardManager.exe.
			// The name comes from the assembly identity, not from the file on disk.
			string fileName = assembly.GetName().Name + ".exe";
			return Path.Combine(
				assemblyLocationProvider.GetLocation(),
				fileName);
		}
	}
}
