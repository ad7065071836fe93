/*
 * Runnable PIN unblock screen; apart from the lifecycle, it exposes only a title.
 */
namespace Welmeno.CardManager.ViewModels;

public interface IUnblockPinViewModel : IRunnableViewModel
{
    string ViewTitle { get; }
}
