/*
 * Describes a certificate stored with a key on the card and keeps a link to that KeyInfo. It
 * records where the certificate is present and whether its public key matches, with every value
 * set from inside the assembly.
 */
using System;

namespace Welmeno.CardManager.Card.Info
{
    /// <summary>
    /// Infos about certificates imported on card.
    /// </summary>
    public class CertificateInfo
    {
        internal CertificateInfo(KeyInfo keyInfo)
        {
            // A certificate record cannot exist without its key, and a null key throws
            // ArgumentNullException.
            if (keyInfo == null)
            {
                throw new ArgumentNullException("keyInfo");
            }

            Key = keyInfo;
        }

        public string SerialNumber { get; internal set; }
        public string Issuer { get; internal set; }
        public string Subject { get; internal set; }
        public DateTime ValidFrom { get; internal set; }
        public DateTime ValidTo { get; internal set; }
        /// <summary>
        /// The four flags are plain bools, so they read false until something inside the assembly
        /// sets them.
        /// </summary>
        public bool IsImportedOnCard { get; internal set; }
        public bool IsRegisteredInWindows { get; internal set; }
        public bool IsPresentInWindows { get; internal set; }
        public bool PublicKeyMatch { get; internal set; }
        public string Fingerprint { get; internal set; }
        public byte[] RawCertificate { get; internal set; }

        internal KeyInfo Key { get; private set; }

        public override string ToString()
        {
            // A missing Fingerprint prints as an empty string.
            return Fingerprint ?? string.Empty;
        }
    }
}
