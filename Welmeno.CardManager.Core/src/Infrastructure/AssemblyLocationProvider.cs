using System;

namespace Welmeno.CardManager.Infrastructure
{
	/// <summary>
	/// Provider for assembly location.
	/// </summary>
	public class AssemblyLocationProvider: IAssemblyLocationProvider
	{
		/// <summary>
		/// Returns the base directory of the application.
		/// </summary>
		public string GetLocation()
		{
			// Das Verzeichnis der Applikation
			string location = AppContext.BaseDirectory;
			// Returns the application base directory, even when the assembly sits elsewhere.
			return location;
		}
	}
}
