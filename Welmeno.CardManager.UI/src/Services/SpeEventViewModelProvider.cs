/*
 * Resolves the SPE event view model from the service locator each time GetModel is called. The
 * locator's registration decides its lifetime.
 */
using Welmeno.CardManager.Infrastructure;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Services
{
    public class SpeEventViewModelProvider : ISpeEventViewModelProvider
    {
        private readonly IServiceLocator serviceLocator;

        public SpeEventViewModelProvider(IServiceLocator serviceLocator)
        {
            Guard.ThrowIfNull(serviceLocator, nameof(serviceLocator));
            this.serviceLocator = serviceLocator;
        }

        public ISpeEventViewModel GetModel() => serviceLocator.Resolve<ISpeEventViewModel>();
    }
}
