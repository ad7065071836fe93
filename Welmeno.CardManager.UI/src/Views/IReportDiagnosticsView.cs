namespace Welmeno.CardManager.Views;

/// <summary>
/// Dialog that sends diagnostics to the support.
/// </summary>
public interface IReportDiagnosticsView : IRunnableView, IDialogView
{
}
