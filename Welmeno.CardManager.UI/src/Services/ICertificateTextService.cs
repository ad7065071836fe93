/*
 * Certificate text helpers: distinguished-name parsing, valid file names, and a state description
 * from a verification result, optionally in diagnostic form.
 */
using System.Security.Cryptography.X509Certificates;

namespace Welmeno.CardManager.Services
{
    public interface ICertificateTextService
    {
        string GetDnCommonName(string distinguishedName);
        string GetDnValuesWithoutIdentificators(string distinguishedName);
        string GetValidFileName(string fileName);
        string GetCertificateState(X509Certificate2 cert, CertificateVerificationResult verificationResult, bool diagnostic = false);
    }
}
