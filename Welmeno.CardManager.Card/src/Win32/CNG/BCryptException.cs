namespace Welmeno.CardManager.Card.Win32.CNG
{
    /// <summary>
    /// The exception that is thrown when BCrypt method returns a negative <c>HRESULT</c>.
    /// </summary>
    public class BCryptException : Win32ExceptionEx
    {
        /// <summary>Initializes a new instance of the <see cref="BCryptException"/> class.</summary>
        /// <param name="error">Error code.</param>
        public BCryptException(int error)
            : base(error)
        {
        }
    }
}
