/*
 * Wraps Marshal calls that move bytes between managed arrays and unmanaged memory and that turn
 * raw buffers into GUID text or strings. Memory from CreatePointer comes from AllocHGlobal and is
 * released with DestroyPointer. Null or empty inputs give null or IntPtr.Zero instead of an
 * exception.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Welmeno.CardManager.Services.Diagnostics
{
    public class PointerUtil
    {
        // -- Public --
        public static byte[] GetBytes(IntPtr pointer, uint pointerLength)
        {
            // Copies pointerLength bytes out of unmanaged memory, so the caller must guarantee
            // that many readable bytes at the pointer.
            if (IntPtr.Zero.Equals(pointer) || pointerLength <= 0) return null;

            var array = new byte[pointerLength];
            Marshal.Copy(pointer, array, 0, (int)pointerLength);
            return array;
        }

        public static int GetSize(System.Byte[] data)
        {
            if (data != null && data.Length > 0) return data.Length;
            return 0;
        }

        public static int GetSize<T>()
        {
            return Marshal.SizeOf<T>();
        }

        public static IntPtr CreatePointer(int size)
        {
            return Marshal.AllocHGlobal(size);
        }

        /// <summary>
        /// Empty data gives IntPtr.Zero, which DestroyPointer ignores, so a create and destroy pair
        /// needs no extra check.
        /// </summary>
        public static IntPtr CreatePointer(byte[] data)
        {
            if (data == null || data.Length <= 0) return IntPtr.Zero;

            var pointer = CreatePointer(GetSize(data));
            Marshal.Copy(data, 0, pointer, data.Length);
            return pointer;
        }

        public static void DestroyPointer(IntPtr pointer)
        {
            if (IntPtr.Zero.Equals(pointer)) return;

            Marshal.FreeHGlobal(pointer);
            pointer = IntPtr.Zero;
        }

        // -- Public - Csp --
        public static int GetLastWin32Error()
        {
            return Marshal.GetLastWin32Error();
        }

        public static Win32Exception GetWin32Exception(int lastWin32Error)
        {
            return new Win32Exception(lastWin32Error);
        }

        // -- Public - Ncrypt --
        public static string GetGuid(byte[] buffer)
        {
            // Trailing zero bytes are trimmed and the rest is parsed as a GUID, which needs
            // exactly 16 bytes. A 20-byte buffer with 4 trailing zeros parses; any other length
            // throws, and the whole buffer is then decoded as UTF-16 text.
            if (buffer == null || buffer.Length <= 0) return null;

            string text = null;
            try
            {
                text = new Guid(GetBytes(buffer)).ToString();
            }
            catch
            {
                text = GetStringByEnc(buffer);
            }
            return text;
        }

        public static string[] GetStringArray(byte[] buffer)
        {
            if (buffer == null || buffer.Length <= 0) return null;

            // Treats the buffer as UTF-16 text holding NUL-separated strings, so "A\0B\0\0" yields
            // A and B. Characters outside printable ASCII (space to tilde) are stripped, and
            // entries left blank are dropped.
            var regExp = new Regex("[^ -~]+");
            return GetStringByEnc(buffer)?
                .Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries)?
                .Select(x => regExp.Replace(x, string.Empty))?
                .Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
        }

        // -- Private --
        private static byte[] GetBytes(byte[] buffer)
        {
            if (buffer == null || buffer.Length <= 0) return null;

            // FindLastIndex gives -1 for an all-zero buffer, so index becomes 0 and an empty array
            // is returned.
            var index = Array.FindLastIndex(buffer, b => b != 0) + 1;
            return index <= buffer.Length ? buffer.Take(index).ToArray() : buffer;
        }

        public static string GetStringByEnc(byte[] buffer)
        {
            if (buffer == null || buffer.Length <= 0) return null;
            return Encoding.Unicode.GetString(buffer);
        }

        public static string GetStringByPtr(byte[] buffer)
        {
            if (buffer == null || buffer.Length <= 0) return null;

            // Pinning stops the GC from moving the array while its address is in use; Free in
            // finally releases the pin even if reading throws.
            var gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return GetStringByPtr(gcHandle.AddrOfPinnedObject());
            }
            finally
            {
                gcHandle.Free();
            }
        }

        public static string GetStringByPtr(IntPtr pointer)
        {
            // PtrToStringAuto reads up to the first null character, using UTF-16 on Windows, so
            // the memory must contain a terminator.
            return Marshal.PtrToStringAuto(pointer);
        }
    }
}
