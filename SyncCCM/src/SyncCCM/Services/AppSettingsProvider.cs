/*
 * Loads application settings from an XML file the first time they are requested and returns the
 * same cached object afterwards. Each setting is the text of a child of the root element named
 * after the AppSettings property; WsCcmUrl is required and the rest are optional. A missing file,
 * a missing required element, a non-integer number, or an invalid URL or AuthType value surfaces
 * as AppSettingsException.
 */
using SyncCCM.Models;
using System;
using System.Security.Authentication;
using System.Text;
using System.Xml;
using NLog;

namespace SyncCCM.Services
{
    public class AppSettingsProvider : IAppSettingsProvider
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
        private readonly string _configFile;
        /// <summary>
        /// Stays null until a load succeeds; a failed load leaves it null, so the next GetSettings
        /// call tries again.
        /// </summary>
        private AppSettings _settings;

        public AppSettingsProvider(string configFile)
        {
            // Whitespace-only paths are rejected as well as null and empty ones.
            if (string.IsNullOrWhiteSpace(configFile))
            {
                throw new ArgumentNullException(nameof(configFile));
            }

            _configFile = configFile;
        }


        public AppSettings GetSettings()
        {
            if (_settings == null)
            {
                _settings = Load();
            }

            return _settings;
        }

        private AppSettings Load()
        {
            var settings = new AppSettings();

            // Load the application specific configuration section.
            //
            var config = new XmlDocument();
            try
            {
                // Load and parse errors are wrapped, with the original kept as the inner
                // exception.
                config.Load(_configFile);
            }
            catch (Exception ex)
            {
                throw new AppSettingsException("Failed to load configuration file. ", ex);
            }

            settings.WsCcmUrl = GetConfigElementString(config.DocumentElement, nameof(settings.WsCcmUrl));
            // AuthType defaults to 1 when the element is absent or blank; User, Password and
            // AppLanguage default to null.
            settings.AuthType = GetConfigElementInt(config.DocumentElement, nameof(settings.AuthType), true, 1);
            settings.User = GetConfigElementString(config.DocumentElement, nameof(settings.User), true);
            settings.Password = GetConfigElementString(config.DocumentElement, nameof(settings.Password), true);
            settings.AppLanguage = GetConfigElementString(config.DocumentElement, nameof(settings.AppLanguage), true);

            // The lambda runs only if Info logging is enabled, and it writes only the URL and
            // AuthType, leaving User and Password out of the log.
            _log.Info(() =>
            {
                var sb = new StringBuilder("Config values:", 1024);
                sb.AppendFormat("\n  {0}: {1}", nameof(settings.WsCcmUrl), settings.WsCcmUrl);
                sb.AppendFormat("\n  {0}: {1}", nameof(settings.AuthType), settings.AuthType);

                return sb.ToString();
            });

            // Validation runs after logging, so invalid values still appear in the log before the
            // exception.
            Validate(settings);

            return settings;
        }

        private void Validate(AppSettings settings)
        {
            if (!ValidateUrl(settings.WsCcmUrl, true))
            {
                throw new AppSettingsException("Invalid value of config element <WsCcmUrl>.");
            }

            // Only 0 and 1 are accepted; MainWindow treats 1 as Windows authentication.
            if (settings.AuthType < 0 || settings.AuthType > 1)
            {
                throw new AppSettingsException("Invalid value of config element <AuthType>.");
            }
        }

        private bool ValidateUrl(string url, bool isMandatory = false)
        {
            if (!string.IsNullOrWhiteSpace(url))
            {
                try
                {
                    var uri = new Uri(url);
                    return uri.IsAbsoluteUri && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                return !isMandatory;
            }
        }

        private string GetConfigElementString(XmlElement element, string configElement, bool optional = false, string defaultValue = null)
        {
            // The indexer returns the first child element with that name or null, and blank text
            // is treated the same as a missing element.
            var stringValue = element[configElement]?.InnerText;
            if (string.IsNullOrWhiteSpace(stringValue))
            {
                if (!optional)
                {
                    throw new AppSettingsException("Config element <" + configElement + "> not found.");
                }
                else
                {
                    stringValue = defaultValue;
                }
            }
            return stringValue;
        }

        private int GetConfigElementInt(XmlElement element, string configElement, bool optional = false, int defaultValue = 0)
        {
            int value;

            var stringValue = element[configElement]?.InnerText;
            if (string.IsNullOrWhiteSpace(stringValue))
            {
                if (!optional)
                {
                    throw new AppSettingsException("Config element <" + configElement + "> not found.");
                }
                value = defaultValue;
            }
            else
            {
                try
                {
                    // int.Parse uses the current culture and rejects values such as '1.0' or
                    // 'abc'; the parse exception is replaced by AppSettingsException without being
                    // kept as the inner exception.
                    value = int.Parse(stringValue);
                }
                catch (Exception)
                {
                    throw new AppSettingsException("Conversion of config element <" + configElement + "> to <int> failed.");
                }
            }

            return value;
        }

    }
}
