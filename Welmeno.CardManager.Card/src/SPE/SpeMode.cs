namespace Welmeno.CardManager.Card.SPE
{
    /// <summary>
    /// What a PIN entry on the reader's keypad (secure PIN entry) is for.
    /// </summary>
    public enum SpeMode
    {
        Verification,
        Change,
        Unblock,
        Unlock = Unblock
    }
}
