/*
 * State of one PIN: identity, purpose, type, retry limits and counters, length bounds, and change
 * and initialization status.
 */
using System.Runtime.InteropServices;

namespace Welmeno.CardManager.Card.Win32.MD
{
    public struct CUSTOM_PIN_INFO
    {
        public uint Version;
        public PIN_ID PinId;
        public SECRET_PURPOSE PinPurpose;
        public SECRET_TYPE PinType;
        public uint SetMaxTryLimit;
        public uint MaxTryLimit;
        public uint TryLimit;
        public uint UsageCounter;
        public uint UnblockMethod;
        public uint MinPinLength;
        public uint MaxPinLength;
        /// <summary>
        /// Marshaled as 4-byte Win32 BOOL values, not one-byte bools.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool IsChanged;
        [MarshalAs(UnmanagedType.Bool)]
        public bool IsInitialized;
    }
}
