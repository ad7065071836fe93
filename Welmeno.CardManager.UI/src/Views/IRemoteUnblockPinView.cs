namespace Welmeno.CardManager.Views;

/// <summary>
/// Page that unblocks a PIN remotely by challenge and response.
/// </summary>
public interface IRemoteUnblockPinView : IRunnableView
{
}
