namespace Welmeno.CardManager.Card
{
    /// <summary>
    /// Result of a card operation that may ask the user for a PIN.
    /// </summary>
    public enum CardStatus
    {
        OK = 0,
        CancelByUser = 1,
        CancelByTimeout = 2
    }
}
