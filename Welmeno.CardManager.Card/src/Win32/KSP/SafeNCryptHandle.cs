using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;

namespace Welmeno.CardManager.Card.Win32.KSP
{
    /// <summary>A SafeHandle class which encapsulated NCrypt operations.</summary>
    /// <remarks>
    /// SECURITY: Explicitly prevent the Getting and Setting of the Handle value via an inheritable attribute.
    /// </remarks>
    [SecurityCritical]
    public abstract class SafeNCryptHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>Initializes a new instance of the <see cref="SafeNCryptHandle"/> class.</summary>
        /// <param name="ownsHandle">
        /// <c>true</c> to reliably release the handle during the finalization phase; otherwise, <c>false</c> (not recommended).
        /// </param>
        protected SafeNCryptHandle(bool ownsHandle)
            : base(ownsHandle)
        {
        }

        /// <summary>When overridden in a derived class, executes the code required to free the handle.</summary>
        /// <returns>
        /// <c>true</c> if the handle is released successfully; otherwise, in the event of a catastrophic failure, <c>false</c>. In this case, it generates a
        /// releaseHandleFailed Mda Debugging Assistant.
        /// </returns>
        [SecurityCritical]
        protected override bool ReleaseHandle()
        {
            // NCryptFreeObject releases both key and provider handles. A status of 0 means
            // success.
            return NCryptNative.NCryptFreeObject(handle) == 0;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Formats the raw handle as hex, for example 0x1A2B.
            return string.Format("0x{0}", handle.ToString("X"));
        }
    }

    [SecurityCritical]
    public sealed class SafeNCryptKeyHandle : SafeNCryptHandle
    {
        /// <summary>
        /// The parameterless constructor lets the interop marshaler create the handle for out
        /// parameters.
        /// </summary>
        private SafeNCryptKeyHandle()
            : base(ownsHandle: true)
        {
        }

        /// <summary>
        /// Wraps an existing handle. If ownsHandle is false, freeing the handle is left to its
        /// other owner.
        /// </summary>
        internal SafeNCryptKeyHandle(nint h, bool ownsHandle)
            : base(ownsHandle)
        {
            this.SetHandle(h);
        }
    }

    [SecurityCritical]
    public sealed class SafeNCryptProviderHandle : SafeNCryptHandle
    {
        /// <summary>
        /// The interop marshaler creates this handle for NCryptOpenStorageProvider out parameters.
        /// </summary>
        private SafeNCryptProviderHandle()
            : base(ownsHandle: true)
        {
        }
    }
}
