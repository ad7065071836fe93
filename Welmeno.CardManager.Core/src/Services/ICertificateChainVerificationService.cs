using System.Security.Cryptography.X509Certificates;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Certificate chain verification service.
    /// </summary>
    public interface ICertificateChainVerificationService
    {
        CertificateVerificationResult Verify(X509Certificate2 certificate);
    }
}
