/*
 * Contract that applies the log level given by the supplied user preferences.
 */
using Welmeno.CardManager.Services;

namespace Welmeno.CardManager.Infrastructure.Logging
{
    public interface ILoggingSettingService
    {
        void ApplyNewLogLevel(UserPreferences preferences);
    }
}
