/*
 * Reader kind, plain PC/SC or PIN pad; zero means unknown.
 */
namespace Welmeno.CardManager.Card.Win32.MD
{
    public enum CUSTOM_CP_READER_TYPE : uint
    {
        CUSTOM_CP_READER_TYPE_UNKNOWN = 0,
        CUSTOM_CP_READER_TYPE_PCSC = 0x1001,
        CUSTOM_CP_READER_TYPE_PINPAD = 0x1002
    }
}
