using System.Security;
using Microsoft.Win32.SafeHandles;

namespace Welmeno.CardManager.Card.Win32.CNG
{
    /// <summary>A SafeHandle class which encapsulated CNG algorithm operations.</summary>
    [SecurityCritical]
    public sealed class SafeBCryptAlgorithmHandle : SafeBCryptHandle
    {
        /// <summary>
        /// The parameterless constructor lets the interop marshaler create the handle for out
        /// parameters.
        /// </summary>
        private SafeBCryptAlgorithmHandle()
            : base(ownsHandle: true)
        {
        }

        /// <summary>When overridden in a derived class, executes the code required to free the handle.</summary>
        /// <returns>
        /// <c>true</c> if the handle is released successfully; otherwise, in the event of a catastrophic failure, <c>false</c>. In this case, it generates a
        /// releaseHandleFailed MDA Debugging Assistant.
        /// </returns>
        [SecurityCritical]
        protected override bool ReleaseHandle()
        {
            // Algorithm handles are closed with BCryptCloseAlgorithmProvider, not
            // BCryptDestroyKey. A status of 0 means success.
            return BCryptNative.BCryptCloseAlgorithmProvider(handle, 0) == 0;
        }
    }
}
