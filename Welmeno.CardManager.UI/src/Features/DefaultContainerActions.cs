using FeatureToggle;

namespace Welmeno.CardManager.Features
{
    /// <summary>
    /// Feature toggle, read from appSettings key "FeatureToggle.DefaultContainerActions".
    /// </summary>
    public class DefaultContainerActions : SimpleFeatureToggle
    {
    }
}
