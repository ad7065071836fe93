using System.Security;

namespace Welmeno.CardManager.Card.Win32.PCSC
{
    /// <summary>
    /// Represents error details when an <see cref="WinscardException"/> error occurs.
    /// </summary>
    public class WinscardException : Win32ExceptionEx
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WinscardException"/> class with a specified error.
        /// </summary>
        /// <param name="error">The PCSC error code.</param>
        public WinscardException(int error)
            : base(error)
        {
        }
    }
}
