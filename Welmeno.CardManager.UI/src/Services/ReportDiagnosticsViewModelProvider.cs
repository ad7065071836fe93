/*
 * Resolves the report-diagnostics view model from the service locator on every GetModel call. The
 * locator's registration decides whether that yields a new or a shared instance.
 */
using Welmeno.CardManager.Infrastructure;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Services
{
    public class ReportDiagnosticsViewModelProvider : IReportDiagnosticsViewModelProvider
    {
        private readonly IServiceLocator serviceLocator;
        public ReportDiagnosticsViewModelProvider(IServiceLocator serviceLocator)
        {
            Guard.ThrowIfNull(serviceLocator, nameof(serviceLocator));
            this.serviceLocator = serviceLocator;
        }

        public IReportDiagnosticsViewModel GetModel() => serviceLocator.Resolve<IReportDiagnosticsViewModel>();
    }
}
