namespace Welmeno.CardManager.Views;

/// <summary>
/// Page that changes (or unblocks) a PIN object.
/// </summary>
public interface IChangePinView : IRunnableView
{
}
