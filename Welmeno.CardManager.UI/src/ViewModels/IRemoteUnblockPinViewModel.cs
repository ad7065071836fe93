/*
 * Runnable screen for remote PIN unblocking; apart from the lifecycle, it exposes only a title.
 */
namespace Welmeno.CardManager.ViewModels;

public interface IRemoteUnblockPinViewModel : IRunnableViewModel
{
    string ViewTitle { get; }
}
