namespace Welmeno.CardManager.Card
{
    /// <summary>
    /// Options of a remote unblock. The value is the try limit handed to the card, where
    /// <see cref="NONE"/> (0) keeps the PIN's current limit.
    /// </summary>
    public enum UnblockFlag
    {
        NONE = 0
    }
}
