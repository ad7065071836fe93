// Stand-in: replaces IFeatureToggle of the FeatureToggle library, which is not served.
namespace FeatureToggle;

/// <summary>
/// An optional feature that is switched on or off.
/// </summary>
public interface IFeatureToggle
{
    bool FeatureEnabled { get; }
}
