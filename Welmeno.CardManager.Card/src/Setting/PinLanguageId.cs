namespace Welmeno.CardManager.Card.Setting
{
    /// <summary>
    /// Language of the PIN prompts the card library shows or sends to a PIN-pad reader.
    /// </summary>
    public enum PinLanguageId
    {
        /// <summary>
        /// The current Windows language.
        /// </summary>
        DefaultWindows,
        Czech,
        CyrillicSerbian
    }
}
