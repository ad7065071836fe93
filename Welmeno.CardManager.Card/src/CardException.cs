using System;

namespace Welmeno.CardManager.Card
{
    /// <summary>
    /// A service error exception.
    /// </summary>
    public class CardException : ApplicationException
    {
        /// <summary>
        /// Gets the error reason.
        /// </summary>
        /// <value>
        /// <see cref="CardExceptionReason"/>.
        /// </value>
        public CardExceptionReason Reason { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CardException"/> class with a specified error reason.
        /// </summary>
        /// <param name="reason"><see cref="CardExceptionReason"/>.</param>
        public CardException(CardExceptionReason reason)
            : base(FormatErrorMessage(reason))
        {
            // Reason is set only here and in the other constructor, so it never changes after
            // construction.
            Reason = reason;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CardException"/> class with a specified error reason
        /// and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="reason"><see cref="CardExceptionReason"/>.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
        public CardException(CardExceptionReason reason, Exception innerException)
            : base(FormatErrorMessage(reason), innerException)
        {
            Reason = reason;
        }

        /// <summary>
        /// Builds the message once, from the reason alone, so both constructors report the same
        /// text and callers can still branch on Reason instead of parsing the message.
        /// </summary>
        private static string FormatErrorMessage(CardExceptionReason reason)
        {
            return string.Format("Card operation failed (reason: {0}).", reason);
        }
    }
}
