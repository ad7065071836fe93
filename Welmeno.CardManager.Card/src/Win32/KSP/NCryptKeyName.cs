using System.Runtime.InteropServices;

namespace Welmeno.CardManager.Card.Win32.KSP
{
    /// <summary>
    /// NCryptKeyName structure returned by NCryptEnumKeys. Field order must match the native
    /// struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct NCryptKeyName
    {
        /// <summary>
        /// Key (container) name.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Name;

        /// <summary>
        /// Algorithm identifier, for example "RSA" or "ECDSA_P256".
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Algid;

        /// <summary>
        /// AT_KEYEXCHANGE, AT_SIGNATURE or 0 for a key that has no legacy specification.
        /// </summary>
        public uint LegacyKeySpec;

        public uint Flags;
    }
}
