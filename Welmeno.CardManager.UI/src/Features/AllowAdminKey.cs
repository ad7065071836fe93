using FeatureToggle;

namespace Welmeno.CardManager.Features
{
    /// <summary>
    /// Feature toggle, read from appSettings key "FeatureToggle.AllowAdminKey".
    /// </summary>
    public class AllowAdminKey : SimpleFeatureToggle
    {
    }
}
