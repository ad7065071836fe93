using System;

namespace Welmeno.CardManager.Extensions
{
    public static class HexHelper
    {
        private const string HexAlphabet = "0123456789ABCDEF";

        /// <summary>
        /// Encode a byte array as hexadecimal digits, without
        /// any extra whitespace.
        /// </summary>
        /// <param name="value">the byte array</param>
        /// <returns>the hexadecimal encoding</returns>
        public static string ToHex(this byte[] value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Two characters per byte; an empty array yields an empty string.
            var hex = new char[value.Length * 2];
            for (var i = 0; i < value.Length; i++)
            {
                // High nibble first, so 0x3F becomes "3F".
                hex[i * 2] = HexAlphabet[value[i] >> 4];
                hex[i * 2 + 1] = HexAlphabet[value[i] & 0x0F];
            }

            return new string(hex);
        }

        /// <summary>
        /// Decode a byte array from hexadecimal. The string MUST
        /// be valid hexadecimal, i.e. contains only pairs of
        /// uppercase hexadecimal digits. No extra whitespace
        /// is allowed.
        /// </summary>
        /// <param name="value">the hexadecimal string</param>
        /// <returns>the decoded byte array</returns>
        public static byte[] FromHex(this string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Each byte needs exactly two digits, so an odd length cannot be decoded.
            if (value.Length % 2 != 0)
            {
                throw new ArgumentException(@"Hexadecimal value length must be even.", nameof(value));
            }

            var v = new byte[value.Length / 2];
            for (var i = 0; i < v.Length; i++)
            {
                int c = value[i * 2];
                // Branch-free digit value: for c up to '9' the mask term is 0 and c-48 gives 0-9;
                // above '9' it adds -7, so 'A' (65) gives 10. Input outside uppercase hex gives
                // wrong values rather than an error.
                var x = (c - 48 + ((57 - c) >> 31 & -7)) << 4;
                c = value[i * 2 + 1];
                x += c - 48 + ((57 - c) >> 31 & -7);
                // checked throws OverflowException if bad characters push the combined value
                // outside 0-255.
                v[i] = checked((byte)x);
            }

            return v;
        }
    }
}
