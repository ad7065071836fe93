/*
 * Decides which PIN actions may be offered for a PIN on a card. Three static tables, built once
 * when the type is first used, map PIN types to permitted actions for EopV2 cards, ProId cards and
 * unknown cards. GetAllowedPinActions chooses a table by card kind and returns that table's entry
 * only if GetPinObjectInfo finds a PIN of that type on the card.
 */
using System.Linq;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Extensions;
using Welmeno.Castle.Extensions.Aspects;

namespace Welmeno.CardManager.Services;

[LoggingAspect]
public class PinTypeActionsProvider : IPinTypeActionsProvider
{
    /// <summary>
    /// Every caller receives the same sequence instance stored in these tables, not a new copy.
    /// </summary>
    private static readonly IDictionary<PinType, IEnumerable<PinAction>> AllowedEopV2PinActions = InitializeEopV2AllowedPinTypeActions();
    private static readonly IDictionary<PinType, IEnumerable<PinAction>> AllowedProIdPinActions = InitializeProIdAllowedPinTypeActions();
    private static readonly IDictionary<PinType, IEnumerable<PinAction>> AllowedUnknownCardPinActions = InitializeUnknownCardAllowedPinTypeActions();

    /// <summary>
    /// Lists the same entries as the ProId table except PersonNumberPin, so on an unknown card a
    /// PersonNumberPin gets no actions.
    /// </summary>
    private static IDictionary<PinType, IEnumerable<PinAction>> InitializeUnknownCardAllowedPinTypeActions()
    {
        return new Dictionary<PinType, IEnumerable<PinAction>>
        {
            { PinType.UserPin, [PinAction.Initialize, PinAction.Unblock, PinAction.Change] },
            { PinType.SecurePin, [PinAction.Initialize, PinAction.Unblock, PinAction.Change] },
            { PinType.AdminPin, [PinAction.Change] },
        };
    }
    private static IDictionary<PinType, IEnumerable<PinAction>> InitializeProIdAllowedPinTypeActions()
    {
        return new Dictionary<PinType, IEnumerable<PinAction>>
        {
            { PinType.UserPin, [PinAction.Initialize, PinAction.Unblock, PinAction.Change] },
            { PinType.PersonNumberPin, [PinAction.Initialize, PinAction.Unblock, PinAction.Change] },
            { PinType.SecurePin, [PinAction.Initialize, PinAction.Unblock, PinAction.Change] },
            { PinType.AdminPin, [PinAction.Change] },
        };
    }
    /// <summary>
    /// No EopV2 entry includes Initialize, and AdminPin has no entry here. An EopV2 AdminPin
    /// therefore gets an empty result.
    /// </summary>
    private static IDictionary<PinType, IEnumerable<PinAction>> InitializeEopV2AllowedPinTypeActions()
    {
        return new Dictionary<PinType, IEnumerable<PinAction>>
        {
            { PinType.UserPin, [PinAction.Unblock, PinAction.Change] },
            { PinType.PersonNumberPin, [PinAction.Unblock, PinAction.Change] },
            { PinType.SecurePin, [PinAction.Unblock, PinAction.Change] },
            { PinType.ProductionSupportPin, [PinAction.Change] },
            { PinType.SystemAdminPin, [PinAction.Unblock, PinAction.Change] },
        };
    }

    /// <summary>
    /// Example: on a ProId card that holds a UserPin, a UserPin request returns Initialize, Unblock
    /// and Change. On a card with an unlisted family, the result is empty before the tables are
    /// consulted. A null pinInfo or cardInfo throws at the guards, even though cardInfo is declared
    /// nullable.
    /// </summary>
    public IEnumerable<PinAction> GetAllowedPinActions(CardInfo? cardInfo, PinInfo pinInfo)
    {
        Guard.ThrowIfNull(pinInfo);
        Guard.ThrowIfNull(cardInfo);
        var pinType = pinInfo.Type;
        var pinObjectInfo = GetPinObjectInfo(cardInfo, pinType);
        var pinExistsForCardType = pinObjectInfo != null;

        IDictionary<PinType, IEnumerable<PinAction>>? pinActionsDict = null;
        // The unknown-card check runs before the family switch, so an unknown card always uses the
        // unknown table whatever its Family value.
        if (cardInfo.IsUnknownCard())
        {
            pinActionsDict = AllowedUnknownCardPinActions;
        }
        else
        {
            switch (cardInfo.Family)
            {
                case CardFamily.EopV2:
                    pinActionsDict = AllowedEopV2PinActions;
                    break;
                case CardFamily.ProId:
                    pinActionsDict = AllowedProIdPinActions;
                    break;
                default:
                    return Enumerable.Empty<PinAction>();
            }
        }

        // The table is only used when the card actually holds a PIN of this type. A PIN type that
        // exists on the card but has no entry in the family's table gets no actions.
        return pinExistsForCardType && pinActionsDict.TryGetValue(pinType, out var actions)
            ? actions
            : Enumerable.Empty<PinAction>();
    }

    [SkipLogging]
    public PinInfo? GetPinObjectInfo(CardInfo? cardInfo, PinType pinType)
    {
        // A SystemAdminPin counts only if it is flagged as a system applet PIN. For other types
        // the first PIN of that type is used. A null card gives null.
        if (pinType == PinType.SystemAdminPin)
        {
            return cardInfo?.Pins.FirstOrDefault(p => p.Type == pinType && p.IsSystemAppletPin);
        }
        return cardInfo?.Pins.FirstOrDefault(p => p.Type == pinType);
    }
}
