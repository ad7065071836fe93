namespace Welmeno.CardManager.Card.Win32.MD
{
    /// <summary>
    /// The exception that is thrown when a Microsoft Windows minidriver method returns a negative <c>HRESULT</c>.
    /// </summary>
    /// <remarks>
    /// See the <c>winerror.h</c> header for possible MD/CSP error codes.
    /// </remarks>
    public class MinidriverException : Win32ExceptionEx
    {
        /// <summary>Initializes a new instance of the <see cref="MinidriverException"/> class.</summary>
        /// <param name="error">Error code.</param>
        public MinidriverException(int error)
            : base(error)
        {
        }
    }
}
