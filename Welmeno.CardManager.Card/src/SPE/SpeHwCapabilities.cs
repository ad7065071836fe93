using System;

namespace Welmeno.CardManager.Card.SPE
{
    /// <summary>
    /// What the PIN-pad reader offers besides the PIN entry itself.
    /// </summary>
    [Flags]
    public enum SpeHwCapabilities
    {
        None = 0,
        HasDisplay = 0x1,
        Display = HasDisplay,
        /// <summary>
        /// The reader reports key presses during the entry.
        /// </summary>
        KeyPress = 0x2,
        /// <summary>
        /// The entry can be aborted from the host.
        /// </summary>
        Cancel = 0x4
    }
}
