/*
 * Declares the features that can be toggled and a service that answers whether a given feature is
 * enabled.
 */
namespace Welmeno.CardManager.Features
{
    public enum Feature
    {
        AutoReadCardsOnApplicationStartup
    }

    public interface IFeatureToggleService
    {
        bool IsEnabled(Feature feature);
    }
}
