using System.Security;
using Microsoft.Win32.SafeHandles;

namespace Welmeno.CardManager.Card.Win32.CNG
{
    /// <summary>A SafeHandle class which encapsulated CNG key operations.</summary>
    [SecurityCritical]
    public sealed class SafeBCryptKeyHandle : SafeBCryptHandle
    {
        /// <summary>
        /// The parameterless constructor lets the interop marshaler create the handle for out
        /// parameters.
        /// </summary>
        private SafeBCryptKeyHandle()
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
            // Key handles are freed with BCryptDestroyKey. Keys should be released before the
            // algorithm handle that created them.
            return BCryptNative.BCryptDestroyKey(handle) == 0;
        }
    }
}
