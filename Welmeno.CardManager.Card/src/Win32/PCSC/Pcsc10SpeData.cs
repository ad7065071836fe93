/*
 * Mutable holder of the byte settings, a two-byte language id and the command APDU for a PIN entry
 * request. It does no validation or packing itself, and every property stays zero or null until
 * set.
 */
namespace Welmeno.CardManager.Card.Win32.PCSC
{
    internal class Pcsc10SpeData
    {
        public byte TimeOut { get; set; }
        public byte TimeOut2 { get; set; }
        public byte FormatString { get; set; }
        public byte PINBlockString { get; set; }
        public byte PINLengthFormat { get; set; }
        public byte InsertionOffsetOld { get; set; }
        public byte InsertionOffsetNew { get; set; }
        public byte PINMinExtraDigit { get; set; }
        public byte PINMaxExtraDigit { get; set; }
        public byte ConfirmPIN { get; set; }
        public byte EntryValidationCondition { get; set; }
        public byte NumberMessage { get; set; }
        public ushort LangId { get; set; }
        public byte MsgIndex1 { get; set; }
        public byte MsgIndex2 { get; set; }
        public byte MsgIndex3 { get; set; }
        /// <summary>
        /// Stores the array reference as given.
        /// </summary>
        public byte[] Apdu { get; set; }
    }
}
