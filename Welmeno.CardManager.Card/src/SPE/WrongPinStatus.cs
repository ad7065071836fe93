namespace Welmeno.CardManager.Card.SPE
{
    /// <summary>
    /// Why a PIN entry on the reader restarts. The callers' other names are aliases of the same
    /// value.
    /// </summary>
    public enum WrongPinStatus
    {
        IncorrectEntry,
        InvalidPin = IncorrectEntry,
        EntriesNotMatch,
        NotMatch = EntriesNotMatch,
        EntryTooShortOrLong,
        Invalid = EntryTooShortOrLong
    }
}
