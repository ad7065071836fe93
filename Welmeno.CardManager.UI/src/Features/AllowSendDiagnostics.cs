using FeatureToggle;

namespace Welmeno.CardManager.Features
{
    /// <summary>
    /// Feature toggle, read from appSettings key "FeatureToggle.AllowSendDiagnostics".
    /// </summary>
    public class AllowSendDiagnostics : SimpleFeatureToggle
    {
    }
}
