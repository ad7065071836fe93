using FeatureToggle;

namespace Welmeno.CardManager.Features
{
    /// <summary>
    /// Feature toggle, read from appSettings key "FeatureToggle.AllowTroubleshooting".
    /// </summary>
    public class AllowTroubleshooting : SimpleFeatureToggle
    {
    }
}
