using FeatureToggle;

namespace Welmeno.CardManager.Features
{
    /// <summary>
    /// Reads feature toggles by type; each read asks the toggle afresh.
    /// </summary>
    public class FeatureService : IFeatureService
    {
        public bool IsEnabled<T>() where T : IFeatureToggle, new()
        {
            return Is<T>.Enabled;
        }
    }
}
