/*
 * Contract that derives an NLog log level from user preferences.
 */
using NLog;

using Welmeno.CardManager.Services;

namespace Welmeno.CardManager.Infrastructure.Logging
{
    public interface ILoggingSettingExtendedService
    {
        LogLevel GetLogLevel(UserPreferences preferences);
    }
}
