// Stand-in: replaces Is<T> of the FeatureToggle library, which is not served.
namespace FeatureToggle;

/// <summary>
/// Reads a toggle by its type: <c>Is&lt;MyToggle&gt;.Enabled</c>.
/// </summary>
public static class Is<T> where T : IFeatureToggle, new()
{
    public static bool Enabled => new T().FeatureEnabled;
}
