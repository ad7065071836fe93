namespace Welmeno.CardManager.Views;

/// <summary>
/// Page that initializes a PIN object.
/// </summary>
public interface IInitializePinView : IRunnableView
{
}
