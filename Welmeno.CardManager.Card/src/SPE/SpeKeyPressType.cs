namespace Welmeno.CardManager.Card.SPE
{
    /// <summary>
    /// Key codes a PIN-pad reader reports for GET_KEY_PRESSED (PC/SC part 10). The callers' other
    /// names for a key are aliases of the same code.
    /// </summary>
    public enum SpeKeyPressType : byte
    {
        /// <summary>
        /// No key pressed since the last query.
        /// </summary>
        Null = 0x00,

        /// <summary>
        /// A digit was entered ('+').
        /// </summary>
        UpperCaseKey = 0x2B,
        KeyDigit = UpperCaseKey,

        /// <summary>
        /// The last digit was deleted.
        /// </summary>
        ClearKey = 0x08,
        KeyBack = ClearKey,

        /// <summary>
        /// The whole entry was cleared.
        /// </summary>
        BackspaceKey = 0x0A,
        KeyClear = BackspaceKey,

        /// <summary>
        /// The entry was confirmed (Enter / OK); the next entry starts.
        /// </summary>
        ValidKey = 0x0D,
        KeyEnter = ValidKey,
        NextEntry = ValidKey
    }
}
