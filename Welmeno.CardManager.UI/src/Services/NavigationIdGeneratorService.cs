/*
 * Builds string identifiers for readers, cards, PINs, keys and certificates from a type prefix,
 * the card serial number and the item's own name or serial number.
 */
using Welmeno.CardManager.Card.Info;

namespace Welmeno.CardManager.Services
{
    public class NavigationIdGeneratorService : INavigationIdGeneratorService
    {
        public string GetReaderInfoId(ReaderInfo readerInfo)
        {
            Guard.ThrowIfNull(readerInfo, nameof(readerInfo));
            // Readers are keyed by name alone, with no card involved.
            return "ReaderInfo-" + readerInfo.Name;
        }

        public string GetCaCertificateId(CaCertificateInfo certificateInfo, CardInfo cardInfo)
        {
            Guard.ThrowIfNull(certificateInfo, nameof(certificateInfo));
            Guard.ThrowIfNull(cardInfo, nameof(cardInfo));
            // CA certificates combine the card serial and the certificate serial, with no key.
            return $"{nameof(CaCertificateInfo)}-{cardInfo.SerialNumber}-{certificateInfo.SerialNumber}";
        }

        public string GetCardInfoId(CardInfo cardInfo)
        {
            Guard.ThrowIfNull(cardInfo, nameof(cardInfo));
            return "CardInfo-" + cardInfo.SerialNumber;
        }

        public string GetPinInfoId(PinInfo pinInfo, CardInfo cardInfo)
        {
            Guard.ThrowIfNull(pinInfo, nameof(pinInfo));
            Guard.ThrowIfNull(cardInfo, nameof(cardInfo));
            var cardUniqueId = GetCardInfoId(cardInfo);
            // With card serial "S1" and PIN "User" the result is "PinInfo-S1-User".
            return $"{nameof(PinInfo)}-{cardInfo.SerialNumber}-{pinInfo.Name}";
        }

        public string GetKeyInfoId(KeyInfo keyInfo, CardInfo cardInfo)
        {
            Guard.ThrowIfNull(keyInfo, nameof(keyInfo));
            Guard.ThrowIfNull(cardInfo, nameof(cardInfo));
            return $"{nameof(KeyInfo)}-{cardInfo.SerialNumber}-{keyInfo.Name}";
        }

        public string GetCertificateInfoId(CertificateInfo certificateInfo, KeyInfo keyInfo, CardInfo cardInfo)
        {
            Guard.ThrowIfNull(cardInfo, nameof(cardInfo));
            Guard.ThrowIfNull(keyInfo, nameof(keyInfo));
            Guard.ThrowIfNull(certificateInfo, nameof(certificateInfo));
            // Key name and certificate serial are joined without a separator: key "K1",
            // certificate "77" and card "S1" give "CertificateInfo-S1-K177".
            return $"{nameof(CertificateInfo)}-{cardInfo.SerialNumber}-{keyInfo.Name}{certificateInfo.SerialNumber}";
        }
    }
}
