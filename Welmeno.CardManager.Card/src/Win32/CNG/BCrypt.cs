using System;
using System.Security;
using System.Text;

namespace Welmeno.CardManager.Card.Win32.CNG
{
    /// <summary>
    /// Provides static methods and constants for CNG access.
    /// </summary>
    [SecurityCritical]
    public static class BCrypt
    {
        /// <summary>
        /// Standard software primitive provider. This provider is the Microsoft AES, DES, DH, DES, RSA, and SHA implementation. This value is defined as
        /// MS_PRIMITIVE_PROVIDER.
        /// </summary>
        public const string MS_PRIMITIVE_PROVIDER = "Microsoft Primitive Provider";

        /// <summary>(BCRYPT_3DES_ALGORITHM) The Triple-DES algorithm.</summary>
        public const string BCRYPT_3DES_ALGORITHM = "3DES";

        /// <summary>(BCRYPT_CHAINING_MODE)</summary>
        public const string BCRYPT_CHAINING_MODE = "ChainingMode";

        /// <summary>(BCRYPT_CHAIN_MODE_ECB)</summary>
        public const string BCRYPT_CHAIN_MODE_ECB = "ChainingModeECB";

        /// <summary>(BCRYPT_OBJECT_LENGTH)</summary>
        public const string BCRYPT_OBJECT_LENGTH = "ObjectLength";

        /// <summary>(BCRYPT_KEY_DATA_BLOB)</summary>
        public const string BCRYPT_KEY_DATA_BLOB = "KeyDataBlob";

        /// <summary>(BCRYPT_KEY_DATA_BLOB_VERSION1)</summary>
        public const int BCRYPT_KEY_DATA_BLOB_VERSION1 = 0x1;

        /// <summary>(BCRYPT_KEY_DATA_BLOB_MAGIC)</summary>
        public static readonly byte[] BCRYPT_KEY_DATA_BLOB_MAGIC = BitConverter.GetBytes(0x4d42444b);

        /// <summary>Gets a handle for an algorithm provider.</summary>
        /// <param name="algId">The algorithm identifier.</param>
        /// <param name="implementation">An identifier of the specific provider to load.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        /// <returns>An algorithm provider handle.</returns>
        [SecurityCritical]
        public static SafeBCryptAlgorithmHandle BCryptOpenAlgorithmProvider(
            string algId,
            string implementation,
            uint flags)
        {
            int hr;
            SafeBCryptAlgorithmHandle algorithm;
            // Any non-zero status throws. A returned handle always comes from a successful open.
            if ((hr = BCryptNative.BCryptOpenAlgorithmProvider(out algorithm, algId, implementation, flags)) != 0)
            {
                throw new BCryptException(hr);
            }

            return algorithm;
        }

        /// <summary>
        /// Imports a key from a key BLOB. The imported key can be used to perform cryptographic services using BCryptEncrypt, BCryptDecrypt, etc.
        /// </summary>
        /// <param name="algorithm">The handle of the algorithm provider that performs the import.</param>
        /// <param name="importKey">The handle of a key that is used to decrypt the pbInput.</param>
        /// <param name="blobType">A null-terminated Unicode string that represents the BLOB type.</param>
        /// <param name="keyObject">The address of a buffer that receives the key object. If pbKeyObject is NULL, cbKeyObject must be set to zero.</param>
        /// <param name="input">A buffer that contains a key BLOB that is decrypted and parsed.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        /// <returns>The imported key.</returns>
        [SecurityCritical]
        public static SafeBCryptKeyHandle BCryptImportKey(
            SafeBCryptAlgorithmHandle algorithm,
            SafeBCryptKeyHandle importKey,
            string blobType,
            SafeUnmanagedMemoryHandle keyObject,
            byte[] input,
            uint flags)
        {
            int hr;
            SafeBCryptKeyHandle key;
            // DangerousGetHandle does not add a reference, so importKey and keyObject must stay
            // alive until the call returns. A null keyObject passes length 0.
            if ((hr = BCryptNative.BCryptImportKey(algorithm, importKey != null ? importKey.DangerousGetHandle() : IntPtr.Zero, blobType, out key, keyObject != null ? keyObject.DangerousGetHandle() : IntPtr.Zero, keyObject?.Length ?? 0, input, input != null ? input.Length : 0, flags)) != 0)
            {
                throw new BCryptException(hr);
            }

            return key;
        }

        /// <summary>Sets the value of a named property for a CNG Cryptography Primitives Library object.</summary>
        /// <param name="handle">The <see cref="SafeBCryptHandle"/> handle of the object of interest.</param>
        /// <param name="property">The property to set.</param>
        /// <param name="value">The new value of the property.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        [SecurityCritical]
        public static void BCryptSetProperty(SafeBCryptHandle handle, string property, byte[] value, uint flags)
        {
            // A null value is sent with length 0.
            int hr = BCryptNative.BCryptSetProperty(handle, property, value, value != null ? value.Length : 0, flags);
            if (hr != 0)
            {
                throw new BCryptException(hr);
            }
        }

        /// <summary>Sets the value of a named property for a CNG Cryptography Primitives Library object.</summary>
        /// <param name="handle">The <see cref="SafeBCryptHandle"/> handle of the object of interest.</param>
        /// <param name="property">The property to set.</param>
        /// <param name="value">The new value of the property.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        [SecurityCritical]
        public static void BCryptSetProperty(SafeBCryptHandle handle, string property, string value, uint flags)
        {
            // UTF-16 byte count including the terminating null. For example, BCRYPT_CHAIN_MODE_ECB
            // (15 characters) gives 32 bytes.
            int hr = BCryptNative.BCryptSetProperty(handle, property, value, value != null ? (value.Length + 1) * 2 : 0, flags);
            if (hr != 0)
            {
                throw new BCryptException(hr);
            }
        }

        /// <summary>Sets the value of a named property for a CNG Cryptography Primitives Library object.</summary>
        /// <param name="handle">The <see cref="SafeBCryptHandle"/> handle of the object of interest.</param>
        /// <param name="property">The property to set.</param>
        /// <param name="value">The new value of the property.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        [SecurityCritical]
        public static void BCryptSetProperty(SafeBCryptHandle handle, string property, uint value, uint flags)
        {
            var b = BitConverter.GetBytes(value);
            // 4 bytes in machine order, which is little-endian on Windows.
            int hr = BCryptNative.BCryptSetProperty(handle, property, b, b.Length, flags);
            if (hr != 0)
            {
                throw new BCryptException(hr);
            }
        }

        /// <summary>Sets the value of a named property for a CNG Cryptography Primitives Library object.</summary>
        /// <param name="handle">The <see cref="SafeBCryptHandle"/> handle of the object of interest.</param>
        /// <param name="property">The property to set.</param>
        /// <param name="value">The new value of the property.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        [SecurityCritical]
        public static void BCryptSetProperty(SafeBCryptHandle handle, string property, IntPtr value, uint flags)
        {
            // The pointer value is passed by reference, with a size of IntPtr.Size.
            int hr = BCryptNative.BCryptSetProperty(handle, property, ref value, IntPtr.Size, flags);
            if (hr != 0)
            {
                throw new BCryptException(hr);
            }
        }

        #region Key Management

        /// <summary>Retrieves the value of a named property as a <see cref="byte"/>-array.</summary>
        /// <param name="handle">The <see cref="SafeBCryptHandle"/> handle of the object of interest.</param>
        /// <param name="property">The name of the property to retrieve.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        /// <returns>A <see cref="byte"/> array or <see langword="null"/>.</returns>
        [SecurityCritical]
        public static byte[] BCryptGetPropertyAsBytes(SafeBCryptHandle handle, string property, uint flags)
        {
            int pcbResult;
            // This sizing call uses a null buffer. Only the required byte count comes back.
            int hr = BCryptNative.BCryptGetProperty(handle, property, (byte[])null, 0, out pcbResult, flags);

            // NTE_NOT_FOUND, NTE_NOT_SUPPORTED, STATUS_NOT_FOUND, STATUS_NOT_SUPPORTED
            if (hr != 0 && hr != Win32Error.NTE_NOT_FOUND && hr != Win32Error.NTE_NOT_SUPPORTED && hr != unchecked((int)0xC0000225) && hr != unchecked((int)0xC00000BB))
            {
                throw new BCryptException(hr);
            }

            byte[] result = null;
            // If the property is not found or not supported, or its length is 0, the method
            // returns null instead of throwing.
            if (hr == 0 && pcbResult > 0)
            {
                result = new byte[pcbResult];
                hr = BCryptNative.BCryptGetProperty(handle, property, result, result.Length, out pcbResult, flags);
                if (hr != 0)
                {
                    throw new BCryptException(hr);
                }
            }

            return result;
        }

        /// <summary>Retrieves the value of a named property as a pointer.</summary>
        /// <param name="handle">The <see cref="SafeBCryptHandle"/> handle of the object of interest.</param>
        /// <param name="property">The name of the property to retrieve.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        /// <returns>An IntPtr.</returns>
        [SecurityCritical]
        public static IntPtr BCryptGetPropertyAsIntPtr(SafeBCryptHandle handle, string property, uint flags)
        {
            IntPtr result = IntPtr.Zero;
            int pcbResult;
            // Fixed IntPtr.Size buffer. Every failure throws.
            int hr = BCryptNative.BCryptGetProperty(handle, property, ref result, IntPtr.Size, out pcbResult, flags);
            if (hr != 0)
            {
                throw new BCryptException(hr);
            }

            return result;
        }

        /// <summary>Retrieves the value of a named property as a <see cref="uint"/>.</summary>
        /// <param name="handle">The <see cref="SafeBCryptHandle"/> handle of the object of interest.</param>
        /// <param name="property">The name of the property to retrieve.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        /// <returns>A <see cref="uint"/> (if successful) or <i>null</i>.</returns>
        [SecurityCritical]
        public static uint? BCryptGetPropertyAsDword(SafeBCryptHandle handle, string property, uint flags)
        {
            uint? result = null;
            byte[] data = BCryptGetPropertyAsBytes(handle, property, flags);
            if (data != null)
            {
                // A DWORD property must be exactly 4 bytes. For example, BCRYPT_OBJECT_LENGTH is
                // read through this check.
                if (data.Length != 4)
                {
                    // ERROR_INVALID_DATA
                    throw new BCryptException(13);
                }

                result = BitConverter.ToUInt32(data, 0);
            }

            return result;
        }

        /// <summary>Retrieves the value of a named property as a <see cref="string"/>.</summary>
        /// <param name="handle">The <see cref="SafeBCryptHandle"/> handle of the object of interest.</param>
        /// <param name="property">The name of the property to retrieve.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        /// <returns>A <see cref="string"/> (if successful) or <see langword="null"/>.</returns>
        [SecurityCritical]
        public static string BCryptGetPropertyAsString(SafeBCryptHandle handle, string property, uint flags)
        {
            string result = null;
            byte[] data = BCryptGetPropertyAsBytes(handle, property, flags);
            if (data != null)
            {
                // The data must be even in length and hold at least the 2-byte terminator.
                if (data.Length < 2 || (data.Length % 2) != 0)
                {
                    // ERROR_INVALID_DATA
                    throw new BCryptException(13);
                }

                // The trailing 2-byte terminator is dropped from the decoded string.
                result = Encoding.Unicode.GetString(data, 0, data.Length - 2);
            }

            return result;
        }

        #endregion

        #region Symmetric encryption

        /// <summary>
        /// Encrypts a block of data. Depending on the settings of the associated key object, encryption may be
        /// performed with a block cipher.
        /// </summary>
        /// <param name="key">The handle of the key to use to encrypt the data.</param>
        /// <param name="paddingInfo">A pointer to a structure that contains padding information.</param>
        /// <param name="input">The address of a buffer that contains the plaintext input. This is an in-memory image of the plaintext.</param>
        /// <param name="iv">The IV.</param>
        /// <param name="flags">Flags that modify the behavior of the method.</param>
        /// <returns>The encrypted ciphertext.</returns>
        [SecurityCritical]
        public static byte[] BCryptEncrypt(SafeBCryptKeyHandle key, IntPtr paddingInfo, byte[] input, byte[] iv, uint flags)
        {
            int pcbResult;
            // This sizing call uses a null output buffer. Null input or IV is passed with length
            // 0.
            int hr = BCryptNative.BCryptEncrypt(
                key,
                input,
                input != null ? input.Length : 0,
                paddingInfo,
                iv,
                iv != null ? iv.Length : 0,
                null,
                0,
                out pcbResult,
                flags);
            if (hr != 0)
            {
                throw new BCryptException(hr);
            }

            byte[] enc = null;
            if (hr == 0)
            {
                // The array length comes from the sizing call. The count from the second call is
                // not applied.
                enc = new byte[pcbResult];
                hr = BCryptNative.BCryptEncrypt(
                    key,
                    input,
                    input != null ? input.Length : 0,
                    paddingInfo,
                    iv,
                    iv != null ? iv.Length : 0,
                    enc,
                    enc.Length,
                    out pcbResult,
                    flags);
                if (hr != 0)
                {
                    throw new BCryptException(hr);
                }
            }

            return enc;
        }
        #endregion
    }
}
