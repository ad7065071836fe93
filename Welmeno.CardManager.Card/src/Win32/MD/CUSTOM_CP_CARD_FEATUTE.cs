/*
 * Feature bits a card reports; members combine with |, so 0x5 is REINIT plus SESSION_PIN_SUPPORT,
 * and NONE is zero.
 */
using System;

namespace Welmeno.CardManager.Card.Win32.MD
{
    [Flags]
    public enum CUSTOM_CP_CARD_FEATUTE : uint
    {
        CUSTOM_CP_CARD_FEATUTE_NONE = 0x00000000,
        CUSTOM_CP_CARD_FEATUTE_REINIT = 0x00000001,
        CUSTOM_CP_CARD_FEATUTE_REINIT_NO_AUTHENTICATION = 0x00000002,
        CUSTOM_CP_CARD_FEATUTE_SESSION_PIN_SUPPORT = 0x00000004,
        CUSTOM_CP_CARD_FEATUTE_REINIT_DIV_CLN = 0x00000008
    }
}
