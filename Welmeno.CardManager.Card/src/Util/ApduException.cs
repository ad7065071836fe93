using System;

namespace Welmeno.CardManager.Card.Util
{
    /// <summary>
    /// The exception that is thrown when <see cref="ApduTransmit(System.ReadOnlySpan{byte})"/> returns a non-success status word.
    /// </summary>
    public class ApduException : ApplicationException
    {
        /// <summary>Initializes a new instance of the <see cref="ApduException"/> class.</summary>
        /// <param name="sw">The non-success status word.</param>
        public ApduException(ushort sw)
            : base($"Unexpected card response (SW: 0x{sw:X4}).")
        {
        }
    }
}
