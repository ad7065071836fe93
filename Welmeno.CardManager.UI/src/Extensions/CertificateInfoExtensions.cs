/*
 * Picks a name to show for a certificate or CA certificate from its raw encoded bytes, falling
 * back to a localized generic label.
 */
using System.Security.Cryptography.X509Certificates;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Resources;

namespace Welmeno.CardManager.Extensions
{
    public static class CertificateInfoExtensions
    {
        public static string GetDisplayName(this CertificateInfo certificateInfo)
        {
            return GetDisplayName(certificateInfo.RawCertificate);
        }

        public static string GetDisplayName(this CaCertificateInfo certificateInfo)
        {
            return GetDisplayName(certificateInfo.RawCertificate);
        }

        private static string GetDisplayName(byte[] certificateRawData)
        {
            // The raw bytes are parsed on every call; data that is not a certificate makes the
            // constructor throw.
            var certificate = new X509Certificate2(certificateRawData);
            var nameTypes = new[]
                            {
                                X509NameType.SimpleName,
                                X509NameType.UpnName,
                                X509NameType.EmailName
                            };

            // Tries the subject's simple name, then its UPN, then its email, in that order;
            // passing false asks for subject names rather than issuer names. The first name that
            // is not blank wins.
            foreach (var nameType in nameTypes)
            {
                var name = certificate.GetNameInfo(nameType, false);
                if (!string.IsNullOrWhiteSpace(name))
                {
                    return name;
                }
            }

            // Reached only when all three names are null, empty or whitespace.
            return StringResources.MainWindow_TreeView_Certificate;
        }
    }
}
