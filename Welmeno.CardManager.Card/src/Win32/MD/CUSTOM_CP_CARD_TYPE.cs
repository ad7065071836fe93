/*
 * Card kind, user or admin; zero means the kind is unknown.
 */
namespace Welmeno.CardManager.Card.Win32.MD
{
    public enum CUSTOM_CP_CARD_TYPE : uint
    {
        CUSTOM_CP_CARD_TYPE_UNKNOWN = 0x0000,
        CUSTOM_CP_CARD_TYPE_USER = 0x2001,
        CUSTOM_CP_CARD_TYPE_ADMIN = 0x2002
    }
}
