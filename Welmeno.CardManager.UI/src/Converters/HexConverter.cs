/*
 * Converts between hexadecimal text and byte arrays. Convert strips dash, space and colon
 * separators, requires an even number of remaining characters and parses each pair as one byte.
 * ConvertBack formats each byte as two uppercase digits with no separators. Both public methods
 * throw on null, so the null-returning paths in the private helpers are not reached through them.
 */
using System;

namespace Welmeno.CardManager.Converters
{
    public static class HexConverter
    {
        /// <summary>
        /// Converts a hexadecimal string to byte array.
        /// </summary>
        /// <param name="hexString">The hexadecimal string.</param>
        /// <returns>
        /// A byte array containing the bytes.
        /// </returns>
        public static byte[] Convert(string hexString)
        {
            if (hexString == null)
            {
                throw new ArgumentNullException(nameof(hexString));
            }

            return GetBytes(hexString);
        }

        /// <summary>
        /// Converts byte array to a hexadecimal string.
        /// </summary>
        /// <param name="value">The byte array.</param>
        /// <returns>
        /// A hexadecimal string containing the bytes.
        /// </returns>
        public static string ConvertBack(byte[] value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            return GetString(value);
        }

        private static string GetString(byte[] data, bool upperCase = true)
        {
            string hex = null;
            if (data != null)
            {
                // BitConverter.ToString gives "0A-FF" for { 0x0A, 0xFF }; removing the dashes
                // yields "0AFF", and an empty array yields an empty string.
                hex = BitConverter.ToString(data).Replace("-", string.Empty).Replace(" ", string.Empty);
                if (upperCase)
                {
                    hex = hex.ToUpperInvariant();
                }
            }

            return hex;
        }

        private static byte[] GetBytes(string hex)
        {
            byte[] result = null;
            if (hex != null)
            {
                // Case is left as it is because base-16 parsing accepts both; "0a:FF" normalizes
                // to "0aFF" and becomes { 0x0A, 0xFF }.
                var hexStream = NormalizeString(hex, false);
                result = new byte[hexStream.Length / 2];
                for (var i = 0; i < result.Length; i++)
                {
                    // A pair that is not valid hex makes Convert.ToByte throw a FormatException.
                    result[i] = System.Convert.ToByte(hexStream.Substring(i * 2, 2), 16);
                }
            }

            return result;
        }

        private static string NormalizeString(string hex, bool upperCase = true)
        {
            var result = hex?.Replace("-", "").Replace(" ", "").Replace(":", "");
            // Checked after separators are removed: "0A-F" becomes "0AF" and throws, while an
            // empty string passes and yields an empty array.
            if (result != null && result.Length % 2 != 0)
            {
                throw new ArgumentException("The value must have an even number of hexadecimal characters.", nameof(hex));
            }

            if (result != null && upperCase)
            {
                result = result.ToUpperInvariant();
            }

            return result;
        }
    }
}
