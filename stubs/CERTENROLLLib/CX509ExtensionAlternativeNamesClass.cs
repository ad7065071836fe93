// Stand-in for CERTENROLLLib.CX509ExtensionAlternativeNamesClass (CertEnroll COM interop):
// decodes a subject/issuer alternative name extension (RFC 5280 GeneralNames) with System.Formats.Asn1.
using System.Formats.Asn1;

namespace CERTENROLLLib;

/// <summary>
/// The alternative names extension.
/// </summary>
public class CX509ExtensionAlternativeNamesClass
{
    private const string UpnOid = "1.3.6.1.4.1.311.20.2.3";
    private const string GuidOid = "1.3.6.1.4.1.311.25.1";

    /// <summary>
    /// The decoded names; set by <see cref="InitializeDecode"/>.
    /// </summary>
    public CAlternativeNames AlternativeNames { get; private set; }

    /// <summary>
    /// Decodes the extension value (DER GeneralNames) given as a string in the given encoding.
    /// </summary>
    public void InitializeDecode(EncodingType encoding, string strEncodedData)
    {
        // Only encodings with the Base64 flag set get past this check, and the string is then read
        // as plain Base64. Any other encoding throws ArgumentException, whereas CertEnroll's own
        // InitializeDecode also accepts other encodings such as binary or hex.
        if ((encoding & EncodingType.XCN_CRYPT_STRING_BASE64) != EncodingType.XCN_CRYPT_STRING_BASE64)
        {
            throw new ArgumentException($"Unsupported encoding {encoding}.", nameof(encoding));
        }

        var reader = new AsnReader(Convert.FromBase64String(strEncodedData), AsnEncodingRules.DER);
        var sequence = reader.ReadSequence();
        reader.ThrowIfNotEmpty();

        var names = new List<CAlternativeName>();
        while (sequence.HasData)
        {
            names.Add(ReadGeneralName(sequence));
        }

        AlternativeNames = new CAlternativeNames(names);
    }

    private static CAlternativeName ReadGeneralName(AsnReader reader)
    {
        var tag = reader.PeekTag();
        if (tag.TagClass != TagClass.ContextSpecific)
        {
            throw new AsnContentException($"Unexpected tag {tag} in GeneralNames.");
        }

        switch (tag.TagValue)
        {
            case 0:
                {
                    // otherName [0] { type-id OID, value [0] EXPLICIT ANY }
                    var otherName = reader.ReadSequence(tag);
                    var typeId = otherName.ReadObjectIdentifier();
                    var explicitValue = otherName.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 0, true));
                    var value = explicitValue.ReadEncodedValue().ToArray();
                    if (typeId == UpnOid)
                    {
                        var upn = new AsnReader(value, AsnEncodingRules.DER).ReadCharacterString(UniversalTagNumber.UTF8String);
                        return new CAlternativeName(AlternativeNameType.XCN_CERT_ALT_NAME_USER_PRINCIPLE_NAME, null, upn, typeId);
                    }

                    if (typeId == GuidOid)
                    {
                        var guid = new AsnReader(value, AsnEncodingRules.DER).ReadOctetString();
                        return new CAlternativeName(AlternativeNameType.XCN_CERT_ALT_NAME_GUID, guid, null, typeId);
                    }

                    return new CAlternativeName(AlternativeNameType.XCN_CERT_ALT_NAME_OTHER_NAME, value, null, typeId);
                }
            case 1:
                return new CAlternativeName(AlternativeNameType.XCN_CERT_ALT_NAME_RFC822_NAME, null, reader.ReadCharacterString(UniversalTagNumber.IA5String, tag), null);
            case 2:
                return new CAlternativeName(AlternativeNameType.XCN_CERT_ALT_NAME_DNS_NAME, null, reader.ReadCharacterString(UniversalTagNumber.IA5String, tag), null);
            case 3:
                return new CAlternativeName(AlternativeNameType.XCN_CERT_ALT_NAME_X400_ADDRESS, reader.ReadEncodedValue().ToArray(), null, null);
            case 4:
                {
                    // directoryName [4] EXPLICIT Name
                    var explicitName = reader.ReadSequence(tag);
                    return new CAlternativeName(AlternativeNameType.XCN_CERT_ALT_NAME_DIRECTORY_NAME, explicitName.ReadEncodedValue().ToArray(), null, null);
                }
            case 5:
                return new CAlternativeName(AlternativeNameType.XCN_CERT_ALT_NAME_EDI_PARTY_NAME, reader.ReadEncodedValue().ToArray(), null, null);
            case 6:
                return new CAlternativeName(AlternativeNameType.XCN_CERT_ALT_NAME_URL, null, reader.ReadCharacterString(UniversalTagNumber.IA5String, tag), null);
            case 7:
                return new CAlternativeName(AlternativeNameType.XCN_CERT_ALT_NAME_IP_ADDRESS, reader.ReadOctetString(tag), null, null);
            case 8:
                return new CAlternativeName(AlternativeNameType.XCN_CERT_ALT_NAME_REGISTERED_ID, null, null, reader.ReadObjectIdentifier(tag));
            default:
                throw new AsnContentException($"Unexpected tag {tag} in GeneralNames.");
        }
    }
}
