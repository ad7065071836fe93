/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace Welmeno.CardManager.Infrastructure
{
	public class ApplicationInfo
	{
		#region Construc/Dispose
		
		public ApplicationInfo()
		{
		}
		
		#endregion
	}
}
