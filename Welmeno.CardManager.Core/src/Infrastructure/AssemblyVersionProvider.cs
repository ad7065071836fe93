using System;
using System.Reflection;

namespace Welmeno.CardManager.Infrastructure
{
	/// <summary>
	/// Poskytuje verzi assembly.
	/// </summary>
	public class AssemblyVersionProvider: IAssemblyVersionProvider
	{
		/// <summary>
		/// Vrací verzi vstupní assembly aplikace.
		/// </summary>
		/// <exception cref="ArgumentNullException">Vstupní assembly není k dispozici</exception>
		public string GetVersion()
		{
			// The entry assembly can be null, in which case the overload throws.
			Assembly assembly = Assembly.GetEntryAssembly();
			
			return GetVersion(assembly);
		}

		/// <summary>
		/// Vrací verzi z zadané assembly.
		/// </summary>
		/// <exception cref="ArgumentNullException"></exception>
		public string GetVersion(Assembly assembly)
		{
			if (assembly == null) throw new ArgumentNullException("assembly");
			
			// May return null when the assembly name carries no version.
			string result = assembly.GetName()?.Version?.ToString();
			return result;
		}
	}
}
