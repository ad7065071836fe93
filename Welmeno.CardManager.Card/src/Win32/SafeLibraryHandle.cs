/*
 * Owns a loaded module handle: zero and -1 count as invalid, and release calls FreeLibrary. The
 * private constructor leaves creation to P/Invoke marshaling of native results.
 */
using Microsoft.Win32.SafeHandles;
using System.Security;

namespace Welmeno.CardManager.Card.Win32
{
    [SecurityCritical]
    public class SafeLibraryHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeLibraryHandle()
            : base(true)
        {
        }

        [SecurityCritical]
        protected override bool ReleaseHandle()
        {
            return Win32Native.FreeLibrary(handle);
        }

        public override string ToString()
        {
            return string.Format("0x{0}", handle.ToString("X"));
        }
    }
}
