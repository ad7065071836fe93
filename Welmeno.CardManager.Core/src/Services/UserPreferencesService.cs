/*
 * Loads and saves user preferences as JSON in a file named UserPreferences.json, kept in the user
 * store that the file store provider returns. GetPreferences reads and deserializes that file when
 * it exists. When the file is missing, or on any error, it returns a new default UserPreferences.
 * SavePreferences serializes and writes the preferences, then applies their log level through the
 * logging setting service. ApplyNewLogLevelSettings can also be called on its own, and it logs
 * failures as warnings instead of throwing.
 */
using Welmeno.CardManager.Infrastructure.Logging;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Služba pro uživatelské předvolby.
    /// </summary>
    public class UserPreferencesService : IUserPreferencesService
    {
        /// <summary>
        /// Úložiště souborů.
        /// </summary>
        private readonly IFileStoreProvider fileStoreProvider;

        /// <summary>
        /// Služba pro práci s JSON.
        /// </summary>
        private readonly IJsonConvertService jsonConvertService;

        /// <summary>
        /// Služba pro logování.
        /// </summary>
        private readonly ILoggingSettingService loggingSettingService;

        /// <summary>
        /// Inicializuje novou instanci.
        /// </summary>
        /// <param name="fileStoreProvider">Úložiště souborů.</param>
        /// <param name="jsonConvertService">Služba pro práci s JSON.</param>
        /// <param name="loggingSettingService">Služba pro logování.</param>
        public UserPreferencesService(IFileStoreProvider fileStoreProvider, IJsonConvertService jsonConvertService, ILoggingSettingService loggingSettingService)
        {
            Guard.ThrowIfNull(fileStoreProvider, nameof(fileStoreProvider));
            Guard.ThrowIfNull(jsonConvertService, nameof(jsonConvertService));
            Guard.ThrowIfNull(loggingSettingService, nameof(loggingSettingService));

            this.fileStoreProvider = fileStoreProvider;
            this.jsonConvertService = jsonConvertService;
            this.loggingSettingService = loggingSettingService;
            // Logger starts as NullLogger.Instance, so logging calls work before a real logger is
            // assigned through the property.
            this.Logger = NullLogger.Instance;
        }

        /// <inheritdoc />
        public ILogger Logger { get; set; }

        /// <inheritdoc />
        public UserPreferences GetPreferences()
        {
            try
            {
                string fileName = GetFileName();

                var fileStore = GetUserFileStore();
                // A missing file is not an error: on first use the caller simply gets default
                // preferences.
                if (fileStore.Exists(fileName))
                {
                    string preferencesText = fileStore.ReadAllText(fileName);

                    return this.jsonConvertService.DeserializeObject<UserPreferences>(preferencesText);
                }

                return new UserPreferences();
            }
            catch (Exception ex)
            {
                // Any failure here is logged as a warning and replaced by defaults, whether it
                // comes from getting the store, reading the file or deserializing it. The
                // unreadable file is left in place, so the next save overwrites it.
                this.Logger.Warn($"Chyba při čtení uživatelské konfigurace: {ex.Message}", ex);
                return new UserPreferences();
            }
        }

        /// <summary>
        /// Vrátí instanci <see cref="IFileStore" /> pro uživatelská nastavení.
        /// </summary>
        /// <returns>Instance <see cref="IFileStore" />.</returns>
        private IFileStore GetUserFileStore() => this.fileStoreProvider.GetUserStore();

        /// <summary>
        /// Vrátí název souboru.
        /// </summary>
        /// <returns>Název souboru.</returns>
        private string GetFileName() => "UserPreferences.json";

        /// <inheritdoc />
        public void SavePreferences(UserPreferences preferences)
        {
            // Saving has no catch, unlike loading: serialization or write failures reach the
            // caller, and the log level is then not applied.
            Guard.ThrowIfNull(preferences, nameof(preferences));

            string text  = this.jsonConvertService.SerializeObject(preferences);
            string fileName = GetFileName();

            GetUserFileStore().WriteAllText(fileName, text);

            // The log level is applied only after the file has been written, so the running
            // logging setup follows what was stored.
            this.ApplyNewLogLevelSettings(preferences);
        }

        /// <inheritdoc />
        public void ApplyNewLogLevelSettings(UserPreferences preferences)
        {
            try
            {
                // Failures in reconfiguring logging are only logged as warnings, so a save that
                // already wrote its file is not reported as failed.
                this.loggingSettingService.ApplyNewLogLevel(preferences);
            }
            catch (Exception ex)
            {
                this.Logger.Warn($"Chyba při rekonfiguraci logování: {ex.Message}", ex);
            }
        }
    }
}
