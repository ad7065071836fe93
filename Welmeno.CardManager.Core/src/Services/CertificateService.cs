/*
 * Turns the subject alternative name extension of a certificate into readable text, one "label:
 * value" line per name. The certificate overload finds the extension by its OID and passes it to
 * the extension overload, which decodes it through AltNames and keeps only UPN, DNS, IP and e-mail
 * entries.
 */
using Welmeno.CardManager.X509;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Implementation of certificate service interface.
    /// </summary>
    /// <seealso cref="ICertificateService" />
    public class CertificateService : ICertificateService
    {
        /// <summary>
        /// Gets the subject alternative names.
        /// </summary>
        /// <param name="certificate">The certificate.</param>
        /// <returns>Alternative names as string.</returns>
        /// <exception cref="System.ArgumentNullException">certificate</exception>
        public string GetSubjectAlternativeNames(X509Certificate2 certificate)
        {
            if (certificate == null) throw new ArgumentNullException(nameof(certificate));
            var extension = certificate.Extensions.Cast<X509Extension>()
                .FirstOrDefault(x => x.Oid.Value == "2.5.29.17");
            // A certificate without the extension yields an empty string, not an exception.
            if (extension == null) return string.Empty;
            return GetSubjectAlternativeNames(extension);
        }

        /// <summary>
        /// Gets the subject alternative names.
        /// </summary>
        /// <param name="extension">The extension.</param>
        /// <returns>Alternative names as string.</returns>
        public string GetSubjectAlternativeNames(X509Extension extension)
        {
            var altNames = new AltNames(extension);
            StringBuilder sb = new StringBuilder();
            // Iterate names.
            foreach (AltName name in altNames.Names)
            {
                string text = string.Empty;
                switch (name.Type)
                {
                    case AltNameType.UserPrincipleName:
                        text = "UPN";
                        break;
                    case AltNameType.DnsName:
                        text = "DNS";
                        break;
                    case AltNameType.IpAddress:
                        text = "IP";
                        break;
                    case AltNameType.Rfc822Name:
                        text = "e-mail";
                        break;
                    // Other name types, such as directory names or GUIDs, add no line.
                    default:
                        continue;
                }
                sb.Append($"{text}: {name.Value}{Environment.NewLine}");
            }
            // Trim drops the newline after the last entry, so one DNS name example.com gives "DNS:
            // example.com".
            return sb.ToString().Trim();
        }
    }
}
