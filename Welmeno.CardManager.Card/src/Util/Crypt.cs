using System.Security.Cryptography;

namespace Welmeno.CardManager.Card.Util
{
    /// <summary>Cryptographic methods.</summary>
    /// <remarks>
    /// Don't add old cryptographic algorithms for security reasons - why provide guns and bullets for attackers?
    /// </remarks>
    internal static class Crypt
    {
        /// <summary>Get a sequence of cryptographically strong random bytes.</summary>
        /// <param name="length">Length of the byte array.</param>
        /// <returns>Random byte sequence.</returns>
        internal static byte[] GetRandomNonZeroBytes(int length)
        {
            // A length of 0 returns an empty array. A negative length throws when the array is
            // created.
            var r = new byte[length];
            GetRandomNonZeroBytes(r);
            return r;
        }

        /// <summary>Get a sequence of cryptographically strong random bytes.</summary>
        /// <param name="data">The destination data.</param>
        internal static void GetRandomNonZeroBytes(byte[] data)
        {
            using (var rng = RandomNumberGenerator.Create())
            {
                // Every byte is in the range 1 to 255. Zero never appears in the output.
                rng.GetNonZeroBytes(data);
            }
        }

        /// <summary>Computes the specified data's <see cref="SHA1"/> hash.</summary>
        /// <param name="data">The data.</param>
        /// <returns>Hash value.</returns>
        internal static byte[] ComputeHashSha1(byte[] data)
        {
            using (var h = SHA1.Create())
            {
                // The result is always 20 bytes.
                return h.ComputeHash(data);
            }
        }

        /// <summary>Computes the <see cref="Aes"/> CBC with <see cref="PaddingMode.None"/> encryption.</summary>
        /// <param name="key">The key.</param>
        /// <param name="data">The data.</param>
        /// <returns>Encrypted data.</returns>
        internal static byte[] ComputeAesCbcNone(byte[] key, byte[] data)
        {
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                // With no padding, the data length must be a multiple of 16, otherwise
                // TransformFinalBlock throws.
                aes.Padding = PaddingMode.None;
                // The key must be 16, 24 or 32 bytes long.
                aes.Key = key;
                // The IV is all zeros, so the same key and data always produce the same
                // ciphertext.
                aes.IV = new byte[16];
                using (var t = aes.CreateEncryptor())
                {
                    return t.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }
    }
}
