/*
 * Declares P/Invoke entry points into ncrypt.dll, the CNG key storage library, for providers,
 * persisted keys, properties, enumeration, export, signing, verification, encryption and
 * decryption. Work starts from a provider handle opened by name; keys are opened, created or
 * enumerated through it, and key handles then feed the crypto calls. Every function returns a
 * SECURITY_STATUS where zero means success. Objects are released with NCryptFreeObject, while
 * memory CNG allocates for results is released with NCryptFreeBuffer.
 */
using System;
using System.Runtime;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using Microsoft.Win32.SafeHandles;

namespace Welmeno.CardManager.Card.Win32.KSP
{
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    internal static class NCryptNative
    {
        internal const string NCRYPT = "ncrypt.dll";

        [DllImport(NCRYPT, CharSet = CharSet.Unicode, EntryPoint = "NCryptOpenStorageProvider")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int NCryptOpenStorageProvider(
            [Out] out SafeNCryptProviderHandle provider,
            [In] string providerName,
            [In] uint flags);

        /// <summary>
        /// legacyKeySpec picks which key of a legacy container to open, such as a KeySpecs value
        /// cast to uint, or zero for none.
        /// </summary>
        [DllImport(NCRYPT, CharSet = CharSet.Unicode, EntryPoint = "NCryptOpenKey")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int NCryptOpenKey(
            [In] SafeNCryptProviderHandle provider,
            [Out] out SafeNCryptKeyHandle key,
            [In] string keyName,
            [In] uint legacyKeySpec,
            [In] uint flags);

        /// <summary>
        /// Differs from the overload above only in returning the framework's
        /// Microsoft.Win32.SafeHandles key handle type, so the two SafeNCryptKeyHandle names are
        /// distinct types.
        /// </summary>
        [DllImport(NCRYPT, CharSet = CharSet.Unicode, EntryPoint = "NCryptOpenKey")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int NCryptOpenKey(
            [In] SafeNCryptProviderHandle provider,
            [Out] out Microsoft.Win32.SafeHandles.SafeNCryptKeyHandle key,
            [In] string keyName,
            [In] uint legacyKeySpec,
            [In] uint flags);

        /// <summary>
        /// Takes the raw handle value and carries a reliability contract, so it can be called from
        /// a handle release routine inside a constrained execution region.
        /// </summary>
        [DllImport(NCRYPT, EntryPoint = "NCryptFreeObject")]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int NCryptFreeObject(
            [In] IntPtr handle);

        /// <summary>
        /// Frees memory CNG returned, such as key-name structures and enumeration state from
        /// NCryptEnumKeys; object handles go to NCryptFreeObject instead.
        /// </summary>
        [DllImport(NCRYPT, EntryPoint = "NCryptFreeBuffer")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int NCryptFreeBuffer(
           [In] IntPtr input);

        [DllImport(NCRYPT, CharSet = CharSet.Unicode, EntryPoint = "NCryptSetProperty")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int NCryptSetProperty(
            [In] SafeNCryptHandle handle,
            [In] string property,
            [In] byte[] input,
            [In] int inputLen,
            [In] uint flags);

        /// <summary>
        /// inputLen counts bytes of UTF-16 including the terminator, so a three-character value
        /// takes (3 + 1) × 2 = 8.
        /// </summary>
        [DllImport(NCRYPT, CharSet = CharSet.Unicode, EntryPoint = "NCryptSetProperty")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int NCryptSetProperty(
            [In] SafeNCryptHandle handle,
            [In] string property,
            [In] string input,
            [In] int inputLen,
            [In] uint flags);

        /// <summary>
        /// inputLen is IntPtr.Size, 8 in a 64-bit process and 4 in a 32-bit one.
        /// </summary>
        [DllImport(NCRYPT, CharSet = CharSet.Unicode, EntryPoint = "NCryptSetProperty")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int NCryptSetProperty(
            [In] SafeNCryptHandle handle,
            [In] string property,
            [In] ref IntPtr input, // handles
            [In] int inputLen,
            [In] uint flags);
        /// <summary>
        /// enumState starts as IntPtr.Zero and is passed back on each call; each keyName is freed
        /// with NCryptFreeBuffer, and after NTE_NO_MORE_ITEMS ends the loop, enumState is freed
        /// too.
        /// </summary>
        [DllImport(NCRYPT, CharSet = CharSet.Unicode, EntryPoint = "NCryptEnumKeys")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int NCryptEnumKeys(
            [In] SafeNCryptProviderHandle provider,
            [In] string scope,
            [Out] out IntPtr keyName,
            [In, Out] ref IntPtr enumState,
            [In] uint flags);

        /// <summary>
        /// With a null output and zero length, result receives the size needed, so callers allocate
        /// that many bytes and call again.
        /// </summary>
        [DllImport(NCRYPT, CharSet = CharSet.Unicode, EntryPoint = "NCryptGetProperty")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int NCryptGetProperty(
            [In] SafeNCryptHandle handle,
            [In] string property,
            [Out] byte[] output,
            [In] int outputLen,
            [Out] out int result,
            [In] uint flags);

        /// <summary>
        /// outputLen is IntPtr.Size so a handle or pointer-sized value is written straight into
        /// output.
        /// </summary>
        [DllImport(NCRYPT, CharSet = CharSet.Unicode, EntryPoint = "NCryptGetProperty")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int NCryptGetProperty(
            [In] SafeNCryptHandle handle,
            [In] string property,
            [In, Out] ref IntPtr output, // marshaled as unmanaged pointer
            [In] int outputLen,
            [Out] out int result,
            [In] uint flags);

        /// <summary>
        /// exportKey is IntPtr.Zero for an unwrapped export; the two-call sizing pattern applies,
        /// and blobType takes an NCryptKeyBlobFormat string.
        /// </summary>
        [DllImport(NCRYPT, CharSet = CharSet.Unicode, EntryPoint = "NCryptExportKey")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int NCryptExportKey(
            [In] SafeNCryptKeyHandle key,
            [In] IntPtr exportKey,
            [In] string blobType,
            [In] IntPtr parameterList,
            [Out] byte[] output,
            [In] int outputLen,
            [Out] out int result,
            [In] uint flags);

        /// <summary>
        /// On success CNG also frees the key handle, so it must not be used or freed again
        /// afterwards.
        /// </summary>
        [DllImport(NCRYPT, CharSet = CharSet.Unicode, EntryPoint = "NCryptDeleteKey")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int NCryptDeleteKey(
            [In] SafeNCryptKeyHandle key,
            [In] uint flags);

        /// <summary>
        /// The key is not persisted until NCryptFinalizeKey; properties such as length or usage are
        /// set with NCryptSetProperty in between.
        /// </summary>
        [DllImport(NCRYPT, CharSet = CharSet.Unicode, EntryPoint = "NCryptCreatePersistedKey")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int NCryptCreatePersistedKey(
            [In] SafeNCryptProviderHandle provider,
            [Out] out SafeNCryptKeyHandle key,
            [In] string algId,
            [In] string keyName,
            [In] uint legacyKeySpec,
            [In] uint flags);

        /// <summary>
        /// Completes the key started by NCryptCreatePersistedKey; it cannot sign or decrypt until
        /// this returns zero.
        /// </summary>
        [DllImport(NCRYPT, CharSet = CharSet.Unicode, EntryPoint = "NCryptFinalizeKey")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int NCryptFinalizeKey(
            [In] SafeNCryptKeyHandle key,
            [In] uint flags);

        /// <summary>
        /// hashValue holds an already computed hash; paddingInfo is IntPtr.Zero for ECDSA keys,
        /// while RSA needs a padding structure and a matching flag.
        /// </summary>
        [DllImport(NCRYPT, CharSet = CharSet.Unicode, EntryPoint = "NCryptSignHash")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int NCryptSignHash(
            [In] SafeNCryptKeyHandle key,
            [In] IntPtr paddingInfo,
            [In] byte[] hashValue,
            [In] int hashValueLen,
            [Out] byte[] signature,
            [In] int signatureLen,
            [Out] out int result,
            [In] uint flags);

        /// <summary>
        /// Returns zero for a valid signature and a nonzero status such as NTE_BAD_SIGNATURE
        /// otherwise, so the int must be checked.
        /// </summary>
        [DllImport(NCRYPT, CharSet = CharSet.Unicode, EntryPoint = "NCryptVerifySignature")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int NCryptVerifySignature(
            [In] SafeNCryptKeyHandle key,
            [In] IntPtr paddingInfo,
            [In] byte[] hashValue,
            [In] int hashValueLen,
            [In] byte[] signature,
            [In] int signatureLen,
            [In] uint flags);

        [DllImport(NCRYPT, CharSet = CharSet.Unicode, EntryPoint = "NCryptEncrypt")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int NCryptEncrypt(
           [In] SafeNCryptKeyHandle key,
           [In] byte[] input,
           [In] int inputLen,
           [In] IntPtr paddingInfo,
           [Out] byte[] output,
           [In] int outputLen,
           [Out] out int result,
           [In] uint flags);

        [DllImport(NCRYPT, CharSet = CharSet.Unicode, EntryPoint = "NCryptDecrypt")]
        [ResourceExposure(ResourceScope.None)]
        internal static extern int NCryptDecrypt(
           [In] SafeNCryptKeyHandle key,
           [In] byte[] input,
           [In] int inputLen,
           [In] IntPtr paddingInfo,
           [Out] byte[] output,
           [In] int outputLen,
           [Out] out int result,
           [In] uint flags);
    }
}
