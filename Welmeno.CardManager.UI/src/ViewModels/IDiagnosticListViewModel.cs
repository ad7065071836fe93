namespace Welmeno.CardManager.ViewModels;

/// <summary>
/// Page with the results of the diagnostics run.
/// </summary>
public interface IDiagnosticListViewModel : IRunnableViewModel
{
}
