/*
 * Checks how certificate contents are turned into text: the subject alternative names from
 * CertificateService, AltNames decoding of hand-written extension DER, and OID friendly names.
 * MakeCertificate signs a throwaway P-256 certificate that carries the given extensions.
 * WriteOtherName writes the otherName entries nested inside the hand-built extensions.
 */
using System.Formats.Asn1;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.X509;
using Xunit;

namespace Welmeno.CardManager.Tests.Core;

public class CertificateTests
{
    private static X509Certificate2 MakeCertificate(params X509Extension[] extensions)
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=Test User, O=Test Org", key, HashAlgorithmName.SHA256);
        foreach (var extension in extensions)
        {
            request.CertificateExtensions.Add(extension);
        }

        // The validity runs from a day ago to 30 days ahead, so the certificate is valid while the
        // test runs.
        return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
    }

    [Fact]
    public void SubjectAlternativeNames_ListUpnDnsIpAndEmailInOrder()
    {
        var names = new SubjectAlternativeNameBuilder();
        names.AddUserPrincipalName("user@corp.test");
        names.AddDnsName("host.corp.test");
        names.AddUri(new Uri("https://corp.test/"));
        names.AddIpAddress(IPAddress.Parse("192.0.2.7"));
        names.AddIpAddress(IPAddress.Parse("2001:db8::1"));
        names.AddEmailAddress("user@example.test");
        using var certificate = MakeCertificate(names.Build());

        var text = new CertificateService().GetSubjectAlternativeNames(certificate);

        // The URI added above is missing from the expected text, so URIs are left out. IPv6 is
        // written with every group as four hex digits. Lines are joined with Environment.NewLine.
        Assert.Equal(string.Join(Environment.NewLine,
            "UPN: user@corp.test",
            "DNS: host.corp.test",
            "IP: 192.0.2.7",
            "IP: 2001:0db8:0000:0000:0000:0000:0000:0001",
            "e-mail: user@example.test"), text);
    }

    [Fact]
    public void AltNames_DecodeGuidDirectoryNameAndOtherName()
    {
        var guid = Guid.NewGuid();
        var writer = new AsnWriter(AsnEncodingRules.DER);
        using (writer.PushSequence())
        {
            // This OID's octet string holds Guid.ToByteArray bytes, and the decoded value is
            // expected as Guid.ToString.
            WriteOtherName(writer, "1.3.6.1.4.1.311.25.1", w => w.WriteOctetString(guid.ToByteArray()));
            // A directory name is a constructed [4] that wraps the raw X.500 name.
            using (writer.PushSequence(new Asn1Tag(TagClass.ContextSpecific, 4, true)))
            {
                writer.WriteEncodedValue(new X500DistinguishedName("CN=Card, O=Org").RawData);
            }
            WriteOtherName(writer, "1.2.3.4", w => w.WriteCharacterString(UniversalTagNumber.UTF8String, "abc"));
        }

        var names = new AltNames(new X509Extension("2.5.29.17", writer.Encode(), false)).Names;

        // An otherName of an unknown type is shown as its OID, then "=", then the value's DER in
        // spaced lowercase hex: 0c is the tag, 03 the length, and 61 62 63 is abc.
        Assert.Equal(new[]
        {
            new AltName(AltNameType.Guid, guid.ToString()),
            new AltName(AltNameType.DirectoryName, "CN=Card, O=Org"),
            new AltName(AltNameType.OtherName, "1.2.3.4=0c 03 61 62 63"),
        }, names);
    }

    [Fact]
    public void AltNames_RefuseAnIpAddressOfWrongLength()
    {
        var writer = new AsnWriter(AsnEncodingRules.DER);
        using (writer.PushSequence())
        {
            writer.WriteCharacterString(UniversalTagNumber.IA5String, "host.corp.test", new Asn1Tag(TagClass.ContextSpecific, 2));
            // [2] is a DNS name and [7] an IP address. Five bytes fits neither the 4-byte nor the
            // 16-byte form.
            writer.WriteOctetString(new byte[] { 10, 0, 0, 1, 1 }, new Asn1Tag(TagClass.ContextSpecific, 7));
        }

        var altNames = new AltNames(new X509Extension("2.5.29.17", writer.Encode(), false));

        // Decoding happens when Names is read, not in the constructor, so the throw is asserted on
        // the property.
        Assert.Throws<CryptographicException>(() => altNames.Names);
    }

    [Fact]
    public void OidNames_OfTheCertificate_AreTranslated_UnknownOnesKept()
    {
        var usages = new OidCollection { new Oid("1.3.6.1.5.5.7.3.3"), new Oid("1.2.3.4.5.6") };
        using var certificate = MakeCertificate(new X509EnhancedKeyUsageExtension(usages, false));
        var translator = new OidTranslatorService();

        var names = certificate.Extensions.OfType<X509EnhancedKeyUsageExtension>().Single().EnhancedKeyUsages
            .Cast<Oid>().Select(o => translator.ToFriendlyName(o.Value)).Append(translator.ToFriendlyName(certificate.SignatureAlgorithm.Value));

        // The code-signing usage gets its friendly name, the made-up OID comes back unchanged, and
        // the certificate's ECDSA with SHA-256 signature reads as sha256ECDSA.
        Assert.Equal(new[] { "Code Signing", "1.2.3.4.5.6", "sha256ECDSA" }, names);
    }

    /// <summary>
    /// Writes a constructed [0] that holds the type OID and a further constructed [0] wrapping the
    /// value from writeValue.
    /// </summary>
    private static void WriteOtherName(AsnWriter writer, string typeId, Action<AsnWriter> writeValue)
    {
        using (writer.PushSequence(new Asn1Tag(TagClass.ContextSpecific, 0, true)))
        {
            writer.WriteObjectIdentifier(typeId);
            using (writer.PushSequence(new Asn1Tag(TagClass.ContextSpecific, 0, true)))
            {
                writeValue(writer);
            }
        }
    }
}
