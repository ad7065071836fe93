using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CERTENROLLLib;

namespace Welmeno.CardManager.X509
{
    /// <summary>
    /// Subject Alternative Names
    /// </summary>
    public class AltNames
    {
        /// <summary>
        /// Well-known X.509 extension OIDs for subject and issuer alternative names; the
        /// constructors accept no others.
        /// </summary>
        private const string SubjectAltName2 = "2.5.29.17";
        private const string IssuerAltName2 = "2.5.29.18";

        private readonly X509Extension _ext;

        private AltName[] _names;

        /// <summary>
        /// Initializes a new instance of the <see cref="AltNames" /> class.
        /// </summary>
        /// <param name="oid">The OID.</param>
        /// <param name="rawData">The raw data.</param>
        /// <param name="critical">if set to <c>true</c> [critical].</param>
        /// <exception cref="ArgumentNullException">oid</exception>
        /// <exception cref="ArgumentException">Invalid oid (123);;oid</exception>
        public AltNames(string oid, byte[] rawData, bool critical)
        {
            if (oid == null) throw new ArgumentNullException(nameof(oid));
            // Valid?
            if (oid != SubjectAltName2 && oid != IssuerAltName2)
            {
                throw new ArgumentException("Invalid oid (" + oid + ");", nameof(oid));
            }
            // The OID is checked before the extension is built, so an instance always wraps one of
            // the two accepted OIDs.
            _ext = new X509Extension(oid, rawData, critical);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AltNames" /> class.
        /// </summary>
        /// <param name="oid">The OID.</param>
        /// <param name="rawData">The raw data.</param>
        /// <param name="critical">if set to <c>true</c> [critical].</param>
        /// <exception cref="ArgumentNullException">oid</exception>
        /// <exception cref="ArgumentException">Invalid oid (123);;oid</exception>
        public AltNames(Oid oid, byte[] rawData, bool critical)
        {
            if (oid == null) throw new ArgumentNullException(nameof(oid));
            // Valid?
            if (oid.Value != SubjectAltName2 && oid.Value != IssuerAltName2)
            {
                throw new ArgumentException("Invalid oid (" + oid.Value + ");", nameof(oid));
            }
            _ext = new X509Extension(oid, rawData, critical);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AltNames" /> class.
        /// </summary>
        /// <param name="extension">The extension.</param>
        /// <exception cref="ArgumentNullException">extension</exception>
        /// <exception cref="ArgumentException">Invalid extension oid (123);;extension</exception>
        public AltNames(X509Extension extension)
        {
            if (extension == null) throw new ArgumentNullException(nameof(extension));
            // Valid?
            if (extension.Oid.Value != SubjectAltName2 && extension.Oid.Value != IssuerAltName2)
            {
                throw new ArgumentException("Invalid extension oid (" + extension.Oid.Value + ");", nameof(extension));
            }
            // Rebuilt from the given extension's OID, raw data and critical flag; a null Oid on
            // the extension throws NullReferenceException in the check above.
            _ext = new X509Extension(extension.Oid, extension.RawData, extension.Critical);
        }

        /// <summary>
        /// Gets the asn.1 type of the encoded value.
        /// </summary>
        public Oid Oid => _ext.Oid;

        /// <summary>
        /// Gets the DER-encoded byte array representing the extension data.
        /// </summary>
        public byte[] RawData => _ext.RawData;

        /// <summary>
        /// Gets a value that indicates whether the extension is critical.
        /// </summary>
        public bool Critical => _ext.Critical;

        /// <summary>
        /// Gets the alternative names collection.
        /// </summary>
        public AltName[] Names
        {
            get
            {
                // Decoded on first access and cached. If Decode throws, nothing is cached and the
                // next access decodes again.
                if (_names == null) _names = Decode();
                return _names;
            }
        }

        private AltName[] Decode()
        {
            // Null or empty raw data yields an empty array without touching the COM decoder.
            if (_ext.RawData == null || _ext.RawData.Length == 0) return new AltName[0];
            List<AltName> result = new();
            CX509ExtensionAlternativeNamesClass cert = new();
            // CertEnroll takes the DER bytes as a Base64 string, hence the conversion round trip.
            cert.InitializeDecode(
                    EncodingType.XCN_CRYPT_STRING_BASE64,
                    Convert.ToBase64String(_ext.RawData)
                );
            CAlternativeNames names = cert.AlternativeNames;
            for (int i = 0; i < names.Count; i++)
            {
                CAlternativeName name = names[i];
                // A type code with no enum member passes the Undefined check but makes the AltName
                // constructor throw ArgumentException.
                AltNameType type = (AltNameType)name.Type;
                if (type != AltNameType.Undefined)
                {
                    string value;
                    if (type == AltNameType.DirectoryName)
                    {
                        // Gives the readable distinguished name text, e.g. "CN=Name, O=Org".
                        value = new X500DistinguishedName(Convert.FromBase64String(name.get_RawData(EncodingType.XCN_CRYPT_STRING_BASE64))).Name;
                    }
                    else if (type == AltNameType.Guid)
                    {
                        byte[] raw = Convert.FromBase64String(name.get_RawData(EncodingType.XCN_CRYPT_STRING_BASE64));
                        // Any other length aborts the whole decode, not just this entry.
                        if (raw.Length == 16)
                        {
                            // Valid GUID is 128 bits.
                            value = new Guid(raw).ToString();
                        }
                        else
                        {
                            throw new CryptographicException("GUID invalid data.");
                        }
                    }
                    else if (type == AltNameType.OtherName)
                    {
                        // NOCRLF keeps the hex dump on one line; the value reads as "<oid>=<hex
                        // bytes>".
                        string str_data = name.get_RawData(EncodingType.XCN_CRYPT_STRING_HEX | EncodingType.XCN_CRYPT_STRING_NOCRLF);
                        value = name.ObjectId.Value + "=" + str_data;
                    }
                    else if (type == AltNameType.IpAddress)
                    {
                        byte[] raw = Convert.FromBase64String(name.get_RawData(EncodingType.XCN_CRYPT_STRING_BASE64));
                        if (raw.Length == 4)
                        {
                            // v4
                            value = string.Format("{0}.{1}.{2}.{3}", raw[0], raw[1], raw[2], raw[3]);
                        }
                        else if (raw.Length == 16)
                        {
                            // v6
                            value = string.Format(
                                "{0:X2}{1:X2}:{2:X2}{3:X2}:{4:X2}{5:X2}:{6:X2}{7:X2}:{8:X2}{9:X2}:{10:X2}{11:X2}:{12:X2}{13:X2}:{14:X2}{15:X2}",
                                raw[0], raw[1], raw[2], raw[3], raw[4], raw[5], raw[6], raw[7], raw[8], raw[9], raw[10],
                                raw[11], raw[12], raw[13], raw[14], raw[15]).ToLowerInvariant();
                        }
                        else
                        {
                            // Lengths other than 4 or 16 abort decoding of every name in the
                            // extension.
                            throw new CryptographicException("IP invalid data.");
                        }
                    }
                    else
                    {
                        // Remaining types, such as DNS, e-mail, URL or UPN, come from the
                        // decoder's string value.
                        value = name.strValue;
                    }
                    result.Add(new AltName(type, value));
                }
            }
            return result.ToArray();
        }
    }
}
