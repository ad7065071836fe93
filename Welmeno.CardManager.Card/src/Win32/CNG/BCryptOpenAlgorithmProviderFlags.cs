/*
 * Bit flags combinable with OR; the values follow bcrypt.h and the uint base matches the native
 * DWORD, so they pass unchanged.
 */
using System;

namespace Welmeno.CardManager.Card.Win32.CNG
{
    /// <summary>
    /// dwFlags of BCryptOpenAlgorithmProvider (bcrypt.h).
    /// </summary>
    [Flags]
    public enum BCryptOpenAlgorithmProviderFlags : uint
    {
        None = 0x00000000,
        BCRYPT_PROV_DISPATCH = 0x00000001,
        BCRYPT_ALG_HANDLE_HMAC_FLAG = 0x00000008,
        BCRYPT_HASH_REUSABLE_FLAG = 0x00000020,
    }
}
