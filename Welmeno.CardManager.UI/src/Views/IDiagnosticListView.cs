namespace Welmeno.CardManager.Views;

/// <summary>
/// Page that lists the diagnostics results.
/// </summary>
public interface IDiagnosticListView : IRunnableView
{
}
