using System;
using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Welmeno.NtdsCaSecurityExt;

/// <summary>
/// OID 1.3.6.1.4.1.311.25.2 X509Extension.
/// </summary>
[Obsolete("Use class NtdsCaSecurityExtension from nuget package Welmeno.Cryptography.X509Certificates.")]
public class NtdsCaSecurityExtension : X509Extension
{
    /// <summary>
    /// The error message for ASN1 corrupted data.
    /// </summary>
    private const string CRYPT_E_ASN1_CORRUPT_MSG = "ASN1 corrupted data.";

    /// <summary>
    /// The OID for NTDS CA Security Extension.
    /// </summary>
    private const string szOID_NTDS_CA_SECURITY_EXT = "1.3.6.1.4.1.311.25.2";

    /// <summary>
    /// The OID for NTDS objectSID.
    /// </summary>
    private const string szOID_NTDS_OBJECTSID = "1.3.6.1.4.1.311.25.2.1";

    /// <summary>
    /// Gets the objectSID.
    /// </summary>
    public string ObjectSid { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="NtdsCaSecurityExtension"/> class.
    /// </summary>
    /// <param name="objectSid">The objectSID to store in in the extension.</param>
    /// <param name="critical"><see langword="true"/> if the extension is critical; otherwise, <see langword="false"/>.</param>
    public NtdsCaSecurityExtension(string objectSid, bool critical)
        : base(szOID_NTDS_CA_SECURITY_EXT, EncodeExtension(objectSid), critical) =>
        ObjectSid = objectSid;

    /// <inheritdoc/>
    public NtdsCaSecurityExtension(byte[] rawData, bool critical)
        : base(szOID_NTDS_CA_SECURITY_EXT, rawData, critical) =>
        DecodeExtension();

    /// <inheritdoc/>
    public override void CopyFrom(AsnEncodedData asnEncodedData)
    {
        // RawData and Oid must be replaced before decoding, and a failed decode throws after the
        // base data has already changed, leaving ObjectSid at its earlier value.
        base.CopyFrom(asnEncodedData);
        DecodeExtension();
    }

    /// <summary>
    /// Encodes the extension.
    /// </summary>
    /// <param name="objectSid">The objectSID value.</param>
    /// <returns>The encoded extension as a byte array.</returns>
    static private byte[] EncodeExtension(string objectSid)
    {
        // An empty string also raises ArgumentNullException, not ArgumentException.
        if (string.IsNullOrEmpty(objectSid))
        {
            throw new ArgumentNullException(nameof(objectSid));
        }

        byte[] rawData;

        try
        {
            var writer = new AsnWriter(AsnEncodingRules.DER);
            using (var sequence = writer.PushSequence())
            {
                // The [0] wrapper and the inner [0] around the octet string form the structure
                // that DecodeExtension expects; changing either tag breaks round-tripping through
                // the byte-array constructor.
                using (writer.PushSequence(new Asn1Tag(TagClass.ContextSpecific, 0)))
                {
                    writer.WriteObjectIdentifier(szOID_NTDS_OBJECTSID);

                    using (writer.PushSequence(new Asn1Tag(TagClass.ContextSpecific, 0)))
                    {
                        // The strict ASCII encoding throws on any non-ASCII character, which the
                        // catch below turns into a CryptographicException rather than storing a
                        // replacement character.
                        byte[] bytes = _encoding.GetBytes(objectSid);
                        writer.WriteOctetString(bytes);
                    }
                }
            }

            rawData = writer.Encode();
        }
        catch (Exception ex)
        {
            // Every encoding failure, including the fallback exception for non-ASCII input, is
            // reported with the same corrupt-data message, and the cause is kept as the inner
            // exception.
            throw new CryptographicException(CRYPT_E_ASN1_CORRUPT_MSG, ex);
        }

        return rawData;
    }

    /// <summary>
    /// Decodes the extension.
    /// </summary>
    private void DecodeExtension()
    {
        if (Oid == null || Oid.Value == null)
        {
            throw new ArgumentNullException(nameof(Oid));
        }

        // The extension OID is matched exactly, so data copied from any other extension is
        // rejected before parsing.
        if (Oid.Value != szOID_NTDS_CA_SECURITY_EXT)
        {
            throw new ArgumentException("Invalid extension oid (" + Oid.Value + ").", nameof(Oid));
        }

        if (RawData == null || RawData.Length == 0)
        {
            throw new ArgumentNullException(nameof(RawData));
        }

        string objectSid;

        try
        {
            var asnReader = new AsnReader((ReadOnlyMemory<byte>)RawData, AsnEncodingRules.DER);
            // Each reader level calls ThrowIfNotEmpty after its single expected element, so
            // trailing bytes at any depth are rejected as corrupt data.
            AsnReader asnReader1 = asnReader.ReadSequence();

            // Check that there're no extra data after DER-encoding.
            asnReader.ThrowIfNotEmpty();

            AsnReader objectSidSequenceReader = asnReader1.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 0));

            // Check that there're no extra data after the rest of DER-encoding.
            asnReader1.ThrowIfNotEmpty();

            // Check that we're dealing with the right object.
            if (objectSidSequenceReader.ReadObjectIdentifier() != szOID_NTDS_OBJECTSID)
            {
                throw new AsnContentException("No ObjectSID element.");
            }

            AsnReader objectSidReader = objectSidSequenceReader.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 0));

            // Check that there're no extra data after the objectSID value.
            objectSidSequenceReader.ThrowIfNotEmpty();

            byte[] value = objectSidReader.ReadOctetString();

            // Check that there're no extra data after the rest of DER-encoding.
            objectSidReader.ThrowIfNotEmpty();

            // Decoding uses the same exception-fallback ASCII encoding, so any byte above 0x7F
            // fails the decode instead of yielding a question mark.
            objectSid = _encoding.GetString(value);

            // An empty octet string is rejected, which matches EncodeExtension's refusal of an
            // empty identifier.
            if (string.IsNullOrEmpty(objectSid))
            {
                throw new AsnContentException("No ObjectSID value.");
            }
        }
        catch (Exception ex)
        {
            throw new CryptographicException(CRYPT_E_ASN1_CORRUPT_MSG, ex);
        }

        ObjectSid = objectSid;
    }

    /// <summary>
    /// The object used to encode and decode the extension.
    /// </summary>
    static private readonly Encoding _encoding = Encoding.GetEncoding(Encoding.ASCII.CodePage, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);
}
