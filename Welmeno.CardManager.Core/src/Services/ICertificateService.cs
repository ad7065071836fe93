using System.Security.Cryptography.X509Certificates;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Certificate service.
    /// </summary>
    public interface ICertificateService
    {
        /// <summary>
        /// Gets the subject alternative names of the certificate, one per line.
        /// </summary>
        string GetSubjectAlternativeNames(X509Certificate2 certificate);
    }
}
