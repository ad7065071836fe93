/*
 * Holds a card's Answer-To-Reset bytes both as a space-separated hex string and as a private copy
 * of the raw array.
 */
using System;

namespace Welmeno.CardManager.Card.Info
{
    /// <summary>
    /// Repräsentiert das Answer-To-Reset des Kartenchips.
    /// </summary>
    public class ATR
    {
        public ATR(byte[] atr)
        {
            // A null or zero-length array is rejected with ArgumentNullException in both cases.
            if (atr == null || atr.Length == 0)
                throw new ArgumentNullException("atr");

            // BitConverter yields "3B-8F" for bytes 0x3B, 0x8F, and the replace turns it into "3B
            // 8F".
            Value = BitConverter.ToString(atr).Replace('-', ' ').ToUpperInvariant();
            // The array is cloned, so later writes to the caller's array do not change RawValue.
            RawValue = (byte[])atr.Clone();
        }

        public string Value { get; private set; }

        public byte[] RawValue { get; private set; }

        public override string ToString()
        {
            return Value;
        }
    }
}
