using FeatureToggle;

namespace Welmeno.CardManager.Features
{
    /// <summary>
    /// Feature toggle, read from appSettings key "FeatureToggle.AutoReadCardsOnApplicationStartup".
    /// </summary>
    public class AutoReadCardsOnApplicationStartup : SimpleFeatureToggle
    {
    }
}
