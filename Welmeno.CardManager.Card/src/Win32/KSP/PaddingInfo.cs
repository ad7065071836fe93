using System.Runtime.InteropServices;

namespace Welmeno.CardManager.Card.Win32.KSP
{
    /// <summary>
    /// BCRYPT_PKCS1_PADDING_INFO: the hash algorithm (for example "SHA256") of a PKCS #1 v1.5
    /// signature.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct BCRYPT_PKCS1_PADDING_INFO
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string AlgId;
    }

    /// <summary>
    /// BCRYPT_PSS_PADDING_INFO: the hash algorithm and salt size of a PSS signature.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct BCRYPT_PSS_PADDING_INFO
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string AlgId;

        public uint SaltSize;
    }
}
