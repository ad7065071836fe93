/*
 * View that can be run with a NavigationContext, the same call IRunnableViewModel declares.
 */
using Welmeno.CardManager.Services;

namespace Welmeno.CardManager.Views;

public interface IRunnableView : IView
{
    void Run(NavigationContext args);
}
