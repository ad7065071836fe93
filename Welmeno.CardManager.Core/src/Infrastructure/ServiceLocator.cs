namespace Welmeno.CardManager.Infrastructure
{
	/// <summary>
	/// Service locator.
	/// </summary>
	public class ServiceLocator
	{
		#region Variables

		/// <summary>
		/// Static and shared by the process; null until SetLocator runs.
		/// </summary>
		private static IServiceLocator locator;
		#endregion

		/// <summary>
		/// Set locator.
		/// </summary>
		public static void SetLocator(IServiceLocator locator)
		{
			Guard.ThrowIfNull(
				locator, nameof(locator));
			
			// A later call replaces the earlier locator.
			ServiceLocator.locator = locator;
		}

		/// <summary>
		/// Locator instance.
		/// </summary>
		public static IServiceLocator Instance => locator;
	}
}
