/*
 * Describes one PIN on a card, including its identity, type, retry counters, length limits and
 * state flags. It also lists which other PinInfo objects may change or unblock it. The record is
 * linked to the owning CardInfo, and its values are filled in from inside the assembly.
 */
using System;
using System.Collections.Generic;
using Welmeno.CardManager.Card.Win32.MD;

namespace Welmeno.CardManager.Card.Info
{
    public class PinInfo
    {
        internal PinInfo(CardInfo cardInfo)
        {
            // A PIN record must belong to a card, and a null card throws ArgumentNullException.
            if (cardInfo == null)
            {
                throw new ArgumentNullException("cardInfo");
            }

            this.Card = cardInfo;
            // Both permission lists start empty and hold references to other PinInfo objects of
            // the same card, not copies.
            ChangePermission = new List<PinInfo>();
            UnblockPermission = new List<PinInfo>();
        }

        /// <summary>
        /// Indicates that the PIN is used as a system applet PIN.
        /// </summary>
        public bool IsSystemAppletPin => Id.IsSystemAppletRole();

        public PIN_ID Id { get; internal set; }
        public PinType Type { get; internal set; }
        public PinName Name { get; internal set; }
        public List<PinInfo> ChangePermission { get; internal set; }
        public List<PinInfo> UnblockPermission { get; internal set; }
        /// <summary>
        /// The try counters, state flags and length limits are nullable, so they stay null until a
        /// value is assigned.
        /// </summary>
        public int? TryLimit { get; internal set; }
        public int? MaxTryLimit { get; internal set; }
        public int? SetMaxTryLimit { get; internal set; }
        public bool? IsInitialized { get; internal set; }
        public bool? IsChanged { get; internal set; }
        public bool? IsBlocked { get; internal set; }
        public int? MinPinLength { get; internal set; }
        public int? MaxPinLength { get; internal set; }

        internal CardInfo Card { get; private set; }

        public override string ToString()
        {
            // Both Name and Id are formatted with their default ToString, in the form "Name (Id)".
            return string.Format("{0} ({1})", Name, Id);
        }
    }
}
