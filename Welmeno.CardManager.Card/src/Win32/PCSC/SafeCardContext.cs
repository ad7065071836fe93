using System;
using System.Security;
using Microsoft.Win32.SafeHandles;

namespace Welmeno.CardManager.Card.Win32.PCSC
{
    /// <summary>
    /// Represents a SCard context handle. Wraps the <b>SCARDCONTEXT</b> structure.
    /// </summary>
    [SecurityCritical]
    public sealed class SafeCardContext : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Instances are made only by the marshaller when a native call returns a context.
        /// </summary>
        private SafeCardContext()
            : base(true)
        {
        }

        #region Overridden members

        /// <summary>
        /// Invoked by the system to release the handle.
        /// </summary>
        [SecurityCritical]
        protected override bool ReleaseHandle()
        {
            // A release that returns anything but success counts as failed.
            return WinscardNative.SCardReleaseContext(handle) == WinscardError.SCARD_S_SUCCESS;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            return String.Format("0x{0}", handle.ToString("X"));
        }
        #endregion
    }
}
