/*
 * Extension methods that classify a smart card by its family and decide the state of one of its
 * PINs. GetIsPinValid combines three checks: initialized, not blocked and not temporary. Each
 * check branches on the card's family, and for WinMSPS admin PINs also on whether a non-system PS
 * PIN may unblock them. Missing nullable flags default differently: an unknown IsInitialized
 * counts as initialized, while an unknown IsBlocked or IsChanged counts as false.
 */
using System.Linq;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Win32.MD;

namespace Welmeno.CardManager.Extensions
{
    public static class CardInfoExtensions
    {
        /// <summary>
        /// Only WinMSPS and PKCS15 cards are known; a null card, the Microsoft families, Tpm and
        /// any other family count as unknown.
        /// </summary>
        public static bool IsUnknownCard(this CardInfo cardInfo)
        {
            switch (cardInfo?.Family)
            {
                case CardFamily.WinMSPS:
                case CardFamily.PKCS15:
                    return false;

                case null:
                case CardFamily.Undefined:
                case CardFamily.GenericMicrosoftSeCle:
                case CardFamily.MicrosoftSeCle:
                default:
                    return true;
            }
        }

        public static bool IsTpmCard(this CardInfo cardInfo)
        {
            // A null card yields false through its null family.
            switch (cardInfo?.Family)
            {
                case CardFamily.Tpm:
                    return true;

                default:
                    return false;
            }
        }

        public static bool GetIsPinInitialized(this CardInfo cardInfo, PinInfo pinInfo)
        {
            // Unlike the two methods above, neither cardInfo nor pinInfo may be null here.
            switch (cardInfo.Family)
            {
                case CardFamily.WinMSPS:
                    if (pinInfo.Type == PinType.Admin)
                    {
                        // A blocked admin PIN that a non-system PS PIN can unblock is reported as
                        // not initialized. GetIsPinBlocked reports the same PIN as not blocked, so
                        // GetIsPinValid still returns false through this check.
                        var isAdminPinBlocked = pinInfo.IsBlocked ?? false;
                        var hasUnblockPermissionPsPin = pinInfo.UnblockPermission?
                                                            .Any(p => p.Type == PinType.Ps && !p.IsSystemAppletPin) ?? false;
                        if (isAdminPinBlocked && hasUnblockPermissionPsPin)
                        {
                            return false;
                        }
                    }

                    return pinInfo.IsInitialized ?? true;
                case CardFamily.PKCS15:
                    // Under PKCS15 a system applet PIN never counts as initialized.
                    if (cardInfo.Type == CardType.GidCard)
                    {
                        return (!(pinInfo.IsSystemAppletPin)
                                && (pinInfo.IsInitialized ?? true));
                    }
                    else
                    {
                        return (!(pinInfo.IsSystemAppletPin)
                                && (pinInfo.IsInitialized ?? true));
                    }
                case CardFamily.Tpm:
                    return pinInfo.IsInitialized ?? true;
                default:
                    return pinInfo.IsInitialized ?? true;
            }
        }

        /// <summary>
        /// For a WinMSPS admin PIN, blocked means blocked with no non-system PS PIN in its
        /// UnblockPermission list. Unknown blocked state counts as not blocked.
        /// </summary>
        public static bool GetIsPinBlocked(this CardInfo cardInfo, PinInfo pinInfo)
        {
            if (cardInfo.Family == CardFamily.WinMSPS)
            {
                if (pinInfo.Type == PinType.Admin)
                {
                    return (pinInfo.IsBlocked ?? false)
                           && !(pinInfo.UnblockPermission?
                                    .Any(p => p.Type == PinType.Ps && !p.IsSystemAppletPin) ?? false);
                }
            }

            return pinInfo.IsBlocked ?? false;
        }

        public static bool GetIsPinValid(this CardInfo cardInfo, PinInfo pinInfo)
        {
            // All three checks must pass, and their order does not change the result.
            return cardInfo.GetIsPinInitialized(pinInfo)
                   && !cardInfo.GetIsPinBlocked(pinInfo)
                   && !cardInfo.GetIsPinTemporary(pinInfo);
        }

        public static bool GetIsPinChanged(this CardInfo cardInfo, PinInfo pinInfo)
        {
            // A null IsChanged is reported as not changed; the card itself is not consulted.
            return pinInfo.IsChanged ?? false;
        }

        public static bool GetIsPinTemporary(this CardInfo cardInfo, PinInfo pinInfo)
        {
            // Temporary pin is only relevant for GID cards
            if (cardInfo.Family is CardFamily.PKCS15
                && cardInfo.Type is CardType.GidCard)
            {
                // Explicit true and false are required: a GID PIN with IsInitialized null and
                // IsChanged false counts as initialized in GetIsPinInitialized but not as
                // temporary here.
                if (!(pinInfo.IsSystemAppletPin)
                    && pinInfo.IsInitialized == true
                    && pinInfo.IsChanged == false)
                {
                    // Temporary if not SystemApplet Pin and IsInitialized = True and IsChanged = False
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return false;

        }
    }
}
