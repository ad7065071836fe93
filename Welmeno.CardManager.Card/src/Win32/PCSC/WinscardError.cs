namespace Welmeno.CardManager.Card.Win32.PCSC
{
    /// <summary>
    /// PC/SC return codes (winerror.h) the WinSCard wrappers test for.
    /// </summary>
    public static class WinscardError
    {
        public const int SCARD_S_SUCCESS = 0;
        /// <summary>
        /// An unexpected card error has occurred.
        /// </summary>
        public const int SCARD_E_UNEXPECTED = unchecked((int)0x8010001F);
        /// <summary>
        /// Cannot find a smart card reader.
        /// </summary>
        public const int SCARD_E_NO_READERS_AVAILABLE = unchecked((int)0x8010002E);
    }
}
