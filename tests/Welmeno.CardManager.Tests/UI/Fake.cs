using System.Reflection;

namespace Welmeno.CardManager.Tests.UI;

/// <summary>
/// An interface the test answers by member name ("get_X" for a property), for the parts whose real
/// implementation needs Windows or a window; a member it doesn't answer throws.
/// </summary>
public class Fake : DispatchProxy
{
    private Func<string, object?[]?, object?> answer = null!;

    public static T Of<T>(Func<string, object?[]?, object?> answer) where T : class
    {
        var fake = DispatchProxy.Create<T, Fake>();
        ((Fake)(object)fake).answer = answer;
        return fake;
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args) => answer(method!.Name, args);
}
