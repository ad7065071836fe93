/*
 * Key-kind numbers; KeyExchange and Signature alias the first two values, so ToString on them may
 * give either name.
 */
namespace Welmeno.CardManager.Card.Win32.KSP
{
    public enum KeySpecs : uint
    {
        AT_KEYEXCHANGE = 0x00000001,
        AT_SIGNATURE = 0x00000002,
        AT_ECDSA_P256 = 0x00000003,
        AT_ECDSA_P384 = 0x00000004,
        AT_ECDSA_P521 = 0x00000005,
        AT_ECDHE_P256 = 0x00000006,
        AT_ECDHE_P384 = 0x00000007,
        AT_ECDHE_P521 = 0x00000008,
        KeyExchange = AT_KEYEXCHANGE,
        Signature = AT_SIGNATURE
    }
}
