/*
 * Builds string navigation ids for card, reader, PIN, key, certificate and CA certificate info;
 * most also take a CardInfo, and certificate ids take a KeyInfo as well.
 */
using Welmeno.CardManager.Card.Info;

namespace Welmeno.CardManager.Services
{
    public interface INavigationIdGeneratorService
    {
        string GetCardInfoId(CardInfo cardInfo);
        string GetCertificateInfoId(CertificateInfo certificateInfo, KeyInfo keyInfo, CardInfo cardInfo);
        string GetKeyInfoId(KeyInfo keyInfo, CardInfo cardInfo);
        string GetPinInfoId(PinInfo pinInfo, CardInfo cardInfo);
        string GetReaderInfoId(ReaderInfo readerInfo);
        string GetCaCertificateId(CaCertificateInfo certificateInfo, CardInfo cardInfo);
    }
}
