/*
 * Contract for any source that hands out an AppSettings instance on request.
 */
using SyncCCM.Models;

namespace SyncCCM.Services
{
    public interface IAppSettingsProvider
    {
        AppSettings GetSettings();
    }
}
