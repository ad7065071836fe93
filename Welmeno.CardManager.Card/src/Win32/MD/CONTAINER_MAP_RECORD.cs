using System.Runtime.InteropServices;

namespace Welmeno.CardManager.Card.Win32.MD
{
    /// <summary>
    /// One record of the minidriver's "mscp/cmapfile". Field order must match the native struct;
    /// bit 1 of bFlags marks a valid container, bit 2 the default container.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct CONTAINER_MAP_RECORD
    {
        /// <summary>
        /// MAX_CONTAINER_NAME_LEN (39) characters and the terminating zero.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
        public string wszGuid;

        public byte bFlags;

        public byte bReserved;

        public ushort wSigKeySizeBits;

        public ushort wKeyExchangeKeySizeBits;
    }
}
