/*
 * Declares P/Invoke entry points into bcrypt.dll, the CNG primitive library, for opening an
 * algorithm provider, setting and reading properties, importing a key blob and encrypting with it.
 * A key is imported from an open provider handle, so the provider must be opened first and must
 * outlive the key: destroy the key, then close the provider. Every function returns an NTSTATUS in
 * which zero means success, so failures arrive as that int rather than as exceptions.
 */
using System;
using System.Runtime;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;

namespace Welmeno.CardManager.Card.Win32.CNG
{
    /// <summary>
    /// Suppressing the unmanaged-code security check skips the stack walk on each call, so only the
    /// internal visibility limits who reaches these entry points.
    /// </summary>
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    internal static class BCryptNative
    {
        internal const string BCRYPT = "bcrypt.dll";

        /// <summary>
        /// A null implementation selects the default provider for algId; on failure the out handle
        /// stays invalid.
        /// </summary>
        [DllImport(BCRYPT, CharSet = CharSet.Unicode, EntryPoint = "BCryptOpenAlgorithmProvider")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int BCryptOpenAlgorithmProvider(
            [Out] out SafeBCryptAlgorithmHandle algorithm,
            [In] string algId,
            [In] string implementation,
            [In] uint flags);

        /// <summary>
        /// Takes the raw handle value rather than a safe handle, the form a release routine holds;
        /// the reliability contract allows calling it inside a constrained execution region.
        /// </summary>
        [DllImport(BCRYPT, EntryPoint = "BCryptCloseAlgorithmProvider")]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int BCryptCloseAlgorithmProvider(
            [In] IntPtr algorithm,
            [In] uint flags);

        /// <summary>
        /// importKey is IntPtr.Zero for a blob that is not itself encrypted, and a zero keyObject
        /// with length zero lets CNG allocate the key object memory itself.
        /// </summary>
        [DllImport(BCRYPT, CharSet = CharSet.Unicode, EntryPoint = "BCryptImportKey")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int BCryptImportKey(
            [In] SafeBCryptAlgorithmHandle algorithm,
            [In] IntPtr importKey,
            [In] string blobType,
            [Out] out SafeBCryptKeyHandle key,
            [In] IntPtr keyObject,
            [In] int keyObjectLen,
            [In] byte[] input,
            [In] int inputLen,
            [In] uint flags);

        [DllImport(BCRYPT, EntryPoint = "BCryptDestroyKey")]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int BCryptDestroyKey(
            [In] IntPtr key);

        [DllImport(BCRYPT, CharSet = CharSet.Unicode, EntryPoint = "BCryptSetProperty")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int BCryptSetProperty(
            [In] SafeBCryptHandle objectHandle,
            [In] string property,
            [In] byte[] input,
            [In] int inputLen,
            [In] uint flags);

        /// <summary>
        /// The string is sent as UTF-16 with a terminator and inputLen counts bytes, so a
        /// five-character value needs (5 + 1) × 2 = 12.
        /// </summary>
        [DllImport(BCRYPT, CharSet = CharSet.Unicode, EntryPoint = "BCryptSetProperty")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int BCryptSetProperty(
            [In] SafeBCryptHandle objectHandle,
            [In] string property,
            [In] string input,
            [In] int inputLen,
            [In] uint flags);

        [DllImport(BCRYPT, CharSet = CharSet.Unicode, EntryPoint = "BCryptSetProperty")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int BCryptSetProperty(
            [In] SafeBCryptHandle objectHandle,
            [In] string property,
            [In] ref IntPtr input,
            [In] int inputLen,
            [In] uint flags);

        /// <summary>
        /// Passing a null buffer with length zero returns the needed size in result, so callers
        /// size the array and call again.
        /// </summary>
        [DllImport(BCRYPT, CharSet = CharSet.Unicode, EntryPoint = "BCryptGetProperty")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int BCryptGetProperty(
            [In] SafeBCryptHandle objectHandle,
            [In] string property,
            [Out] byte[] output,
            [In] int outputLen,
            [Out] out int result,
            [In] uint flags);

        [DllImport(BCRYPT, CharSet = CharSet.Unicode, EntryPoint = "BCryptGetProperty")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int BCryptGetProperty(
            [In] SafeBCryptHandle objectHandle,
            [In] string property,
            [In, Out] ref IntPtr output,
            [In] int outputLen,
            [Out] out int result,
            [In] uint flags);

        /// <summary>
        /// result receives the number of bytes written; with a null output it receives the size
        /// needed instead, following the same two-call pattern.
        /// </summary>
        [DllImport(BCRYPT, EntryPoint = "BCryptEncrypt")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int BCryptEncrypt(
            [In] SafeBCryptKeyHandle key,
            [In] byte[] input,
            [In] int inputLen,
            [In] IntPtr paddingInfo,
            [In] byte[] iv,
            [In] int ivLen,
            [Out] byte[] output,
            [In] int outputLen,
            [Out] out int result,
            [In] uint flags);
    }
}
