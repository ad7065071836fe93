using System;

namespace Welmeno.CardManager.Card.Info
{
    /// <summary>
    /// Card families. Used also as a filter of supported families, where <see cref="Unknown"/>
    /// means no filter.
    /// </summary>
    [Flags]
    public enum CardFamily
    {
        Unknown = 0,
        Eop = 0x1,
        ProIdPlus = 0x2,
        MsVirtualCard = 0x4,
        MsWindowsHello = 0x8,
        GenericMicrosoftSeCle = 0x40,
        MicrosoftSeCle = 0x80,
        Tpm = 0x100,
        NGDI = 0x200,
        Turing = 0x400,
        OTP = 0x1000,
        PIV = 0x2000,
        CAC = 0x4000,
        GemalotoCPX = 0x8000,
        GemaltoDotNET = 0x10000,

        // The callers' other names for the families above; each is the same value. ToString() of
        // a value with several names returns the one the runtime's binary search over its sorted
        // names hits first; this order makes that the name above.
        macOs = ProIdPlus,
        PKCS15 = Eop,
        EopV2 = Eop,
        Undefined = Unknown,
        WinMSPS = ProIdPlus,
        ProId = ProIdPlus,
        EOP = Eop,
        EpassportFolder = Eop,
    }
}
