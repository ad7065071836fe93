/*
 * Hands out the report diagnostics view model through GetModel.
 */
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Services
{
    public interface IReportDiagnosticsViewModelProvider
    {
        IReportDiagnosticsViewModel GetModel();
    }
}
