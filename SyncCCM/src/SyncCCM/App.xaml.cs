/*
 * Sets up the WPF application before any window runs. The constructor loads settings from
 * appsettings.xml into the static AppSettings and then picks and applies a UI language; the order
 * matters because language selection reads AppSettings.AppLanguage. The language comes from the
 * configured value, then the operating system culture, then English, and is applied as a specific
 * culture, then a neutral one, or left as the system culture. The startup handler loads the NLog
 * configuration and then configures the card library's AssemblyConfig with an NLog-backed log
 * factory, non-exclusive card connections and the accepted card families.
 */
using Welmeno.CardManager.Card.Setting;
using NLog;
using NLog.Config;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using SyncCCM.Models;
using SyncCCM.Services;
using Welmeno.CardManager.Card.Info;

namespace SyncCCM
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Every use goes through ?., so log calls in this class do nothing while this field is
        /// null.
        /// </summary>
        private static ILogger _logger;
        /// <summary>
        /// Set in the constructor; MainWindow reads the service URL, authentication type and
        /// credentials from it.
        /// </summary>
        public static AppSettings AppSettings { get; private set; }

        /// <summary>
        /// Settings must be loaded first because InitializeLocalization reads
        /// AppSettings.AppLanguage; a settings exception propagates out of this constructor.
        /// </summary>
        public App()
        {
            InitializeAppSettings();
            InitializeLocalization();
        }

        #region Private methods

        #region Settings initialization

        private static void InitializeAppSettings()
        {
            // A relative path resolves against the current working directory; a missing file,
            // invalid XML or bad values make GetSettings throw AppSettingsException.
            var settingsProvider = new AppSettingsProvider("appsettings.xml");
            AppSettings = settingsProvider.GetSettings();
        }

        #endregion

        #region Singleton creation

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The NLog configuration is loaded before the card library is handed the NLog-backed
            // factory, so loggers it creates follow nlog.config; a failure to load the file is
            // ignored and startup continues.
            try { LogManager.Setup().LoadConfigurationFromFile("nlog.config"); } catch (Exception) { }

            var assemblyConfig = new AssemblyConfig();
            var exclusiveConnection = false;

            // The calls chain on the same AssemblyConfig instance; the two card family flags are
            // OR-combined so cards of either family are accepted.
            assemblyConfig
                .UseLogging(new NLogLoggerFactory())
                .UseCardExclusiveConnection(exclusiveConnection)                         // where ccm-card-API would lock connection to a card reader
                .SetCardFamilyFiltr(CardFamily.GemalotoCPX | CardFamily.GemaltoDotNET)   // filtr for supported card families
                .SetPinLanguageId(PinLanguageId.DefaultWindows);                         // DefaultWindows - PIN dialog using current Windows language
        }
        #endregion

        #region Localization logic

        /// <summary>
        /// Reads AppSettings, so it must run after InitializeAppSettings.
        /// </summary>
        private void InitializeLocalization()
        {
            var lang = GetLanguage(AppSettings.AppLanguage);
            SetupLanguage(lang);
        }

        /// <summary>
        /// Resolves the language in three steps: the configured value, then the prefix of the
        /// current culture name, then English, e.g. a setting of 'cz' gives CS, no setting on a
        /// 'de-AT' system gives DE, and no setting on 'fr-FR' gives EN.
        /// </summary>
        private ApplicationLangParameter GetLanguage(string lang)
        {
            // A null or empty setting goes straight to the operating system culture; a non-empty
            // value matching none of the names below also falls through to it rather than to
            // English.
            if (!string.IsNullOrEmpty(lang))
            {
                // CZ is accepted as an alias for CS; comparisons ignore case, so 'cz', 'Cs' and
                // 'CS' all give CS.
                if (string.Equals(lang, "CZ", StringComparison.InvariantCultureIgnoreCase))
                {
                    _logger?.Debug($"GetLanguage, from value, langValue='{lang}', ApplicationLangParameter=CS");
                    return ApplicationLangParameter.CS;
                }
                else if (string.Equals(lang, ApplicationLangParameter.CS.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    _logger?.Debug($"GetLanguage, from value, langValue='{lang}', ApplicationLangParameter=CS");
                    return ApplicationLangParameter.CS;
                }
                else if (string.Equals(lang, ApplicationLangParameter.EN.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    _logger?.Debug($"GetLanguage, from value, langValue='{lang}', ApplicationLangParameter=EN");
                    return ApplicationLangParameter.EN;
                }
                else if (string.Equals(lang, ApplicationLangParameter.SK.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    return ApplicationLangParameter.SK;
                }
                else if (string.Equals(lang, ApplicationLangParameter.DE.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    _logger?.Debug($"GetLanguage, from value, langValue='{lang}', ApplicationLangParameter=DE");
                    return ApplicationLangParameter.DE;
                }
                else if (string.Equals(lang, ApplicationLangParameter.PL.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    _logger?.Debug($"GetLanguage, from value, langValue='{lang}', ApplicationLangParameter=PL");
                    return ApplicationLangParameter.PL;
                }

            }

            // CurrentCulture is still the system culture here because SetupLanguage runs only
            // after this returns; matching is by two-letter prefix, e.g. 'pl-PL' gives PL.
            string currentCultureName = CultureInfo.CurrentCulture.Name;

            if (currentCultureName.StartsWith("cs", StringComparison.InvariantCultureIgnoreCase))
            {
                _logger?.Debug($"GetLanguage, from operating system, currentCultureName='{currentCultureName}', ApplicationLangParameter=CS");
                return ApplicationLangParameter.CS;
            }
            else if (currentCultureName.StartsWith("en", StringComparison.InvariantCultureIgnoreCase))
            {
                _logger?.Debug($"GetLanguage, from operating system, currentCultureName='{currentCultureName}', ApplicationLangParameter=EN");
                return ApplicationLangParameter.EN;
            }
            else if (currentCultureName.StartsWith("sk", StringComparison.InvariantCultureIgnoreCase))
            {
                _logger?.Debug($"GetLanguage, from operating system, currentCultureName='{currentCultureName}', ApplicationLangParameter=SK");
                return ApplicationLangParameter.SK;
            }
            else if (currentCultureName.StartsWith("de", StringComparison.InvariantCultureIgnoreCase))
            {
                _logger?.Debug($"GetLanguage, from operating system, currentCultureName='{currentCultureName}', ApplicationLangParameter=DE");
                return ApplicationLangParameter.DE;
            }
            else if (currentCultureName.StartsWith("pl", StringComparison.InvariantCultureIgnoreCase))
            {
                _logger?.Debug($"GetLanguage, from operating system, currentCultureName='{currentCultureName}', ApplicationLangParameter=PL");
                return ApplicationLangParameter.PL;
            }

            // Any culture not matched above ends up as English.
            _logger?.Debug("GetLanguage, default fallback, ApplicationLangParameter=EN");
            return ApplicationLangParameter.EN;
        }



        /// <summary>
        /// Maps the language to a specific and a neutral culture name, tries the specific one first
        /// and the neutral one second, and keeps the system culture if neither is available.
        /// </summary>
        private void SetupLanguage(ApplicationLangParameter? lang)
        {
            string specificCultureInfoString = null;
            string neutralCultureInfoString = null;

            // A null argument or an enum value without a mapping leaves every culture setting
            // unchanged.
            if (lang.HasValue)
            {
                switch (lang.Value)
                {
                    case ApplicationLangParameter.CS:
                        specificCultureInfoString = "cs-CZ";
                        neutralCultureInfoString = "cs";
                        break;

                    case ApplicationLangParameter.EN:
                        specificCultureInfoString = "en-US";
                        neutralCultureInfoString = "en";
                        break;

                    case ApplicationLangParameter.SK:
                        specificCultureInfoString = "sk-SK";
                        neutralCultureInfoString = "sk";
                        break;

                    case ApplicationLangParameter.DE:
                        specificCultureInfoString = "de-DE";
                        neutralCultureInfoString = "de";
                        break;

                    case ApplicationLangParameter.PL:
                        specificCultureInfoString = "pl-PL";
                        neutralCultureInfoString = "pl";
                        break;

                    default:
                        _logger?.Warn($"Unknown value for lang! lang='{lang}'");
                        return;
                }
            }
            else
            {
                _logger?.Warn($"Unknown value for lang! lang='{lang}'");
                return;
            }

            try
            {
                _logger?.Debug($"Trying to setup specific language ({specificCultureInfoString})");
                // string.Equals compares ordinally and case-sensitively, so the mapped names must
                // match the framework's casing exactly, e.g. 'cs-CZ'.
                var availableCulture = CultureInfo.GetCultures(CultureTypes.SpecificCultures).FirstOrDefault(ci => ci.Name.Equals(specificCultureInfoString));
                if (availableCulture != null)
                {
                    // Setting both current and default-thread cultures makes this thread and
                    // threads created later use it; CurrentUICulture decides which localized
                    // resources are looked up.
                    CultureInfo.CurrentCulture = availableCulture;
                    CultureInfo.CurrentUICulture = availableCulture;
                    CultureInfo.DefaultThreadCurrentCulture = availableCulture;
                    CultureInfo.DefaultThreadCurrentUICulture = availableCulture;
                    _logger?.Warn($"Specific language ({specificCultureInfoString}) will be used");
                    return;
                }
            }
            catch (CultureNotFoundException e)
            {
                _logger?.Warn(e, $"CultureNotFoundException for specific language ({specificCultureInfoString})");
            }
            catch (Exception e)
            {
                _logger?.Warn(e, $"Unexpected error during specific language ({specificCultureInfoString}) initialization. Falling back to system language");
            }


            // Reached when the specific culture was not found or its lookup threw; the neutral
            // culture, e.g. 'cs', is tried next.
            try
            {
                _logger?.Debug($"Trying to setup neutral language ({neutralCultureInfoString})");
                var availableCulture = CultureInfo.GetCultures(CultureTypes.NeutralCultures).FirstOrDefault(ci => ci.Name.Equals(neutralCultureInfoString));
                if (availableCulture != null)
                {
                    CultureInfo.CurrentCulture = availableCulture;
                    CultureInfo.CurrentUICulture = availableCulture;
                    CultureInfo.DefaultThreadCurrentCulture = availableCulture;
                    CultureInfo.DefaultThreadCurrentUICulture = availableCulture;
                    _logger?.Warn($"Neutral language ({neutralCultureInfoString}) will be used");
                    return;
                }
                else
                {
                    // If neither culture is available, the process keeps the system culture.
                    _logger?.Warn($"Neutral language {specificCultureInfoString} is not supported. System language will be used");
                }
            }
            catch (CultureNotFoundException e)
            {
                _logger?.Warn(e, $"CultureNotFoundException for neutral language ({neutralCultureInfoString})");
            }
            catch (Exception e)
            {
                _logger?.Warn(e, $"Unexpected error neutral during language ({neutralCultureInfoString}) initialization. Falling back to system language");
            }

        }

        #endregion

        #endregion
    }
}
