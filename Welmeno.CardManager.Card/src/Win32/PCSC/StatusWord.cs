using System;
using System.Security;

namespace Welmeno.CardManager.Card.Win32.PCSC
{
    /// <summary>
    /// Represents a PCSC status word. Wraps the <b>WORD</b> structure.
    /// </summary>
    public struct StatusWord
    {
        private ushort _sw;

        // constants
        public const ushort SW_OK = 0x9000;
        /// <summary>
        /// Values with SW1 0x64 are status words from the PIN pad itself rather than the card.
        /// </summary>
        public const ushort SW_WRONG_PIN = 0x63c0;
        public const ushort SW_PIN_BLOCKED = 0x6983;
        public const ushort SW_SPE_TIMEOUT = 0x6400;
        public const ushort SW_SPE_CANCEL_BY_USER = 0x6401;
        public const ushort SW_SPE_ENTRIES_NOT_MATCH = 0x6402;
        public const ushort SW_SPE_ENTRY_TOO_SHORT_OR_LONG = 0x6403;
        public const ushort SW_SPE_CANCEL_BY_APP = 0x6480;
        public const ushort SW_SPE_INVALID_PARAMETER = 0x6B80;
        // Names the SPE providers and the SSCD applet use for the values above.
        public const ushort SW_SUCCESS = SW_OK;
        public const ushort SW_SPE_CANCEL = SW_SPE_CANCEL_BY_USER;
        public const ushort SW_SPE_NOT_MATCH = SW_SPE_ENTRIES_NOT_MATCH;
        public const ushort SW_Change_PIN_NO_MATCH = SW_SPE_ENTRIES_NOT_MATCH;
        public const ushort SW_SPE_VALIDATION_BOUNDARY = SW_SPE_ENTRY_TOO_SHORT_OR_LONG;
        public const ushort SW_Change_PIN_TOO_SHORT_OR_LONG = SW_SPE_ENTRY_TOO_SHORT_OR_LONG;
        /// <summary>
        /// 63Cx: the PIN was wrong and x tries remain; the mask keeps SW1 and the high nibble of SW2.
        /// </summary>
        public const ushort SW_Check_PIN_VERIFICATION_NOT_SUCCESSFUL = SW_WRONG_PIN;
        public const ushort SW_Check_PIN_VERIFICATION_NOT_SUCCESSFUL_MASK = 0xFFF0;
        public const ushort SW_REMAINING_COUNTER = 0x000F;

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusWord" /> struct.
        /// </summary>
        public StatusWord(ushort sw)
        {
            _sw = sw;
        }


        /// <summary>
        /// Gets the SW1.
        /// </summary>
        public byte SW1
        {
            get
            {
                // High byte, e.g. 0x63 for 0x63C0.
                return (byte)(_sw >> 8);
            }
        }


        /// <summary>
        /// Gets the SW2.
        /// </summary>
        public byte SW2
        {
            get
            {
                // Low byte; the cast drops the high byte, e.g. 0xC0 for 0x63C0.
                return (byte)_sw;
            }
        }


        #region Operators

        /// <summary>
        /// Performs an implicit conversion from <see cref="System.UInt16"/> to <see cref="StatusWord"/>.
        /// </summary>
        public static implicit operator StatusWord(ushort sw)
        {
            return new StatusWord(sw);
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="StatusWord"/> to <see cref="System.UInt16"/>.
        /// </summary>
        public static implicit operator ushort(StatusWord sw)
        {
            return sw._sw;
        }
        #endregion

        #region Overridden members

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            return String.Format("0x{0:X4}", _sw);
        }
        #endregion
    }
}
