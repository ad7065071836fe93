using FeatureToggle;

namespace Welmeno.CardManager.Features
{
    /// <summary>
    /// Feature toggle, read from appSettings key "FeatureToggle.CanUnblockNotBlockedPinObjects".
    /// </summary>
    public class CanUnblockNotBlockedPinObjects : SimpleFeatureToggle
    {
    }
}
