/*
 * Owns an HGlobal block, freed with FreeHGlobal on release, that holds a given size, a UTF-16 copy
 * of a string or a copy of a byte array; Length records the byte count.
 */
using Microsoft.Win32.SafeHandles;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;

namespace Welmeno.CardManager.Card.Win32
{
    [SecurityCritical]
    public class SafeUnmanagedMemoryHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public int Length { get; private set; }

        public SafeUnmanagedMemoryHandle(int length)
            : base(true)
        {
            // The block is allocated but not cleared.
            handle = Marshal.AllocHGlobal(length);
            Length = length;
        }

        public SafeUnmanagedMemoryHandle(string s)
            : base(true)
        {
            // A null string or array leaves the handle zero, so it is invalid, Length is 0 and
            // nothing is freed. "AB" takes (2 + 1) * 2 = 6 bytes, including the terminating null.
            if (s != null)
            {
                handle = Marshal.StringToHGlobalUni(s);
                Length = (s.Length + 1) * 2;
            }
        }

        public SafeUnmanagedMemoryHandle(byte[] b)
            : base(true)
        {
            if (b != null)
            {
                handle = Marshal.AllocHGlobal(b.Length);
                Marshal.Copy(b, 0, handle, b.Length);
                Length = b.Length;
            }
        }

        [SecurityCritical]
        protected override bool ReleaseHandle()
        {
            Marshal.FreeHGlobal(handle);
            return true;
        }
    }
}
