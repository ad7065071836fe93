namespace Welmeno.CardManager.Views;

/// <summary>
/// Detail page of a CA certificate on the card.
/// </summary>
public interface ICaCertificateDetailView : IRunnableView
{
}
