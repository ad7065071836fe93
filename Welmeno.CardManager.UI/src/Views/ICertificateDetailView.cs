namespace Welmeno.CardManager.Views;

/// <summary>
/// Detail page of a certificate.
/// </summary>
public interface ICertificateDetailView : IRunnableView
{
}
