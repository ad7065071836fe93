/*
 * Maps the two logging checkboxes in user preferences to an NLog level and applies that level to
 * the global NLog configuration at runtime.
 */
using NLog;

using Welmeno.CardManager.Services;
using NLog.Config;

namespace Welmeno.CardManager.Infrastructure.Logging
{
	/// <summary>
	/// Service for applying settings for logging.
	/// </summary>
	public class LoggingSettingService : ILoggingSettingService, ILoggingSettingExtendedService
	{
		#region Construc/Dispose

		public LoggingSettingService()
		{
		}
		
		#endregion
		
		#region Methods

		public LogLevel GetLogLevel(UserPreferences preferences)
		{
			// Debug wins over Info because it is checked last. LogInfo and LogDebug both true give
			// Debug, and neither gives Off.
			LogLevel result = LogLevel.Off;

			//pokud je info zaskrtnuté
			if (preferences.LogInfo)
			{
				result = LogLevel.Info;
			}
			
			//pokud je debug zaskrtnutý
			if (preferences.LogDebug)
			{
				result = LogLevel.Debug;
			}
			
			return result;
		}
		
		public void ApplyNewLogLevel(UserPreferences preferences)
		{
			LogLevel logLevel = GetLogLevel(preferences);

			// Off disables logging as a whole and leaves the rules alone. Any other level
			// re-enables logging and makes every rule accept that level up to Fatal, so Info
			// enables Info through Fatal.
			if (logLevel == LogLevel.Off)
			{
				if (LogManager.IsLoggingEnabled())
				{
					LogManager.DisableLogging();
				}
			}
			else
			{
				if (!LogManager.IsLoggingEnabled())
				{
					LogManager.EnableLogging();
				}

				foreach (LoggingRule rule in LogManager.Configuration.LoggingRules)
				{
					rule.SetLoggingLevels(logLevel, LogLevel.Fatal);
				}
			}

			// Loggers that already exist keep their old setup unless they are reconfigured.
			LogManager.ReconfigExistingLoggers();
		}
		#endregion
	}
}
