namespace Welmeno.CardManager.Card.SPE
{
    /// <summary>
    /// Receives the events of a PIN entry on the reader's keypad.
    /// </summary>
    public delegate void SpeEventDelegate(SpeEventBase speEvent);

    /// <summary>
    /// Asks the running PIN entry on the reader to abort.
    /// </summary>
    public delegate void SpeCancelRequestDelegate();
}
