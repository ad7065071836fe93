/*
 * Free-space record read through the Free Space property; four uint fields make it 16 bytes.
 */
using System.Runtime.InteropServices;

namespace Welmeno.CardManager.Card.Win32.MD
{
    [StructLayout(LayoutKind.Sequential)]
    public struct CARD_FREE_SPACE_INFO
    {
        public uint dwVersion;
        public uint dwBytesAvailable;
        public uint dwKeyContainersAvailable;
        public uint dwMaxKeyContainers;
    }
}
