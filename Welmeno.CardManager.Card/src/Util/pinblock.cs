using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Welmeno.CardManager.Card.Util
{
    /// <summary>
    /// Represents a PKCS #12 blob.
    /// </summary>
    [SecurityCritical]
    public class Pfx
    {
        private const uint X509_ASN_ENCODING = 0x00000001;
        private const uint PKCS_7_ASN_ENCODING = 0x00010000;
        /// <summary>
        /// CERT_FIND_PROPERTY places CERT_COMPARE_PROPERTY in the compare field: 5 &lt;&lt; 16 =
        /// 0x00050000.
        /// </summary>
        private const uint CERT_COMPARE_PROPERTY = 5;
        private const int CERT_COMPARE_SHIFT = 16;
        private const uint CERT_FIND_PROPERTY = CERT_COMPARE_PROPERTY << CERT_COMPARE_SHIFT;
        private const uint CERT_KEY_CONTEXT_PROP_ID = 5;
        private const uint CERT_NCRYPT_KEY_SPEC = 0xFFFFFFFF;

        /// <summary>
        /// Gets a key extracted from the PKCS #12 blob.
        /// </summary>
        public PrivateKeyBlob Key { get; private set; }

        /// <summary>
        /// Gets a certificate extracted from PKCS #12 blob.
        /// </summary>
        public byte[] Certificate { get; private set; }

        /// <summary>
        /// Key algorithm.
        /// </summary>
        [Obsolete("Use property Pfx.Key.Algorithm")]
        public string Algorithm { get { return Key.Algorithm; } }

        /// <summary>
        /// Key specification for legacy key.
        /// </summary>
        [Obsolete("Use property Pfx.Key.LegacyKeySpec")]
        public uint LegacyKeySpec { get { return Key.LegacyKeySpec; } }

        /// <summary>
        /// Private key blob type.
        /// </summary>
        [Obsolete("Use property Pfx.Key.PrivateKeyBlobType")]
        public string PrivateKeyBlobType { get { return Key.PrivateKeyBlobType; } }

        /// <summary>
        /// Private key blob data.
        /// </summary>
        /// <remarks>For legacy cryptographic provider this blob may be imported using 
        /// CryptImportKey function with dwFlags set to CRYPT_EXPORTABLE.</remarks>
        [Obsolete("Use property Pfx.Key.PrivateKeyBlobData")]
        public byte[] PrivateKeyBlob { get { return Key.PrivateKeyBlobData; } }

        /// <summary>
        /// Key length.
        /// </summary>
        [Obsolete("Use property Pfx.Key.KeyLength")]
        public uint KeyLength { get { return Key.KeyLength; } }

        /// <summary>
        /// Key usage flag.
        /// </summary>
        [Obsolete("Use property Pfx.Key.KeyUsage")]
        public uint KeyUsage { get { return Key.KeyUsage; } }

        /// <summary>
        /// Creates instance of 'Pfx' class.
        /// </summary>
        /// <param name="data">The byte array representing PKCS #12 data.</param>
        /// <param name="password"> The password for accessing the PKCS #12 data.</param>
        /// <exception cref="CardException">
        /// If the data is invalid.
        /// If the password is invalid.
        /// </exception>
        public Pfx(byte[] data, SecureString password)
        {
            // These checks run outside the try, so a null or empty blob and a null password
            // surface as ArgumentNullException rather than CardException. An empty password string
            // is accepted.
            if (data == null || data.Length == 0)
            {
                throw new ArgumentNullException("data");
            }
            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            try
            {
                Load(data, password);
            }
            catch (Exception e)
            {
                // Only the invalid-password HRESULT maps to PfxInvalidPassword. Every other
                // failure becomes PfxInvalidFormat, including a missing key, an unsupported
                // algorithm and a bad export.
                if (e is CryptographicException &&
                    ((CryptographicException)e).HResult == Win32.Win32Error.GetHResult(Win32.Win32Error.ERROR_INVALID_PASSWORD))
                    throw new CardException(CardExceptionReason.PfxInvalidPassword, e);
                else
                    throw new CardException(CardExceptionReason.PfxInvalidFormat, e);
            }
        }

        /// <summary>
        /// Copies the blob to unmanaged memory, checks it, imports it into a temporary store and
        /// exports the key. Key is built inside the using block, while the store is still open.
        /// </summary>
        [SecurityCritical]
        private void Load(byte[] data, SecureString password)
        {
            Win32.CRYPTOAPI_BLOB dataBlob;
            IntPtr pData = IntPtr.Zero;
            IntPtr pPassword = IntPtr.Zero;
            IntPtr hCertStore = IntPtr.Zero;

            try
            {
                // Allocate memory for data pfx.
                pData = Marshal.AllocHGlobal(data.Length);
                Marshal.Copy(data, 0, pData, data.Length);
                dataBlob.cbData = data.Length;
                dataBlob.pbData = pData;

                // Convert password.
                pPassword = Marshal.SecureStringToGlobalAllocUnicode(password);

                // Check if pfx is valid.
                if (!Win32.Win32Native.PFXIsPFXBlob(ref dataBlob))
                    throw new CryptographicException(unchecked((int)0x80092009)); // CRYPT_E_NO_MATCH

                // Verify password.
                if (!Win32.Win32Native.PFXVerifyPassword(ref dataBlob, pPassword, 0))
                    throw new CryptographicException(Win32.Win32Error.GetHResult(Win32.Win32Error.ERROR_INVALID_PASSWORD));

                // Import pfx into temporary store.
                // CRYPT_EXPORTABLE | PKCS12_ALWAYS_CNG_KSP | CRYPT_USER_KEYSET | PKCS12_NO_PERSIST_KEY
                uint flags = 0x00009201;
                // Reached only after the blob is recognised and the password verified, so a wrong
                // password reports ERROR_INVALID_PASSWORD and not a general import failure.
                hCertStore = Win32.Win32Native.PFXImportCertStore(ref dataBlob, pPassword, flags);
                if (hCertStore == IntPtr.Zero)
                    throw new Win32.Win32ExceptionEx(Marshal.GetLastWin32Error());

                // Find first CERT with private key.
                using (var hKey = FindFirstPrivateKeyWithCertificate(hCertStore))
                {
                    // NCRYPT_ALLOW_PLAINTEXT_EXPORT_FLAG
                    Win32.KSP.NCrypt.NCryptSetProperty(hKey, "Export Policy", 2u, 0);

                    // Must follow FindFirstPrivateKeyWithCertificate, which sets Certificate;
                    // DetectKeyUsageByCertificate reads that property.
                    var keyUsage = DetectKeyUsageByCertificate();
                    Key = new PrivateKeyBlob(hKey, keyUsage);
                }
            }
            finally
            {
                // Each release is guarded because an early throw can leave any of the three
                // handles unset.
                if (hCertStore != IntPtr.Zero)
                {
                    Win32.Win32Native.CertCloseStore(hCertStore, 0);
                }
                // Zeroes the plain-text password copy before freeing it.
                if (pPassword != IntPtr.Zero)
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(pPassword);
                }
                if (pData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pData);
                }
            }
        }

        /// <summary>
        /// Returns the key of the first certificate in the store that carries a key context, and
        /// sets Certificate from that same certificate.
        /// </summary>
        [SecurityCritical]
        private Win32.KSP.SafeNCryptKeyHandle FindFirstPrivateKeyWithCertificate(IntPtr storeHandle)
        {
            IntPtr hKey;
            IntPtr pCertificateContext = IntPtr.Zero;

            try
            {
                const uint encodingType = X509_ASN_ENCODING | PKCS_7_ASN_ENCODING;
                const uint compare = CERT_COMPARE_PROPERTY << CERT_COMPARE_SHIFT;
                // compare already equals CERT_FIND_PROPERTY, so findType is 0x00050000. propId
                // selects CERT_KEY_CONTEXT_PROP_ID as the property to look for.
                const uint findType = compare | CERT_FIND_PROPERTY;

                // Find a certificate that has a key context.
                uint propId = CERT_KEY_CONTEXT_PROP_ID;
                pCertificateContext = Win32.Win32Native.CertFindCertificateInStore(
                    storeHandle,
                    encodingType,
                    0,
                    findType,
                    ref propId,
                    IntPtr.Zero);
                // Any failure in this block, including Win32 errors from GetKeyContext, is turned
                // into NTE_NO_KEY by the catch below.
                if (pCertificateContext == IntPtr.Zero)
                    throw new Exception();

                var context = GetKeyContext(pCertificateContext);
                // CERT_NCRYPT_KEY_SPEC marks an NCrypt key handle, the only kind
                // SafeNCryptKeyHandle can wrap. The PKCS12_ALWAYS_CNG_KSP import flag asks for
                // that kind.
                if (context.dwKeySpec != CERT_NCRYPT_KEY_SPEC)
                    throw new Exception();

                hKey = context.handle;
                // Copied here, before the certificate context is freed in finally.
                Certificate = GetCertificate(pCertificateContext);
            }
            catch (Exception)
            {
                throw new CryptographicException(unchecked((int)0x8009000D)); // NTE_NO_KEY
            }
            finally
            {
                if (pCertificateContext != IntPtr.Zero)
                {
                    Win32.Win32Native.CertFreeCertificateContext(pCertificateContext);
                }
            }
            // ownsHandle is false, so disposing this wrapper does not free the key.
            return new Win32.KSP.SafeNCryptKeyHandle(hKey, false);
        }

        /// <summary>
        /// The buffer is sized to exactly one CERT_KEY_CONTEXT. If the stored property is larger,
        /// the call fails and throws.
        /// </summary>
        [SecurityCritical]
        private Win32.CERT_KEY_CONTEXT GetKeyContext(IntPtr certificateHandle)
        {
            Win32.CERT_KEY_CONTEXT context;
            int dataSize = Marshal.SizeOf(typeof(Win32.CERT_KEY_CONTEXT));
            IntPtr pData = Marshal.AllocHGlobal(dataSize);

            try
            {
                if (!Win32.Win32Native.CertGetCertificateContextProperty(
                    certificateHandle, 
                    CERT_KEY_CONTEXT_PROP_ID, 
                    pData, 
                    ref dataSize))
                {
                    throw new Win32.Win32ExceptionEx(Marshal.GetLastWin32Error());
                }
                context = (Win32.CERT_KEY_CONTEXT)Marshal.PtrToStructure(pData, typeof(Win32.CERT_KEY_CONTEXT));
            }
            finally
            {
                Marshal.FreeHGlobal(pData);
            }
            return context;
        }

        /// <summary>
        /// Copies the DER-encoded certificate out of the CERT_CONTEXT so the bytes outlive the
        /// context.
        /// </summary>
        private byte[] GetCertificate(IntPtr certificateHandle)
        {
            var certContext = (Win32.CERT_CONTEXT)Marshal.PtrToStructure(certificateHandle, typeof(Win32.CERT_CONTEXT));
            byte[] rawData = new byte[certContext.cbCertEncoded];
            Marshal.Copy(certContext.pbCertEncoded, rawData, 0, certContext.cbCertEncoded);
            return rawData;
        }

        /// <summary>
        /// With no key-usage extension, all usages are allowed. DigitalSignature|NonRepudiation
        /// gives signing only. DigitalSignature|KeyEncipherment gives all usages.
        /// </summary>
        private Win32.KSP.KeyUsageFlags DetectKeyUsageByCertificate()
        {
            Win32.KSP.KeyUsageFlags keyUsage = Win32.KSP.KeyUsageFlags.NCRYPT_ALLOW_ALL_USAGES;

            using (X509Certificate2 certificate = new X509Certificate2(Certificate))
            {
                X509KeyUsageExtension extension = certificate.Extensions.OfType<X509KeyUsageExtension>().FirstOrDefault();
                if (extension != null)
                {
                    // Complement of the four signing-side bits. Any bit left after masking, such
                    // as KeyEncipherment or KeyAgreement, means the key is not signing-only.
                    const X509KeyUsageFlags generalKeyUsages = ~(
                        X509KeyUsageFlags.DigitalSignature |
                        X509KeyUsageFlags.NonRepudiation |
                        X509KeyUsageFlags.KeyCertSign |
                        X509KeyUsageFlags.CrlSign);

                    // An extension with no bits set also passes this test and gives signing only.
                    if ((extension.KeyUsages & generalKeyUsages) == 0)
                    {
                        keyUsage = Win32.KSP.KeyUsageFlags.NCRYPT_ALLOW_SIGNING_FLAG;
                    }
                }
            }
            return keyUsage;
        }
    }

    /// <summary>
    /// Represents a private key in the public key info structure.
    /// </summary>
    public class PrivateKeyBlob
    {
        private const string LEGACY_RSAPRIVATE_BLOB = "CAPIPRIVATEBLOB";
        private const string BCRYPT_ECCPRIVATE_BLOB = "ECCPRIVATEBLOB";
        private const int NTE_NOT_SUPPORTED = unchecked((int)0x80090029);

        /// <summary>
        /// Key algorithm.
        /// </summary>
        public string Algorithm { get; private set; }

        /// <summary>
        /// Key specification for legacy key.
        /// </summary>
        public uint LegacyKeySpec { get; private set; }

        /// <summary>
        /// Private key blob type.
        /// </summary>
        public string PrivateKeyBlobType { get; private set; }

        /// <summary>
        /// Private key blob data.
        /// </summary>
        /// <remarks>For legacy cryptographic provider this blob may be imported using 
        /// CryptImportKey function with dwFlags set to CRYPT_EXPORTABLE.</remarks>
        public byte[] PrivateKeyBlobData { get; private set; }

        /// <summary>
        /// Key length.
        /// </summary>
        public uint KeyLength { get; private set; }

        /// <summary>
        /// Key usage flag.
        /// </summary>
        public uint KeyUsage { get; private set; }

        internal PrivateKeyBlob(Win32.KSP.SafeNCryptKeyHandle key, Win32.KSP.KeyUsageFlags keyUsage)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            ExportKeyBlob(key, keyUsage);
        }

        internal PrivateKeyBlob(CngKey key, Win32.KSP.KeyUsageFlags keyUsage)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            // ownsHandle is false, so disposing this wrapper leaves the CngKey's own handle open.
            // The caller's key must stay alive until the export returns.
            using (var hKey = new Win32.KSP.SafeNCryptKeyHandle(key.Handle.DangerousGetHandle(), false))
            {
                ExportKeyBlob(hKey, keyUsage);
            }
        }

        /// <summary>
        /// Sets Algorithm, KeyUsage and KeyLength, then chooses the blob format by algorithm name.
        /// RSA uses the CryptoAPI private blob. ECDSA_P* and ECDH_P* use the ECC private blob.
        /// Anything else throws.
        /// </summary>
        private void ExportKeyBlob(Win32.KSP.SafeNCryptKeyHandle key, Win32.KSP.KeyUsageFlags keyUsage)
        {
            var algorithm = Win32.KSP.NCrypt.NCryptGetPropertyAsString(key, "Algorithm Name", 0);
            var length = Win32.KSP.NCrypt.NCryptGetPropertyAsDword(key, "Length", 0);
            // A key that reports no name or no length is treated as unsupported.
            if (algorithm == null || length == null)
                throw new Win32.KSP.NCryptException(NTE_NOT_SUPPORTED);

            Algorithm = algorithm;
            KeyUsage = (uint)keyUsage;
            KeyLength = length.Value;

            // All PFX created by CngKey class have the NCRYPT_ALLOW_EXPORT_FLAG flag.
            // We can export private key in plain text, so we don't  need to get 
            // NCRYPT_ALLOW_PLAINTEXT_EXPORT_FLAG flag (key.ExportPolicy property).

            if (algorithm == "RSA")
            {
                PrivateKeyBlobType = LEGACY_RSAPRIVATE_BLOB;
            }
            else if (algorithm.StartsWith("ECDSA_P") ||
                     algorithm.StartsWith("ECDH_P"))
            {
                PrivateKeyBlobType = BCRYPT_ECCPRIVATE_BLOB;
            }
            else
            {
                // Key algorithm is not supported.
                throw new CryptographicException(NTE_NOT_SUPPORTED);
            }

            PrivateKeyBlobData = Win32.KSP.NCrypt.NCryptExportKey(key, PrivateKeyBlobType, 0);
            // Rewrites the blob and Algorithm in place to match KeyUsage, and throws if the
            // exported header is not in the expected form.
            TransformKeyBlob();
        }

        private void TransformKeyBlob()
        {
            const uint NCRYPT_ALLOW_SIGNING_FLAG = 0x00000002;
            const byte PRIVATEKEYBLOB = 0x7;
            const byte CUR_BLOB_VERSION = 0x2;
            const uint CALG_RSA_SIGN = 0x00002400;
            const uint CALG_RSA_KEYX = 0x0000A400;
            const uint RSA2 = 0x32415352;
            const uint AT_KEYEXCHANGE = 1;
            const uint AT_SIGNATURE = 2;

            // Exact comparison. A value that combines signing with other flags, such as
            // NCRYPT_ALLOW_ALL_USAGES, counts as not signing-only.
            bool isVerifyOnly = KeyUsage == NCRYPT_ALLOW_SIGNING_FLAG;

            // The header must be a version 2 private-key blob longer than the 20-byte header.
            // Offset 4 holds ALG_ID and offset 8 holds the RSA2 magic.
            if (PrivateKeyBlobType == LEGACY_RSAPRIVATE_BLOB &&
                PrivateKeyBlobData.Length > 20 &&
                PrivateKeyBlobData[0] == PRIVATEKEYBLOB &&
                PrivateKeyBlobData[1] == CUR_BLOB_VERSION)
            {
                // PUBLICKEYSTRUC {
                //   BYTE bType;            -> 0x7
                //   BYTE bVersion;         -> 0x2
                //   WORD reserved;         -> 0x0000
                //   ALG_ID aiKeyAlg;       -> CALG_RSA_SIGN(0x00002400) or CALG_RSA_KEYX(0x0000A400)
                // }
                // RSAPUBKEY {
                //   DWORD magic;           -> RSA2(0x32415352)
                // }
                if (BitConverter.ToUInt32(PrivateKeyBlobData, 4) == CALG_RSA_SIGN ||
                    BitConverter.ToUInt32(PrivateKeyBlobData, 4) == CALG_RSA_KEYX)
                {
                    // Only a blob whose ALG_ID and magic both match is rewritten. Any other RSA
                    // blob falls through to NTE_NOT_SUPPORTED.
                    if (BitConverter.ToUInt32(PrivateKeyBlobData, 8) == RSA2)
                    {
                        // Determine key specification.
                        LegacyKeySpec = isVerifyOnly ? AT_SIGNATURE :
                                                       AT_KEYEXCHANGE;

                        // Update ALG_ID in blob.
                        byte[] algId = BitConverter.GetBytes(isVerifyOnly ? CALG_RSA_SIGN :
                                                                            CALG_RSA_KEYX);
                        // For a signing-only key, CALG_RSA_SIGN 0x00002400 is written as bytes 00
                        // 24 00 00 at offsets 4 to 7. The key material from offset 8 on is
                        // untouched.
                        Array.Copy(algId, 0, PrivateKeyBlobData, 4, algId.Length);
                        return;
                    }
                }
            }
            // An ECC blob starts with a four-byte magic beginning "EC". The third byte is 'S' for
            // ECDSA or 'K' for ECDH.
            if (PrivateKeyBlobType == BCRYPT_ECCPRIVATE_BLOB &&
                PrivateKeyBlobData.Length > 8 &&
                PrivateKeyBlobData[0] == 'E' &&
                PrivateKeyBlobData[1] == 'C')
            {
                // BCRYPT_ECCKEY_BLOB {
                //   ULONG dwMagic;         -> BCRYPT_ECDSA_PRIVATE_P256_MAGIC (0x32534345)
                // }
                if (PrivateKeyBlobData[2] == 'S' || PrivateKeyBlobData[2] == 'K')
                {
                    // We do not support ECDH and ECDSA in legacy CSP.
                    LegacyKeySpec = 0;

                    // Only the third magic byte changes, so a blob exported as ECDH is relabelled
                    // ECDSA when signing-only, and the other way round. The rest of the magic and
                    // the key bytes stay as exported.
                    PrivateKeyBlobData[2] = (byte)(isVerifyOnly ? 'S' : 'K');
                    // KeyLength 256 gives "ECDSA_P256" for a signing-only key and "ECDH_P256"
                    // otherwise.
                    Algorithm = String.Format("{0}{1}", (isVerifyOnly ? "ECDSA_P" : "ECDH_P"), KeyLength);
                    return;
                }
            }
            // Reached when no branch above returned, so a failed header check is never exported.
            throw new CryptographicException(NTE_NOT_SUPPORTED);
        }
    }

    /// <summary>
    /// Represents a key value structure.
    /// </summary>
    [SecurityCritical]
    public class PublicKeyValue
    {
        private const uint X509_ASN_ENCODING = 0x00000001;
        private const uint PKCS_7_ASN_ENCODING = 0x00010000;

        /// <summary>
        /// Gets the value of the 'PublicKey' member of the key.
        /// </summary>
        public byte[] RawPublicKey { get; private set; }

        /// <summary>
        /// Gets the value of the 'publickeyinfo' blob.
        /// </summary>
        public byte[] PublicKeyInfo { get; private set; }

        /// <summary>
        /// Gets the value of the 'AlgorithmIdentifier' of the public key.
        /// </summary>
        public Oid Oid { get; private set; }

        /// <summary>
        /// Gets the value of the 'Parameters' of the public key, if any.
        /// </summary>
        public byte[] RawParameters { get; private set; }

        /// <summary>
        /// CryptoAPI takes predefined structure types as small integers cast to a pointer. This
        /// value selects CERT_PUBLIC_KEY_INFO encoding.
        /// </summary>
        private readonly IntPtr X509_PUBLIC_KEY_INFO = new IntPtr(8);

        /// <summary>
        /// Imports the public portion of a key pair.
        /// </summary>
        /// <param name="key">The key to get a public key data from.</param>
        [SecurityCritical]
        public void Import(Win32.KSP.SafeNCryptKeyHandle key)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            // Fixed 4 KB output buffer. If the public key info needs more, the export fails and
            // throws.
            int pcbPublicKeyInfo = 1024 * 4;    // 4k
            IntPtr pPublicKeyInfoBlob = Marshal.AllocHGlobal(pcbPublicKeyInfo);

            try
            {
                if (!Win32.Win32Native.CryptExportPublicKeyInfo(key.DangerousGetHandle(), 0, X509_ASN_ENCODING | PKCS_7_ASN_ENCODING, pPublicKeyInfoBlob, ref pcbPublicKeyInfo))
                    throw new Win32.Win32ExceptionEx(Marshal.GetLastWin32Error());

                Import(pPublicKeyInfoBlob);
            }
            finally
            {
                Marshal.FreeHGlobal(pPublicKeyInfoBlob);
            }
        }

        /// <summary>
        /// Imports the public portion of a key pair.
        /// </summary>
        /// <param name="certificate">The certificate to import a public key value from.</param>
        [SecurityCritical]
        public void Import(X509Certificate2 certificate)
        {
            if (certificate == null)
                throw new ArgumentNullException("certificate");

            IntPtr pPublicKeyInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Win32.CERT_PUBLIC_KEY_INFO)));
            try
            {
                // Convert unmanaged CERT_CONTEXT structure to CERT_INFO structure
                Win32.CERT_CONTEXT certificateContext = (Win32.CERT_CONTEXT)Marshal.PtrToStructure(certificate.Handle, typeof(Win32.CERT_CONTEXT));
                Win32.CERT_INFO certificateInfo = (Win32.CERT_INFO)Marshal.PtrToStructure(certificateContext.pCertInfo, typeof(Win32.CERT_INFO));

                // Store the public key info.
                Marshal.StructureToPtr(certificateInfo.SubjectPublicKeyInfo, pPublicKeyInfo, false);
                // The copied structure still points into the certificate's memory for its OID
                // string and key bytes, so the certificate must stay alive until this call
                // returns.
                Import(pPublicKeyInfo);
            }
            finally
            {
                Marshal.FreeHGlobal(pPublicKeyInfo);
            }
        }

        /// <summary>
        /// Fills Oid, RawParameters and RawPublicKey from the structure, then DER-encodes the whole
        /// structure into PublicKeyInfo.
        /// </summary>
        [SecurityCritical]
        private void Import(IntPtr publicKeyInfo)
        {
            int pcbExport = 1024 * 4;    // 4k in byte array buffer
            IntPtr pExport = Marshal.AllocHGlobal(pcbExport);
            try
            {
                // Unmarshall.
                var publicKeyInfoStructure = (Win32.CERT_PUBLIC_KEY_INFO)Marshal.PtrToStructure(publicKeyInfo, typeof(Win32.CERT_PUBLIC_KEY_INFO));
                this.Oid = new Oid(Marshal.PtrToStringAnsi(publicKeyInfoStructure.Algorithm.pszObjId));
                if (publicKeyInfoStructure.Algorithm.Parameters.pbData != IntPtr.Zero)
                {
                    RawParameters = new byte[publicKeyInfoStructure.Algorithm.Parameters.cbData];
                    Marshal.Copy(publicKeyInfoStructure.Algorithm.Parameters.pbData, RawParameters, 0, publicKeyInfoStructure.Algorithm.Parameters.cbData);
                }
                else
                {
                    // With no parameters, RawParameters holds the DER encoding of ASN.1 NULL.
                    RawParameters = new byte[] { 0x05, 0x00 };
                }
                this.RawPublicKey = new byte[publicKeyInfoStructure.PublicKey.cbData];
                Marshal.Copy(publicKeyInfoStructure.PublicKey.pbData, RawPublicKey, 0, publicKeyInfoStructure.PublicKey.cbData);

                // Encode public key info use DER format.
                if (!Win32.Win32Native.CryptEncodeObject(X509_ASN_ENCODING, X509_PUBLIC_KEY_INFO, publicKeyInfo, pExport, ref pcbExport))
                    throw new Win32.Win32ExceptionEx(Marshal.GetLastWin32Error());

                // Convert unmanaged DER key info to a managed byte array.
                PublicKeyInfo = new byte[pcbExport];
                // CryptEncodeObject has set pcbExport to the encoded length, so PublicKeyInfo
                // holds exactly the DER bytes.
                Marshal.Copy(pExport, PublicKeyInfo, 0, pcbExport);
            }
            finally
            {
                Marshal.FreeHGlobal(pExport);
            }
        }
    }

    /// <summary>
    /// Represents extension methods for the X509Certificate2 class.
    /// </summary>
    [SecurityCritical]
    public static class X509Certificate2Extensions
    {
        private const uint CERT_KEY_PROV_INFO_PROP_ID = 2;

        /// <summary>
        /// Returns the value of CERT_KEY_PROV_INFO_PROP_ID property from the certificate.
        /// </summary>
        /// <param name="certificate">An X509 certificate.</param>
        /// <returns>A nullable value of the CERT_KEY_PROV_INFO_PROP_ID property, 
        /// null if the CERT_KEY_PROV_INFO_PROP_ID property is not set.</returns>
        [SecurityCritical]
        public static Win32.CRYPT_KEY_PROV_INFO? GetKeyProvInfoProperty(this X509Certificate2 certificate)
        {
            const int CRYPT_E_NOT_FOUND = unchecked((int)0x80092004);

            Win32.CRYPT_KEY_PROV_INFO? property = null;
            // Fixed 1 KB buffer. A larger property makes the call fail with an error other than
            // not-found, which throws.
            var pcbData = 1024;         // 1k
            IntPtr pvData = Marshal.AllocHGlobal(pcbData);
            try
            {
                if (!Win32.Win32Native.CertGetCertificateContextProperty(certificate.Handle, CERT_KEY_PROV_INFO_PROP_ID, pvData, ref pcbData))
                {
                    int lastError = Marshal.GetLastWin32Error();
                    // A missing property is not an error. The method returns null.
                    if (lastError != CRYPT_E_NOT_FOUND)
                        throw new Win32.Win32ExceptionEx(lastError);
                }
                else
                    property = (Win32.CRYPT_KEY_PROV_INFO)Marshal.PtrToStructure(pvData, typeof(Win32.CRYPT_KEY_PROV_INFO));
            }
            finally
            {
                Marshal.FreeHGlobal(pvData);
            }
            return property;
        }

        /// <summary>
        /// Sets the value of CERT_KEY_PROV_INFO_PROP_ID property for an X509 certificate.
        /// </summary>
        /// <param name="certificate">An X509 certificate.</param>
        /// <param name="property">The value of CERT_KEY_PROV_INFO_PROP_ID property.</param>
        [SecurityCritical]
        public static void SetKeyProvInfoProperty(this X509Certificate2 certificate, Win32.CRYPT_KEY_PROV_INFO property)
        {
            // fDeleteOld is false because pData is freshly allocated and holds no earlier
            // structure to release.
            IntPtr pData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Win32.CRYPT_KEY_PROV_INFO)));
            try
            {
                Marshal.StructureToPtr(property, pData, false);

                if (!Win32.Win32Native.CertSetCertificateContextProperty(certificate.Handle, CERT_KEY_PROV_INFO_PROP_ID, 0, pData))
                    throw new Win32.Win32ExceptionEx(Marshal.GetLastWin32Error());
            }
            finally
            {
                Marshal.FreeHGlobal(pData);
            }
        }

        /// <summary>
        /// Creates a new instance of PublicKeyValue class from the specified certificate.
        /// </summary>
        /// <param name="certificate">An X509 certificate.</param>
        /// <returns>The public key value of the certificate.</returns>
        public static PublicKeyValue GetPublicKeyValue(this X509Certificate2 certificate)
        {
            var pk = new PublicKeyValue();
            pk.Import(certificate);
            return pk;
        }
    }
}
