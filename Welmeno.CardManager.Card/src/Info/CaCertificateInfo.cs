/*
 * Describes one CA certificate found on a card, tied to the CardInfo it was read from; the
 * constructor only records that owner, and the certificate fields are filled in afterwards from
 * inside the assembly.
 */
using System;

namespace Welmeno.CardManager.Card.Info
{
    public class CaCertificateInfo
    {
        /// <summary>
        /// The owning card is required, and a null card throws ArgumentNullException.
        /// </summary>
        internal CaCertificateInfo(CardInfo cardInfo)
        {
            if (cardInfo == null)
            {
                throw new ArgumentNullException("cardInfo");
            }

            this.Card = cardInfo;
        }

        public string SerialNumber { get; internal set; }
        public string Issuer { get; internal set; }
        public string Subject { get; internal set; }
        public DateTime ValidFrom { get; internal set; }
        public DateTime ValidTo { get; internal set; }
        public string Fingerprint { get; internal set; }
        public byte[] RawCertificate { get; internal set; }

        internal CardInfo Card { get; private set; }

        public override string ToString()
        {
            // A certificate whose Fingerprint was never set prints as an empty string, not null.
            return Fingerprint ?? string.Empty;
        }
    }
}
