/*
 * Wraps three ntdsapi.dll functions for distinguished names behind managed string methods. ParseDN
 * copies the name to unmanaged memory and lets DsGetRdnW walk through it one component at a time.
 * QuoteRDN and UnquoteRDN call their function with a guessed buffer size and retry with the length
 * it reports until the result fits. Any other nonzero return becomes a Win32Exception carrying
 * that code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Distinguished-name parsing, quoting and unquoting through ntdsapi.dll. A Win32 error is raised as <see cref="Win32Exception"/>.
    /// </summary>
    internal static class PInvoke
    {
        private const int ERROR_SUCCESS = 0;

        /// <summary>
        /// Returned when the buffer is too small; the two quoting methods then retry instead of
        /// throwing.
        /// </summary>
        private const int ERROR_BUFFER_OVERFLOW = 111;

        [DllImport("ntdsapi.dll", CharSet = CharSet.Unicode)]
        private static extern int DsGetRdnW(ref IntPtr ppDN, ref int pcDN, out IntPtr ppKey, out int pcKey, out IntPtr ppVal, out int pcVal);

        /// <summary>
        /// The length argument goes in as the buffer size and comes back as the characters written,
        /// or as the size needed on overflow.
        /// </summary>
        [DllImport("ntdsapi.dll", CharSet = CharSet.Unicode)]
        private static extern int DsQuoteRdnValueW(int cUnquotedRdnValueLength, string psUnquotedRdnValue, ref int pcQuotedRdnValueLength, [Out] char[] psQuotedRdnValue);

        [DllImport("ntdsapi.dll", CharSet = CharSet.Unicode)]
        private static extern int DsUnquoteRdnValueW(int cQuotedRdnValueLength, string psQuotedRdnValue, ref int pcUnquotedRdnValueLength, [Out] char[] psUnquotedRdnValue);

        /// <summary>
        /// Splits a distinguished name into its type=value pairs, in the order written; values stay quoted.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> ParseDN(string distinguishedName)
        {
            var result = new List<KeyValuePair<string, string>>();
            // DsGetRdnW works on a native pointer, so the name is copied to unmanaged memory,
            // which the finally block frees even when a call throws.
            var handle = Marshal.StringToHGlobalUni(distinguishedName);
            try
            {
                var dn = handle;
                // Each call moves dn past the component it read and lowers length to match, so the
                // loop ends when nothing is left; an empty name gives an empty list.
                var length = distinguishedName.Length;
                while (length > 0)
                {
                    var error = DsGetRdnW(ref dn, ref length, out var key, out var keyLength, out var value, out var valueLength);
                    if (error != ERROR_SUCCESS)
                    {
                        throw new Win32Exception(error);
                    }

                    // key and value point into the unmanaged copy, so they are turned into strings
                    // here, before that memory is freed.
                    result.Add(new KeyValuePair<string, string>(
                        Marshal.PtrToStringUni(key, keyLength),
                        Marshal.PtrToStringUni(value, valueLength)));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(handle);
            }

            return result;
        }

        /// <summary>
        /// Quotes and escapes a value so it can stand in a distinguished name.
        /// </summary>
        public static string QuoteRDN(string value)
        {
            // Two extra characters leave room for surrounding quotes; for example "a,b" starts
            // with a buffer of 5.
            var length = value.Length + 2;
            while (true)
            {
                var buffer = new char[length];
                var error = DsQuoteRdnValueW(value.Length, value, ref length, buffer);
                if (error == ERROR_SUCCESS)
                {
                    // length now counts only the characters written, which may be fewer than the
                    // buffer holds.
                    return new string(buffer, 0, length);
                }

                if (error != ERROR_BUFFER_OVERFLOW)
                {
                    throw new Win32Exception(error);
                }
            }
        }

        /// <summary>
        /// Removes the quoting and escapes of a value taken from a distinguished name.
        /// </summary>
        public static string UnquoteRDN(string value)
        {
            // The input length is only a first guess; on overflow, length holds the size needed
            // and the next pass allocates that much.
            var length = value.Length;
            while (true)
            {
                var buffer = new char[length];
                var error = DsUnquoteRdnValueW(value.Length, value, ref length, buffer);
                if (error == ERROR_SUCCESS)
                {
                    return new string(buffer, 0, length);
                }

                if (error != ERROR_BUFFER_OVERFLOW)
                {
                    throw new Win32Exception(error);
                }
            }
        }
    }
}
