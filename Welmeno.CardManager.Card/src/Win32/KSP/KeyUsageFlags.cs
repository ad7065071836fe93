/*
 * Key usage bits: the first three are single bits combined with |, and NCRYPT_ALLOW_ALL_USAGES
 * contains each of them.
 */
namespace Welmeno.CardManager.Card.Win32.KSP
{
    public enum KeyUsageFlags : uint
    {
        NCRYPT_ALLOW_DECRYPT_FLAG = 0x00000001,
        NCRYPT_ALLOW_SIGNING_FLAG = 0x00000002,
        NCRYPT_ALLOW_KEY_AGREEMENT_FLAG = 0x00000004,

        NCRYPT_ALLOW_ALL_USAGES = 0xffffff,

        KEY_USAGE_SIGNING = NCRYPT_ALLOW_SIGNING_FLAG,
        KEY_USAGE_ALL = NCRYPT_ALLOW_ALL_USAGES,
    }
}
