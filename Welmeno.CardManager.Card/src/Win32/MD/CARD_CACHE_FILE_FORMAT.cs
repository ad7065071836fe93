/*
 * Cache file header laid out in sequence: bytes at offsets 0 and 1, 16-bit counters at 2 and 4,
 * six bytes in total.
 */
using System.Runtime.InteropServices;

namespace Welmeno.CardManager.Card.Win32.MD
{
    [StructLayout(LayoutKind.Sequential)]
    public struct CARD_CACHE_FILE_FORMAT
    {
        public byte bVersion;
        public byte bPinsFreshness;
        public System.UInt16 wContainersFreshness;
        public System.UInt16 wFilesFreshness;
    }
}
