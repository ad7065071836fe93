namespace Welmeno.CardManager.Card.Win32.KSP
{
    /// <summary>
    /// The exception that is thrown when NCrypt method returns a negative <c>HRESULT</c>.
    /// </summary>
    public class NCryptException : Win32ExceptionEx
    {
        /// <summary>Initializes a new instance of the <see cref="NCryptException"/> class.</summary>
        /// <param name="error">Error code.</param>
        public NCryptException(int error)
            : base(error)
        {
        }
    }
}
