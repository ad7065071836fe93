/*
 * Severity levels for certificate info status: info, warning, error, success.
 */
namespace Welmeno.CardManager.ViewModels
{
    public enum CertificateInfoStatusType
    {
        Info,
        Warning,
        Error,
        Success
    }
}
