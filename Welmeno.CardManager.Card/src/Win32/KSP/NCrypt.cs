using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;

namespace Welmeno.CardManager.Card.Win32.KSP
{
    /// <summary>
    /// Provides static methods and constants for KSP access via NCrypt.
    /// </summary>
    [SecurityCritical]
    public static class NCrypt
    {
        /// <summary>
        /// Prevents the KSP from displaying any user interface for this operation (corresponds to NCRYPT_SILENT_FLAG).
        /// </summary>
        public const uint NCRYPT_SILENT_FLAG = 0x00000040;

        /// <summary>Loads and initializes a CNG provider.</summary>
        /// <param name="providerName">
        /// A pointer to a null-terminated Unicode string that contains the name of the key storage provider to load. This name is registered with CNG when KSP is
        /// installed. Specify NULL to use the default key storage provider.
        /// </param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        /// <returns>An <see cref="SafeNCryptProviderHandle"/> instance.</returns>
        [SecurityCritical]
        public static SafeNCryptProviderHandle NCryptOpenStorageProvider(string providerName, uint flags)
        {
            int hr;
            SafeNCryptProviderHandle provider;
            // A status of 0 means success. Any other value throws with that HRESULT, and no handle
            // is returned.
            if ((hr = NCryptNative.NCryptOpenStorageProvider(out provider, providerName, flags)) != 0)
            {
                throw new NCryptException(hr);
            }

            return provider;
        }

        /// <summary>Retrieves a handle that identifies a persisted key.</summary>
        /// <param name="provider">
        /// The handle of a key storage provider returned by a call to <see cref="NCryptOpenStorageProvider"/>.
        /// </param>
        /// <param name="keyName">The name of the key to open for promoting an ephemeral key to a persisted key.</param>
        /// <param name="legacyKeySpec">
        /// The value of the <c>KeySpec</c> member in the <c>CERT_KEY_CONTEXT</c> structure associated with the certificate. Specify this value if key parameters
        /// for a certificate need to be passed using a <c>CERT_KEY_CONTEXT</c> structure. If this parameter is needed, appropriately set the flags. Otherwise, set
        /// this parameter to 0.
        /// </param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        /// <returns>An <see cref="SafeNCryptKeyHandle"/> instance.</returns>
        [SecurityCritical]
        public static SafeNCryptKeyHandle NCryptOpenKey(
            SafeNCryptProviderHandle provider,
            string keyName,
            uint legacyKeySpec,
            uint flags)
        {
            int hr;
            SafeNCryptKeyHandle key;
            // Any non-zero status throws, so a returned handle is always the result of a
            // successful open.
            if ((hr = NCryptNative.NCryptOpenKey(provider, out key, keyName, legacyKeySpec, flags)) != 0)
            {
                throw new NCryptException(hr);
            }

            return key;
        }

        /// <summary>Retrieves a handle that identifies a persisted key.</summary>
        /// <param name="provider">
        /// The handle of a key storage provider returned by a call to <see cref="NCryptOpenStorageProvider"/>.
        /// </param>
        /// <param name="keyName">The name of the key to open for promoting an ephemeral key to a persisted key.</param>
        /// <param name="legacyKeySpec">
        /// The value of the <c>KeySpec</c> member in the <c>CERT_KEY_CONTEXT</c> structure associated with the certificate. Specify this value if key parameters
        /// for a certificate need to be passed using a <c>CERT_KEY_CONTEXT</c> structure. If this parameter is needed, appropriately set the flags. Otherwise, set
        /// this parameter to 0.
        /// </param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        /// <returns>An <see cref="SafeNCryptKeyHandle"/> instance.</returns>
        [SecurityCritical]
        public static Microsoft.Win32.SafeHandles.SafeNCryptKeyHandle NCryptOpenKey2(
            SafeNCryptProviderHandle provider,
            string keyName,
            uint legacyKeySpec,
            uint flags)
        {
            int hr;
            Microsoft.Win32.SafeHandles.SafeNCryptKeyHandle key;
            // Same native call as NCryptOpenKey, but it yields the framework's
            // SafeNCryptKeyHandle, so the key can be passed to .NET CNG types.
            if ((hr = NCryptNative.NCryptOpenKey(provider, out key, keyName, legacyKeySpec, flags)) != 0)
            {
                throw new NCryptException(hr);
            }

            return key;
        }

        /// <summary>Sets the value of a named property for a CNG key storage provider or a key.</summary>
        /// <param name="handle">The <see cref="SafeNCryptHandle"/> handle of the object of interest.</param>
        /// <param name="property">The name of the property to set.</param>
        /// <param name="value">The new property value.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        [SecurityCritical]
        public static void NCryptSetProperty(SafeNCryptHandle handle, string property, byte[] value, uint flags)
        {
            // A null value is sent with length 0.
            int hr = NCryptNative.NCryptSetProperty(handle, property, value, value != null ? value.Length : 0, flags);
            if (hr != 0)
            {
                throw new NCryptException(hr);
            }
        }

        /// <summary>Sets the value of a named property for a CNG key storage provider or a key.</summary>
        /// <param name="handle">The <see cref="SafeNCryptHandle"/> handle of the object of interest.</param>
        /// <param name="property">The name of the property to set.</param>
        /// <param name="value">The new property value.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        [SecurityCritical]
        public static void NCryptSetProperty(SafeNCryptHandle handle, string property, string value, uint flags)
        {
            // The byte count is for UTF-16 text including the terminating null. For example, "abc"
            // gives (3 + 1) * 2 = 8 bytes.
            int hr = NCryptNative.NCryptSetProperty(handle, property, value, value != null ? (value.Length + 1) * 2 : 0, flags);
            if (hr != 0)
            {
                throw new NCryptException(hr);
            }
        }

        /// <summary>Sets the value of a named property for a CNG key storage provider or a key.</summary>
        /// <param name="handle">The <see cref="SafeNCryptHandle"/> handle of the object of interest.</param>
        /// <param name="property">The name of the property to set.</param>
        /// <param name="value">The new property value.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        [SecurityCritical]
        public static void NCryptSetProperty(SafeNCryptHandle handle, string property, uint value, uint flags)
        {
            // BitConverter gives 4 bytes in machine order, which is little-endian on Windows x86
            // and x64.
            var b = BitConverter.GetBytes(value);
            int hr = NCryptNative.NCryptSetProperty(handle, property, b, b.Length, flags);
            if (hr != 0)
            {
                throw new NCryptException(hr);
            }
        }

        /// <summary>Sets the value of a named property for a CNG key storage provider or a key.</summary>
        /// <param name="handle">The <see cref="SafeNCryptHandle"/> handle of the object of interest.</param>
        /// <param name="property">The name of the property to set.</param>
        /// <param name="value">The new property value.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        [SecurityCritical]
        public static void NCryptSetProperty(SafeNCryptHandle handle, string property, IntPtr value, uint flags)
        {
            // The pointer value itself is passed by reference. Its size is 8 bytes in a 64-bit
            // process and 4 bytes in a 32-bit one.
            int hr = NCryptNative.NCryptSetProperty(handle, property, ref value, IntPtr.Size, flags);
            if (hr != 0)
            {
                throw new NCryptException(hr);
            }
        }

        #region Key Management

        /// <summary>Retrieves a list of information about the persisted keys that a CNG key storage provider contains.</summary>
        /// <param name="provider">A handle of the CNG key storage provider for which you want to enumerate keys.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        /// <returns>A list of <see cref="NCryptKeyName"/> objects.</returns>
        [SecurityCritical]
        public static List<NCryptKeyName> NCryptEnumKeys(SafeNCryptProviderHandle provider, uint flags)
        {
            var keyNames = new List<NCryptKeyName>();

            // Both pointers refer to native buffers that this method owns and must free.
            IntPtr pKeyName = IntPtr.Zero, pEnumState = IntPtr.Zero;
            try
            {
                while (true)
                {
                    // pEnumState carries the position between calls and must be passed back
                    // unchanged each time.
                    int hr = NCryptNative.NCryptEnumKeys(provider, null, out pKeyName, ref pEnumState, flags);

                    // NTE_NO_MORE_ITEMS
                    if (hr == unchecked((int)0x8009002A))
                    {
                        // No more items is the normal end of the loop. A provider with no keys
                        // yields an empty list.
                        break;
                    }

                    if (hr != 0)
                    {
                        throw new NCryptException(hr);
                    }

                    // The structure is copied into managed memory before the buffer is freed.
                    // Reversing these steps would read freed memory.
                    var ski = Marshal.PtrToStructure<NCryptKeyName>(pKeyName);
                    keyNames.Add(ski);

                    NCryptNative.NCryptFreeBuffer(pKeyName);
                    // The pointer is reset so that the finally block does not free the buffer a
                    // second time.
                    pKeyName = IntPtr.Zero;
                }
            }
            finally
            {
                // A buffer is left here only when an exception is raised after an allocation
                // within the loop.
                if (pKeyName != IntPtr.Zero)
                {
                    NCryptNative.NCryptFreeBuffer(pKeyName);
                }

                if (pEnumState != IntPtr.Zero)
                {
                    // The enumeration state is freed once, after the loop ends or fails.
                    NCryptNative.NCryptFreeBuffer(pEnumState);
                }
            }

            return keyNames;
        }

        /// <summary>Retrieves the value of a named property as a <see cref="byte"/>-array.</summary>
        /// <param name="handle">The <see cref="SafeNCryptHandle"/> handle of the object of interest.</param>
        /// <param name="property">The name of the property to retrieve.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        /// <returns>A <see cref="byte"/> array or <see langword="null"/>.</returns>
        [SecurityCritical]
        public static byte[] NCryptGetPropertyAsBytes(SafeNCryptHandle handle, string property, uint flags)
        {
            int pcbResult;
            // This sizing call uses a null buffer. Only the required byte count comes back in
            // pcbResult.
            int hr = NCryptNative.NCryptGetProperty(handle, property, (byte[])null, 0, out pcbResult, flags);

            // NTE_NOT_FOUND, NTE_NOT_SUPPORTED
            if (hr != 0 && hr != Win32Error.NTE_NOT_FOUND && hr != Win32Error.NTE_NOT_SUPPORTED)
            {
                throw new NCryptException(hr);
            }

            byte[] result = null;
            // If the property is not found or not supported, or its length is 0, the method
            // returns null instead of throwing.
            if (hr == 0 && pcbResult > 0)
            {
                result = new byte[pcbResult];
                hr = NCryptNative.NCryptGetProperty(handle, property, result, result.Length, out pcbResult, flags);
                if (hr != 0)
                {
                    throw new NCryptException(hr);
                }
            }

            return result;
        }

        /// <summary>Retrieves the value of a named property as a pointer.</summary>
        /// <param name="handle">The <see cref="SafeNCryptHandle"/> handle of the object of interest.</param>
        /// <param name="property">The name of the property to retrieve.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        /// <returns>An IntPtr.</returns>
        [SecurityCritical]
        public static IntPtr NCryptGetPropertyAsIntPtr(SafeNCryptHandle handle, string property, uint flags)
        {
            IntPtr result = IntPtr.Zero;
            int pcbResult;
            // The buffer is a fixed IntPtr.Size. Every failure, including not found, throws here.
            int hr = NCryptNative.NCryptGetProperty(handle, property, ref result, IntPtr.Size, out pcbResult, flags);
            if (hr != 0)
            {
                throw new NCryptException(hr);
            }

            return result;
        }

        /// <summary>Retrieves the value of a named property as a <see cref="uint"/>.</summary>
        /// <param name="handle">The <see cref="SafeNCryptHandle"/> handle of the object of interest.</param>
        /// <param name="property">The name of the property to retrieve.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        /// <returns>A <see cref="uint"/> (if successful) or <i>null</i>.</returns>
        [SecurityCritical]
        public static uint? NCryptGetPropertyAsDword(SafeNCryptHandle handle, string property, uint flags)
        {
            uint? result = null;
            byte[] data = NCryptGetPropertyAsBytes(handle, property, flags);
            if (data != null)
            {
                // A DWORD property must be exactly 4 bytes. Any other length is reported as
                // invalid data.
                if (data.Length != 4)
                {
                    // ERROR_INVALID_DATA
                    throw new NCryptException(13);
                }

                // Read as little-endian, matching the order written by the DWORD setter.
                result = BitConverter.ToUInt32(data, 0);
            }

            return result;
        }

        /// <summary>Retrieves the value of a named property as a <see cref="string"/>.</summary>
        /// <param name="handle">The <see cref="SafeNCryptHandle"/> handle of the object of interest.</param>
        /// <param name="property">The name of the property to retrieve.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        /// <returns>A <see cref="string"/> (if successful) or <see langword="null"/>.</returns>
        [SecurityCritical]
        public static string NCryptGetPropertyAsString(SafeNCryptHandle handle, string property, uint flags)
        {
            string result = null;
            byte[] data = NCryptGetPropertyAsBytes(handle, property, flags);
            if (data != null)
            {
                // The data must be UTF-16 text, so its length must be even and hold at least the
                // 2-byte terminator.
                if (data.Length < 2 || (data.Length % 2) != 0)
                {
                    // ERROR_INVALID_DATA
                    throw new NCryptException(13);
                }

                // The last 2 bytes, which are the terminator, are dropped. For example, 8 bytes
                // decode to a 3-character string.
                result = System.Text.Encoding.Unicode.GetString(data, 0, data.Length - 2);
            }

            return result;
        }

        /// <summary>Exports a key blob from the key container into a buffer for storage.</summary>
        /// <param name="key">The handle of the key to be transferred.</param>
        /// <param name="blobType">The type of key blob that the key is exported to.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        /// <returns>A <i>byte</i> array with the exported key.</returns>
        [SecurityCritical]
        public static byte[] NCryptExportKey(SafeNCryptKeyHandle key, string blobType, uint flags)
        {
            int pcbResult;
            // This sizing call uses a null buffer. Unlike the property getters, every non-zero
            // status throws.
            int hr = NCryptNative.NCryptExportKey(key, IntPtr.Zero, blobType, IntPtr.Zero, null, 0, out pcbResult, flags);
            if (hr != 0)
            {
                throw new NCryptException(hr);
            }

            // The buffer size comes from the first call.
            var keyBlob = new byte[pcbResult];
            hr = NCryptNative.NCryptExportKey(key, IntPtr.Zero, blobType, IntPtr.Zero, keyBlob, keyBlob.Length, out pcbResult, flags);
            if (hr != 0)
            {
                throw new NCryptException(hr);
            }

            return keyBlob;
        }

        /// <summary>Deletes a key from a key storage provider.</summary>
        /// <param name="key">The handle of the key to be deleted.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        [SecurityCritical]
        public static void NCryptDeleteKey(SafeNCryptKeyHandle key, uint flags)
        {
            int hr = NCryptNative.NCryptDeleteKey(key, flags);
            if (hr != 0)
            {
                throw new NCryptException(hr);
            }

            // The handle is disposed only after a successful delete. If the delete fails, the
            // exception leaves the handle open and owned by the caller.
            key.Dispose();
        }

        /// <summary>
        /// Creates a cryptographic key associated with a specified key provider. This key is not ready for use, and
        /// must be finalized by calling <see cref="NCryptFinalizeKey"/>.
        /// </summary>
        /// <param name="provider">The handle of the key storage provider.</param>
        /// <param name="algId">The null-terminated Unicode name of the algorithm for which to create the key.</param>
        /// <param name="keyName">
        /// The null-terminated Unicode name of the key to create. Specify <see langword="null"/> for the name if a
        /// persisted key is not being created.
        /// </param>
        /// <param name="legacyKeySpec">
        /// <para>
        /// The value of the <c>KeySpec</c> member in the <c>CERT_KEY_CONTEXT</c> structure associated with the
        /// certificate - for more information see Remarks below.
        /// </para>
        /// <para>
        /// This parameter can be <see cref="KeyNumber.NONE"/>, if the <c>CERT_KEY_CONTEXT</c> structure is not
        /// needed to pass additional parameters to the key storage provider.
        /// </para>
        /// </param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        /// <returns>A <see cref="SafeNCryptKeyHandle"/> instance.</returns>
        [SecurityCritical]
        public static SafeNCryptKeyHandle NCryptCreatePersistedKey(
            SafeNCryptProviderHandle provider,
            string algId,
            string keyName,
            uint legacyKeySpec,
            uint flags)
        {
            int hr;
            SafeNCryptKeyHandle key;
            // The returned key cannot be used until NCryptFinalizeKey succeeds on it.
            if ((hr = NCryptNative.NCryptCreatePersistedKey(provider, out key, algId, keyName, legacyKeySpec, flags)) != 0)
            {
                throw new NCryptException(hr);
            }

            return key;
        }

        /// <summary>
        /// Finalizes a key in a key storage provider. The key cannot be used for cryptographic operations until it has
        /// been finalized. This method also indicates that the key will not be modified further.
        /// </summary>
        /// <param name="key">The handle of the key to be finalized.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        [SecurityCritical]
        public static void NCryptFinalizeKey(SafeNCryptKeyHandle key, uint flags)
        {
            // Properties are set between creation and this call. The key is not modified further
            // afterwards.
            int hr = NCryptNative.NCryptFinalizeKey(key, flags);
            if (hr != 0)
            {
                throw new NCryptException(hr);
            }
        }

        #endregion

        #region Signing and Data Encryption/Decryption

        /// <summary>Cryptographically signs a hash value with the provided unencrypted private key.</summary>
        /// <param name="key">The handle of the key to use to sign the hash value.</param>
        /// <param name="paddingInfo">Any additional information that is needed for the encryption scheme.</param>
        /// <param name="hashValue">The hash value to be signed.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        /// <returns>A <i>byte</i> array with the signature.</returns>
        [SecurityCritical]
        public static byte[] NCryptSignHash(SafeNCryptKeyHandle key, IntPtr paddingInfo, byte[] hashValue, uint flags)
        {
            int pcbResult;
            // A null hash is passed with length 0. This first call only reports the signature
            // size.
            int hr = NCryptNative.NCryptSignHash(key, paddingInfo, hashValue, hashValue != null ? hashValue.Length : 0, null, 0, out pcbResult, flags);
            if (hr != 0)
            {
                throw new NCryptException(hr);
            }

            byte[] signature = null;
            if (hr == 0)
            {
                // The array length comes from the sizing call. The count from the second call is
                // not applied.
                signature = new byte[pcbResult];
                hr = NCryptNative.NCryptSignHash(key, paddingInfo, hashValue, hashValue != null ? hashValue.Length : 0, signature, signature.Length, out pcbResult, flags);
                if (hr != 0)
                {
                    throw new NCryptException(hr);
                }
            }

            return signature;
        }

        /// <summary>Verifies that the signature is a cryptographic signature of the specified hash value.</summary>
        /// <param name="key">The handle of the key to be used to verify the signature.</param>
        /// <param name="paddingInfo">Any additional information that is needed for the encryption scheme.</param>
        /// <param name="hashValue">The hash value for which the signature is verified.</param>
        /// <param name="signature">The cryptographic signature.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        /// <exception cref="NCryptException">The signature does not match the hash value.</exception>
        [SecurityCritical]
        public static void NCryptVerifySignature(SafeNCryptKeyHandle key, IntPtr paddingInfo, byte[] hashValue, byte[] signature, uint flags)
        {
            // Any non-zero status throws, including a signature that does not match.
            int hr = NCryptNative.NCryptVerifySignature(key, paddingInfo, hashValue, hashValue != null ? hashValue.Length : 0, signature, signature != null ? signature.Length : 0, flags);
            if (hr != 0)
            {
                throw new NCryptException(hr);
            }
        }

        /// <summary>Encrypts a block of data with the provided public or private key.</summary>
        /// <param name="key">The handle of the key to use to encrypt the plaintext.</param>
        /// <param name="paddingInfo">Any additional information that is needed for the encryption scheme.</param>
        /// <param name="input">The plaintext to be encrypted.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        /// <returns>The encrypted data.</returns>
        [SecurityCritical]
        public static byte[] NCryptEncrypt(SafeNCryptKeyHandle key, IntPtr paddingInfo, byte[] input, uint flags)
        {
            int pcbResult;
            // This sizing call uses a null output buffer. A null input is passed with length 0.
            int hr = NCryptNative.NCryptEncrypt(key, input, input != null ? input.Length : 0, paddingInfo, null, 0, out pcbResult, flags);
            if (hr != 0)
            {
                throw new NCryptException(hr);
            }

            byte[] enc = null;
            if (hr == 0)
            {
                // The array length comes from the sizing call. The count from the second call is
                // not applied.
                enc = new byte[pcbResult];
                hr = NCryptNative.NCryptEncrypt(key, input, input != null ? input.Length : 0, paddingInfo, enc, enc.Length, out pcbResult, flags);
                if (hr != 0)
                {
                    throw new NCryptException(hr);
                }
            }

            return enc;
        }

        /// <summary>Decrypts a block of data with the provided public or private key.</summary>
        /// <param name="key">The handle of the key to use to decrypt the plaintext.</param>
        /// <param name="paddingInfo">Any additional information that is needed for the decryption scheme.</param>
        /// <param name="input">The ciphertext to be decrypted.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        /// <returns>The decrypted data.</returns>
        [SecurityCritical]
        public static byte[] NCryptDecrypt(SafeNCryptKeyHandle key, IntPtr paddingInfo, byte[] input, uint flags)
        {
            int pcbResult;
            // This sizing call uses a null output buffer. The returned array is trimmed to the
            // length reported by the second call.
            int hr = NCryptNative.NCryptDecrypt(key, input, input != null ? input.Length : 0, paddingInfo, null, 0, out pcbResult, flags);
            if (hr != 0)
            {
                throw new NCryptException(hr);
            }

            byte[] dec = null;
            if (hr == 0)
            {
                dec = new byte[pcbResult];
                hr = NCryptNative.NCryptDecrypt(key, input, input != null ? input.Length : 0, paddingInfo, dec, dec.Length, out pcbResult, flags);
                if (hr != 0)
                {
                    throw new NCryptException(hr);
                }

                Array.Resize(ref dec, pcbResult);
            }

            return dec;
        }

        #endregion
    }
}
