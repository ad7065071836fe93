/*
 * Managed copies of wincrypt.h certificate structures, laid out sequentially so
 * Marshal.PtrToStructure can read them from crypt32 memory and Marshal.StructureToPtr can write
 * them. Nested structs are stored inline, as in C. Every pointer field stays an IntPtr, valid only
 * while the native block it came from is alive.
 */
using System;
using System.Runtime.InteropServices;

namespace Welmeno.CardManager.Card.Win32
{
    /// <summary>
    /// CRYPT_INTEGER_BLOB, CRYPT_DATA_BLOB and the other byte blobs of wincrypt.h.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CRYPTOAPI_BLOB
    {
        /// <summary>
        /// Number of bytes at pbData; the int has the same size as the native DWORD.
        /// </summary>
        public int cbData;
        public IntPtr pbData;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CRYPT_BIT_BLOB
    {
        public int cbData;
        public IntPtr pbData;
        /// <summary>
        /// Bits of the last byte that carry no data, e.g. cbData 3 with cUnusedBits 4 leaves 20
        /// significant bits.
        /// </summary>
        public uint cUnusedBits;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CRYPT_ALGORITHM_IDENTIFIER
    {
        /// <summary>
        /// ANSI string of the algorithm's OID.
        /// </summary>
        public IntPtr pszObjId;
        public CRYPTOAPI_BLOB Parameters;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CERT_PUBLIC_KEY_INFO
    {
        public CRYPT_ALGORITHM_IDENTIFIER Algorithm;
        public CRYPT_BIT_BLOB PublicKey;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CERT_CONTEXT
    {
        public uint dwCertEncodingType;
        public IntPtr pbCertEncoded;
        public int cbCertEncoded;
        /// <summary>
        /// Points to a CERT_INFO, which is read with Marshal.PtrToStructure&lt;CERT_INFO&gt;.
        /// </summary>
        public IntPtr pCertInfo;
        public IntPtr hCertStore;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CERT_INFO
    {
        public uint dwVersion;
        public CRYPTOAPI_BLOB SerialNumber;
        public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
        public CRYPTOAPI_BLOB Issuer;
        /// <summary>
        /// FILETIME holds a 64-bit count of 100-nanosecond intervals since 1601 UTC, split into two
        /// 32-bit halves.
        /// </summary>
        public System.Runtime.InteropServices.ComTypes.FILETIME NotBefore;
        public System.Runtime.InteropServices.ComTypes.FILETIME NotAfter;
        public CRYPTOAPI_BLOB Subject;
        public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
        public CRYPT_BIT_BLOB IssuerUniqueId;
        public CRYPT_BIT_BLOB SubjectUniqueId;
        /// <summary>
        /// Number of CERT_EXTENSION entries in the array at rgExtension.
        /// </summary>
        public uint cExtension;
        public IntPtr rgExtension;
    }

    /// <summary>
    /// Value of CERT_KEY_CONTEXT_PROP_ID. <see cref="handle"/> is an HCRYPTPROV or, when
    /// <see cref="dwKeySpec"/> is CERT_NCRYPT_KEY_SPEC, an NCRYPT_KEY_HANDLE.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CERT_KEY_CONTEXT
    {
        public uint cbSize;
        public IntPtr handle;
        public uint dwKeySpec;
    }

    /// <summary>
    /// Value of CERT_KEY_PROV_INFO_PROP_ID: where the certificate's private key lives.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct CRYPT_KEY_PROV_INFO
    {
        /// <summary>
        /// The LPWStr fields make this struct non-blittable, so it must go through the marshaller
        /// rather than a raw memory copy.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwszContainerName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwszProvName;
        public uint dwProvType;
        public uint dwFlags;
        public uint cProvParam;
        public IntPtr rgProvParam;
        public uint dwKeySpec;
    }
}
