using FeatureToggle;

namespace Welmeno.CardManager.Features
{
    /// <summary>
    /// Feature toggle, read from appSettings key "FeatureToggle.ExtendedViewAsDefault".
    /// </summary>
    public class ExtendedViewAsDefault : SimpleFeatureToggle
    {
    }
}
