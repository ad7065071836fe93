// Stand-in: replaces the settings-based toggle base class of the FeatureToggle library, which is
// not served.
using System.Configuration;

namespace FeatureToggle;

/// <summary>
/// A toggle read from the program's appSettings under the key "FeatureToggle.{toggle class name}":
/// on when the value is "true" (any case), off when it is anything else or missing.
/// </summary>
public abstract class SimpleFeatureToggle : IFeatureToggle
{
    public const string KeyPrefix = "FeatureToggle.";

    public bool FeatureEnabled
    {
        get
        {
            var value = ConfigurationManager.AppSettings[KeyPrefix + GetType().Name];
            return bool.TryParse(value?.Trim(), out var enabled) && enabled;
        }
    }
}
