/*
 * Copies a SecureString into an ordinary managed string by way of unmanaged Unicode memory. The
 * finally block zeroes and frees that buffer even when the copy throws.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Welmeno.CardManager.Extensions
{
    public static class SecureStringExtensions
    {
        public static string ConvertToString(this SecureString securePassword)
        {
            Guard.ThrowIfNull(securePassword, nameof(securePassword));
            var ptr = IntPtr.Zero;
            try
            {
                ptr = Marshal.SecureStringToGlobalAllocUnicode(securePassword);
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }
    }
}
