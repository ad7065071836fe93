using FeatureToggle;

namespace Welmeno.CardManager.Features
{
    /// <summary>
    /// Feature toggle, read from appSettings key "FeatureToggle.RootCertificatesSupported".
    /// </summary>
    public class RootCertificatesSupported : SimpleFeatureToggle
    {
    }
}
