/*
 * Card capability record; each bool marshals as a 4-byte Win32 BOOL, so the struct is 12 bytes.
 */
using System.Runtime.InteropServices;

namespace Welmeno.CardManager.Card.Win32.MD
{
    [StructLayout(LayoutKind.Sequential)]
    public struct CARD_CAPABILITIES
    {
        public uint dwVersion;

        [MarshalAs(UnmanagedType.Bool)]
        public bool fCertificateCompression;

        [MarshalAs(UnmanagedType.Bool)]
        public bool fKeyGen;
    }
}
