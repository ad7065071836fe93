/*
 * Describes one key on a card: its algorithm, size, PIN, container slot, certificate and public
 * key bytes, linked back to the owning CardInfo. The KeySpec and Length values are nullable and
 * stay null until assigned, while a separate internal LegacyKeySpec value is used for display.
 */
using System;
using Welmeno.CardManager.Card.Win32.KSP;

namespace Welmeno.CardManager.Card.Info
{
    /// <summary>
    /// Infos about key on card.
    /// </summary>
    public class KeyInfo
    {
        internal KeyInfo(CardInfo cardInfo)
        {
            // A key record must belong to a card, and a null card throws ArgumentNullException.
            if (cardInfo == null)
            {
                throw new ArgumentNullException("cardInfo");
            }

            this.Card = cardInfo;
        }

        public string Name { get; internal set; }
        public string AlgorithmGroup { get; internal set; }
        public string Algorithm { get; internal set; }
        public KeySpecs? KeySpec { get; internal set; }
        public uint? Length { get; internal set; }
        public PinInfo AssociatedPin { get; internal set; }
        public bool IsQualified { get; internal set; }
        public bool IsDefaultContainer { get; internal set; }
        /// <summary>
        /// Container index
        /// </summary>
        public byte ContainerIndex { get; internal set; }
        public CertificateInfo Certificate { get; internal set; }
        public byte[] RawPublicKey { get; internal set; }
        public byte[] PublicKeyInfo { get; internal set; }
        

        /// <summary>
        /// This is a non-nullable uint, so it reads 0 unless it is set.
        /// </summary>
        internal uint LegacyKeySpec { get; set; }

        internal CardInfo Card { get; private set; }

        public override string ToString()
        {
            // ToString shows LegacyKeySpec, not KeySpec. A key named "k1" with no legacy spec set
            // prints as "k1 (0)", and a null Name gives " (0)".
            return string.Format("{0} ({1})", Name, LegacyKeySpec);
        }
    }
}
