using FeatureToggle;

namespace Welmeno.CardManager.Features
{
    /// <summary>
    /// Feature toggle, read from appSettings key "FeatureToggle.DisableWpfHwAcceleration".
    /// </summary>
    public class DisableWpfHwAcceleration : SimpleFeatureToggle
    {
    }
}
