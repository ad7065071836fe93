/*
 * Lifecycle for navigable view models: Run receives a NavigationContext, QueryStop returns a bool,
 * and Stop takes no arguments.
 */
using Welmeno.CardManager.Services;

namespace Welmeno.CardManager.ViewModels;

public interface IRunnableViewModel : IViewModel
{
    void Run(NavigationContext args);

    bool QueryStop();

    void Stop();
}
