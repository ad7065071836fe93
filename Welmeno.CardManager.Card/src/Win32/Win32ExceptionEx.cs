/*
 * Wraps a Win32 or HRESULT code with the system message plus the code, and sets HResult to that
 * raw code.
 */
using System.ComponentModel;

namespace Welmeno.CardManager.Card.Win32
{
    public class Win32ExceptionEx : Win32Exception
    {
        public Win32ExceptionEx(int error)
            : base(error, GetErrorMessage(error))
        {
            this.HResult = error;
        }

        private static string GetErrorMessage(int error)
        {
            Win32Exception win32Ex = new Win32Exception(error);
            // Negative codes print as hex, e.g. "(0x8010000B)."; others print as decimal, e.g.
            // "(2).".
            return string.Format("{0} ({1}).", win32Ex.Message, error < 0 ? ("0x" + error.ToString("X8")) : error.ToString());
        }
    }
}
