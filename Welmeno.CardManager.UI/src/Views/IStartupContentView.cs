namespace Welmeno.CardManager.Views;

/// <summary>
/// Page shown when the application starts.
/// </summary>
public interface IStartupContentView : IRunnableView
{
}
