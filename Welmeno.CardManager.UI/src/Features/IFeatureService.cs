/*
 * Reports whether toggle type T, which needs a parameterless constructor, is enabled.
 */
using FeatureToggle;

namespace Welmeno.CardManager.Features
{
    public interface IFeatureService
    {
        bool IsEnabled<T>() where T : IFeatureToggle, new();
    }
}
