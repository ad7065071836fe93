using System;

using Welmeno.Castle.Extensions.Aspects;
using Welmeno.CardManager.Services;

namespace Welmeno.CardManager.Infrastructure
{
	/// <summary>
	/// Service for retrieving DateTime.
	/// </summary>
	[LoggingAspect]
	public class DateTimeService : IDateTimeService
	{
		#region Locked Methods

		
		/// <summary>
		/// Retrieves current DateTime.
		/// </summary>
		/// <returns>Current DateTime.</returns>
		public DateTime GetCurrent()
		{
			// Local time; use GetCurrentUtc for values compared across time zones.
			return DateTime.Now;
		}

		/// <summary>
		/// Retrieves current UTC DateTime.
		/// </summary>
		/// <returns>Current UTC DateTime.</returns>
		public DateTime GetCurrentUtc()
		{
			// UTC time, independent of the machine's time zone setting.
			return DateTime.UtcNow;
		}

		#endregion	
	}
}
