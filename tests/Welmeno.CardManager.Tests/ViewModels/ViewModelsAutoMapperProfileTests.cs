/*
 * Checks the view-model mapping profile, configured once with Texts so that localized names come
 * out as resource keys. One test only compiles every map. The other builds tree nodes for a card,
 * a PIN, an administration PIN, a key and its certificate by layering the reader, then the card,
 * then the object onto one view model. It checks what each layer set and that each node keeps the
 * original info objects.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using AutoMapper;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.ViewModels;
using Xunit;
using static Welmeno.CardManager.Tests.ViewModels.Forms;

namespace Welmeno.CardManager.Tests.ViewModels;

public class ViewModelsAutoMapperProfileTests
{
    /// <summary>
    /// Static, so the profile is configured once for the class.
    /// </summary>
    private static readonly MapperConfiguration Configuration =
        new(c => c.AddProfile(new ViewModelsAutoMapperProfile(Texts)));

    /// <summary>
    /// The maps fill a tree node piece by piece (reader, card, then the object itself), so each map leaves members
    /// to the others: the profile is valid when every map builds and compiles.
    /// </summary>
    [Fact]
    public void The_profile_builds_every_map()
    {
        // Throws if any map cannot be built.
        Configuration.CompileMappings();
    }

    [Fact]
    public void A_card_with_its_PINs_keys_and_certificates_becomes_the_tree_nodes()
    {
        // The same key signs the certificate and fills RawPublicKey, so the expected key
        // fingerprint can be derived from it.
        using var rsa = RSA.Create(2048);
        var certificate = new CertificateRequest("CN=Jan Novák", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(new DateTimeOffset(2025, 1, 1, 0, 0, 0, TimeSpan.Zero), new DateTimeOffset(2027, 1, 1, 0, 0, 0, TimeSpan.Zero));
        var reader = new ReaderInfo { Name = "Reader 0", CardName = "Card", CardModuleName = "module.dll" };
        var card = new CardInfo { SerialNumber = "0011", FullSerialNumber = "00112233", FreeSpace = 1024 };
        var pin = new PinInfo(card) { Type = PinType.PIN, Name = PinName.PIN, TryLimit = 3, MinPinLength = 4, MaxPinLength = 8 };
        // Its Administration type, not its PIN2 name, decides the node name; the expected value is
        // the profile's resource key as Texts answers it.
        var admin = new PinInfo(card) { Type = PinType.Administration, Name = PinName.PIN2 };
        var key = new KeyInfo(card) { Name = "Key 1", Algorithm = "RSA", Length = 2048, RawPublicKey = rsa.ExportRSAPublicKey() };
        key.Certificate = new CertificateInfo(key)
        {
            Subject = certificate.Subject, SerialNumber = certificate.SerialNumber, Fingerprint = "ab cd ef 01 23",
            ValidFrom = certificate.NotBefore, ValidTo = certificate.NotAfter, RawCertificate = certificate.RawData,
        };
        var mapper = Configuration.CreateMapper();

        // In the order CardReaderService fills a node: reader, then card, then the object itself.
        T Node<T>(object info)
        {
            var node = mapper.Map<ReaderInfo, T>(reader);
            mapper.Map(card, node);
            // For a CardInfo the card layer already is the object itself, so it is not mapped
            // twice; otherwise the runtime type picks the map for that info type.
            return info is CardInfo ? node : (T)mapper.Map(info, node, info.GetType(), typeof(T));
        }

        var cardNode = Node<CardInfoViewModel>(card);
        var pinNode = Node<PinInfoViewModel>(pin);
        var adminNode = Node<PinInfoViewModel>(admin);
        var keyNode = Node<KeyInfoViewModel>(key);
        var certificateNode = Node<CertificateInfoViewModel>(key.Certificate);

        // FreeSpace is compared as 1024u, an unsigned value on the node.
        Assert.Equal(("Card", "module.dll", "00112233", 1024u), (cardNode.CardName, cardNode.CardModuleName, cardNode.FullSerialNumber, cardNode.FreeSpace));
        Assert.Same(card, cardNode.CardInfo);
        Assert.Equal(("PIN", 3, 4, 8), (pinNode.Name, pinNode.TryLimit, pinNode.MinPinLength, pinNode.MaxPinLength));
        Assert.Same(pin, pinNode.PinInfo);
        Assert.Equal("ViewModelsAutoMapperProfile_MenuItem_AdministrationKey", adminNode.Name);
        Assert.Equal(("Key 1", "RSA", 2048u), (keyNode.Name, keyNode.Algorithm, keyNode.Length));
        // The key fingerprint is the upper-case hex of the SHA-1 of the raw RSA public key, not
        // the certificate's fingerprint.
        Assert.Equal(Convert.ToHexString(SHA1.HashData(rsa.ExportRSAPublicKey())), keyNode.Fingerprint);
        // The certificate node's Name is the subject's common name without the CN= prefix.
        Assert.Equal(("Jan Novák", certificate.SerialNumber), (certificateNode.Name, certificateNode.SerialNumber));
        Assert.Same(key.Certificate, certificateNode.CertificateInfo);
        // The card reaches the certificate node through the card layer.
        Assert.Same(card, certificateNode.CardInfo);
    }
}
