/*
 * Runnable view model bound to a settable CA certificate context.
 */
namespace Welmeno.CardManager.ViewModels
{
    public interface ICaCertificateDetailViewModel : IRunnableViewModel
    {
        CaCertificateInfoViewModel Context { get; set; }
    }
}
