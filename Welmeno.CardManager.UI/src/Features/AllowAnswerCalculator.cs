using FeatureToggle;

namespace Welmeno.CardManager.Features
{
    /// <summary>
    /// Feature toggle, read from appSettings key "FeatureToggle.AllowAnswerCalculator".
    /// </summary>
    public class AllowAnswerCalculator : SimpleFeatureToggle
    {
    }
}
