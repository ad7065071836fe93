namespace Welmeno.CardManager.Card.Win32.PCSC
{
    /// <summary>
    /// ISO/IEC 7816-4 values.
    /// </summary>
    public static class Iso7816
    {
        /// <summary>
        /// Status words (SW1 SW2) of a card response.
        /// </summary>
        public enum StatusWords : ushort
        {
            /// <summary>
            /// 9000: normal processing.
            /// </summary>
            SW_SUCCESS = 0x9000,

            /// <summary>
            /// 63Cx: verification failed, x tries remain. Compare with (sw &amp; 0xFFF0).
            /// </summary>
            SW_VERIFY_FAIL_MASK = 0x63C0,
        }
    }
}
