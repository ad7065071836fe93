namespace Welmeno.CardManager.Card
{
    /// <summary>
    /// Smart card error codes (winerror.h) the low-level service raises.
    /// </summary>
    public enum CardCommunicationStatus : int
    {
        SCARD_W_WRONG_CHV = unchecked((int)0x8010006B),
        SCARD_W_CHV_BLOCKED = unchecked((int)0x8010006C),
        SCARD_W_CANCELLED_BY_USER = unchecked((int)0x8010006E)
    }
}
