using System;

namespace Welmeno.CardManager.Card
{
    /// <summary>
    /// Operations a card supports, as reported by <see cref="ICardLowLevelService"/>.
    /// </summary>
    [Flags]
    public enum CardOperations
    {
        None = 0,
        PinInit = 0x001,
        PinVerify = 0x002,
        PinChange = 0x004,
        PinUnblock = 0x008,
        ChallengeRequest = 0x010,
        PinUnblockAdminResponse = 0x020,
        RecycleAdminResponse = 0x040,
        RecycleNoAuth = 0x080,
        SetupDevice = 0x100,
        AddDevice = 0x200,
        ClearContent = 0x400
    }
}
