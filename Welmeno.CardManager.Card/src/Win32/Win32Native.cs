using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Welmeno.CardManager.Card.Win32
{
    /// <summary>
    /// kernel32 and crypt32 entry points the card library calls. Nothing here throws on failure;
    /// callers read the result and Marshal.GetLastWin32Error.
    /// </summary>
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    internal static class Win32Native
    {
        internal const string KERNEL32 = "kernel32.dll";
        internal const string CRYPT32 = "crypt32.dll";

        [DllImport(KERNEL32, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "LoadLibraryW")]
        internal static extern SafeLibraryHandle LoadLibrary([In] string fileName);

        [DllImport(KERNEL32, CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true, EntryPoint = "GetProcAddress")]
        internal static extern IntPtr GetProcAddress([In] SafeLibraryHandle module, [In] string procName);

        /// <summary>
        /// Returns the length of the path copied into <paramref name="fileName"/>; a result equal to
        /// the size means the path was cut off.
        /// </summary>
        [DllImport(KERNEL32, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetModuleFileNameW")]
        internal static extern int GetModuleFileName([In] SafeLibraryHandle module, [Out] StringBuilder fileName, [In] int size);

        /// <summary>
        /// Takes a raw IntPtr because it is the release routine behind <see cref="SafeLibraryHandle"/>.
        /// </summary>
        [DllImport(KERNEL32, SetLastError = true, EntryPoint = "FreeLibrary")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool FreeLibrary([In] IntPtr module);

        [DllImport(CRYPT32, SetLastError = true, EntryPoint = "PFXIsPFXBlob")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool PFXIsPFXBlob([In] ref CRYPTOAPI_BLOB pfx);

        [DllImport(CRYPT32, SetLastError = true, EntryPoint = "PFXVerifyPassword")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool PFXVerifyPassword([In] ref CRYPTOAPI_BLOB pfx, [In] IntPtr password, [In] uint flags);

        /// <summary>
        /// Returns the handle of a temporary store, or zero on failure.
        /// </summary>
        [DllImport(CRYPT32, SetLastError = true, EntryPoint = "PFXImportCertStore")]
        internal static extern IntPtr PFXImportCertStore([In] ref CRYPTOAPI_BLOB pfx, [In] IntPtr password, [In] uint flags);

        [DllImport(CRYPT32, SetLastError = true, EntryPoint = "CertCloseStore")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CertCloseStore([In] IntPtr certStore, [In] uint flags);

        [DllImport(CRYPT32, SetLastError = true, EntryPoint = "CertFindCertificateInStore")]
        internal static extern IntPtr CertFindCertificateInStore(
            [In] IntPtr certStore,
            [In] uint certEncodingType,
            [In] uint findFlags,
            [In] uint findType,
            [In] ref uint findPara,
            [In] IntPtr prevCertContext);

        [DllImport(CRYPT32, SetLastError = true, EntryPoint = "CertFreeCertificateContext")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CertFreeCertificateContext([In] IntPtr certContext);

        [DllImport(CRYPT32, SetLastError = true, EntryPoint = "CertGetCertificateContextProperty")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CertGetCertificateContextProperty([In] IntPtr certContext, [In] uint propId, [In] IntPtr data, [In, Out] ref int dataSize);

        [DllImport(CRYPT32, SetLastError = true, EntryPoint = "CertSetCertificateContextProperty")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CertSetCertificateContextProperty([In] IntPtr certContext, [In] uint propId, [In] uint flags, [In] IntPtr data);

        /// <summary>
        /// <paramref name="key"/> is an NCrypt key handle (HCRYPTPROV_OR_NCRYPT_KEY_HANDLE).
        /// </summary>
        [DllImport(CRYPT32, SetLastError = true, EntryPoint = "CryptExportPublicKeyInfo")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CryptExportPublicKeyInfo([In] IntPtr key, [In] uint keySpec, [In] uint certEncodingType, [In] IntPtr info, [In, Out] ref int infoSize);

        /// <summary>
        /// <paramref name="structType"/> is one of the predefined small-integer structure types.
        /// </summary>
        [DllImport(CRYPT32, SetLastError = true, EntryPoint = "CryptEncodeObject")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CryptEncodeObject([In] uint certEncodingType, [In] IntPtr structType, [In] IntPtr structInfo, [In] IntPtr encoded, [In, Out] ref int encodedSize);
    }
}
