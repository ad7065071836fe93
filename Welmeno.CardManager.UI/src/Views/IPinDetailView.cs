namespace Welmeno.CardManager.Views;

/// <summary>
/// Detail page of a PIN object.
/// </summary>
public interface IPinDetailView : IRunnableView
{
}
