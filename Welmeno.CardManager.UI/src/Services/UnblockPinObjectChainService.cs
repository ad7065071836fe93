using System.Linq;
using Castle.Core.Logging;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Extensions;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Chooses which PIN object to offer for unblocking once a given PIN object is valid again;
    /// returns null when nothing further needs unblocking.
    /// </summary>
    public class UnblockPinObjectChainService : IUnblockPinObjectChainService
    {
        /// <inheritdoc />
        public ILogger Logger { get; set; }

        public UnblockPinObjectChainService()
        {
            // Keeps Logger non-null until a container injects a real logger.
            Logger = NullLogger.Instance;
        }

        /// <inheritdoc />
        public PinInfo GetNextPinInfoToUnblock(CardInfo card, PinInfo pinObject)
        {
            Guard.ThrowIfNull(card, nameof(card));
            Guard.ThrowIfNull(pinObject, nameof(pinObject));

            // unblock target pin object isn't valid, no next PIN object can be unblocked
            if (!card.GetIsPinValid(pinObject))
            {
                // An invalid starting object cannot unblock anything, so the chain stops here
                // rather than proposing a next target.
                return null;
            }

            // A valid PUK checks PIN before QPIN, so an invalid PIN is always offered first and
            // QPIN only when PIN is valid or absent.
            if (pinObject.Type == PinType.PUK)
            {
                // PUK is valid, unblock PIN object if it isn't valid
                var pinInfo = card?.Pins?.FirstOrDefault(p => p.Type == PinType.PIN);
                if (pinInfo != null && !card.GetIsPinValid(pinInfo))
                {
                    return pinInfo;
                }

                // PUK is valid, unblock QPIN object if it isn't valid
                var qPinInfo = card?.Pins?.FirstOrDefault(p => p.Type == PinType.QPIN);
                if (qPinInfo != null && !card.GetIsPinValid(qPinInfo))
                {
                    return qPinInfo;
                }
            }
            else if (pinObject.Type == PinType.PIN)
            {
                // PIN is valid, unblock QPIN object if it isn't valid
                var qPinInfo = card?.Pins?.FirstOrDefault(p => p.Type == PinType.QPIN);
                if (qPinInfo != null && !card.GetIsPinValid(qPinInfo))
                {
                    return qPinInfo;
                }
            }
            else if (pinObject.Type == PinType.QPIN)
            {
                // QPIN is valid, unblock PIN object if it isn't valid
                var pinInfo = card?.Pins?.FirstOrDefault(p => p.Type == PinType.PIN);
                if (pinInfo != null && !card.GetIsPinValid(pinInfo))
                {
                    return pinInfo;
                }
            }

            // Also reached for any other pin type, or when the matching counterpart is missing or
            // already valid.
            return null;
        }
    }
}
