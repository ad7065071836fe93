/*
 * Reads application settings by key from the process configuration file through the framework's
 * AppSettings. The class is marked with the LoggingAspect attribute.
 */
using System.Configuration;

using Welmeno.Castle.Extensions.Aspects;

namespace Welmeno.CardManager.Configuration
{
    [LoggingAspect]
    public class ConfigurationManager : IConfigurationManager
    {
        #region Constructors

        public ConfigurationManager()
        {
        }

        #endregion

        #region IConfigurationManager Members

        public string GetConfiguredValue(string key)
        {
            Guard.ThrowIfNullOrEmpty(key, nameof(key));

            // The fully qualified name is needed because this class has the same name as the
            // framework class. A key that is absent yields null, not an exception.
            return System.Configuration.ConfigurationManager.AppSettings[key];
        }

        #endregion
    }
}
