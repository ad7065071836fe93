using System;
using System.Security;
using Microsoft.Win32.SafeHandles;

namespace Welmeno.CardManager.Card.Win32.PCSC
{
    /// <summary>
    /// Represents a SCard handle. Wraps the <b>SCARDHANDLE</b> structure.
    /// </summary>
    [SecurityCritical]
    public sealed class SafeCardHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Gets or sets the action to be taken on reset.
        /// </summary>
        public CardDisposition DisconnectDisposition
        {
            get;
            set;
        }

        /// <summary>
        /// Created only by the marshaller; the card is left as is on disconnect unless
        /// DisconnectDisposition is changed before release.
        /// </summary>
        private SafeCardHandle()
            : base(true)
        {
            DisconnectDisposition = CardDisposition.SCARD_LEAVE_CARD;
        }

        #region Overridden members

        /// <summary>
        /// Invoked by the system to release the handle.
        /// </summary>
        [SecurityCritical]
        protected override bool ReleaseHandle()
        {
            // Uses whatever DisconnectDisposition holds at release time.
            return WinscardNative.SCardDisconnect(handle, DisconnectDisposition) == WinscardError.SCARD_S_SUCCESS;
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
