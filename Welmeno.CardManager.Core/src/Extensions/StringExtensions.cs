/*
 * Splits a string into consecutive fixed-length chunks, with the last chunk shorter when the
 * length does not divide evenly. An overload joins the chunks with a separator.
 */
using System;
using System.Collections.Generic;

namespace Welmeno.CardManager.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// This is an iterator, so the null check and length check run only when enumeration
        /// starts, not at the call.
        /// </summary>
        public static IEnumerable<string> SplitBy(this string str, int chunkLength)
        {
            Guard.ThrowIfNull(str, nameof(str));

            // A zero length would never advance i, and a negative length would make Substring
            // fail.
            if (chunkLength < 1) throw new ArgumentException();

            for (var i = 0; i < str.Length; i += chunkLength)
            {
                // This shrinks the final chunk: "ABCDE" with length 2 yields "AB", "CD", "E".
                if (chunkLength + i > str.Length)
                    chunkLength = str.Length - i;

                yield return str.Substring(i, chunkLength);
            }
        }

        /// <summary>
        /// string.Join enumerates the chunks, so errors for str or chunkLength surface here.
        /// </summary>
        public static string SplitBy(this string str, int chunkLength, string separator)
        {
            Guard.ThrowIfNull(separator, nameof(separator));
            var strings = SplitBy(str, chunkLength);
            return string.Join(separator, strings);
        }
    }
}
