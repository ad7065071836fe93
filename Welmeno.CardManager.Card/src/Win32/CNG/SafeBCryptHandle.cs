using System.Security;
using Microsoft.Win32.SafeHandles;

namespace Welmeno.CardManager.Card.Win32.CNG
{
    /// <summary>A SafeHandle class which encapsulated CNG operations.</summary>
    /// <remarks>
    /// SECURITY: Explicitly prevent the Getting and Setting of the Handle value via an inheritable attribute.
    /// </remarks>
    [SecurityCritical]
    public abstract class SafeBCryptHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>Initializes a new instance of the <see cref="SafeBCryptHandle"/> class.</summary>
        /// <param name="ownsHandle">
        /// <c>true</c> to reliably release the handle during the finalization phase; otherwise, <c>false</c> (not recommended).
        /// </param>
        protected SafeBCryptHandle(bool ownsHandle)
            : base(ownsHandle)
        {
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Formats the raw handle as hex, for example 0x1A2B.
            return string.Format("0x{0}", handle.ToString("X"));
        }
    }
}
