/*
 * Get-only view of a PIN object for its detail screen: name, id, type, try limits, PIN length
 * bounds, and the initialized and blocked flags. The source PinInfoViewModel is held in the
 * settable Context.
 */
using Welmeno.CardManager.Views;

namespace Welmeno.CardManager.ViewModels;

public interface IPinDetailViewModel : IRunnableViewModel
{
    PinInfoViewModel Context { get; set; }
    string ViewTitle { get; }
    string Name { get; }
    string Id { get; }
    string Type { get; }
    int? TryLimit { get; }
    int? MaxTryLimit { get; }
    int? MinPinLength { get; }
    int? MaxPinLength { get; }
    bool IsInitialized { get; }
    bool IsBlocked { get; }
}
