using FeatureToggle;

namespace Welmeno.CardManager.Features
{
    /// <summary>
    /// Feature toggle, read from appSettings key "FeatureToggle.AllowRemoteUnblock".
    /// </summary>
    public class AllowRemoteUnblock : SimpleFeatureToggle
    {
    }
}
