/*
 * Tags telling whether a container's key is RSA or ECC; each is a distinct uint value.
 */
using System.Runtime;
using System.Runtime.ConstrainedExecution;
using System.Security;

namespace Welmeno.CardManager.Card.Win32.MD
{
    public enum CUSTOM_CARD_CONTAINER_INFO_KEY_TYPE : uint
    {
        CUSTOM_CARD_CONTAINER_INFO_KEY_TYPE_RSA = 0x10,
        CUSTOM_CARD_CONTAINER_INFO_KEY_TYPE_ECC = 0x20
    }
}
