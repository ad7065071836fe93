using FeatureToggle;

namespace Welmeno.CardManager.Features
{
    /// <summary>
    /// Feature toggle, read from appSettings key "FeatureToggle.FilterOutSecondIok".
    /// </summary>
    public class FilterOutSecondIok : SimpleFeatureToggle
    {
    }
}
