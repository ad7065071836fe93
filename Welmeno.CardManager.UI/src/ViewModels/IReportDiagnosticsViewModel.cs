namespace Welmeno.CardManager.ViewModels;

/// <summary>
/// Dialog that sends diagnostics with the user's contact details to support.
/// </summary>
public interface IReportDiagnosticsViewModel : IRunnableViewModel, IDialogViewModel
{
}
