/*
 * Exception for a card missing from the reader; it keeps the card's serial number and builds its
 * message from it. Both constructors use the same message formatting.
 */
using System;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Thrown when the card is not present in the reader.
    /// </summary>
    public class CardNotPresentException : ApplicationException
    {
        public string CardSerialNumber { get; }

        public CardNotPresentException(string cardSerialNumber)
            : base(FormatErrorMessage(cardSerialNumber))
        {
            CardSerialNumber = cardSerialNumber;
        }

        public CardNotPresentException(string cardSerialNumber, Exception innerException)
            : base(FormatErrorMessage(cardSerialNumber), innerException)
        {
            CardSerialNumber = cardSerialNumber;
        }

        private static string FormatErrorMessage(string cardSerialNumber)
        {
            var format = "Card is not present!";
            // A null or empty serial gives only the base text. For example, serial "1234" gives
            // "Card is not present! (cardSerialNumber:1234)".
            if (!string.IsNullOrEmpty(cardSerialNumber))
            {
                format += " (cardSerialNumber:" + cardSerialNumber + ")";
            }
            return format;
        }
    }
}
