/*
 * Turns a card's PIN record into the texts and optional command the UI shows for it.
 * GetPinVisualInfo picks one of three builders by card kind. Each builder fills a PinVisualInfo
 * with the name, navigation id, try-limit and length texts, then checks the PIN's state flags in a
 * fixed order to set State, StateLong, ActionName and Command. Texts come from StringResources in
 * the current culture, or in en-US when diagnostic is set. The injected pin actions service
 * decides which action is offered, and a command is created only by calling the caller's factory
 * for the branch that was chosen.
 */
using System.Globalization;
using System.Resources;
using Castle.Core.Logging;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Extensions;
using Welmeno.CardManager.Resources;
using Welmeno.CardManager.ViewModels;
using Welmeno.Castle.Extensions.Aspects;

namespace Welmeno.CardManager.Services;

[LoggingAspect]
public class PinTextService : IPinTextService
{
    /// <summary>
    /// Supplies the length bounds and answers whether change, unblock or initialize is allowed. In
    /// the uninitialized branches, unblock is asked before initialize, so unblock wins when both
    /// are allowed.
    /// </summary>
    private readonly IPinActionsService pinActionsService;
    private readonly INavigationIdGeneratorService navigationIdGeneratorService;
    private readonly ILocalizationService localizationService;
    /// <summary>
    /// Read only for IsStandardView, when an AdminPin that cannot be changed is being described.
    /// </summary>
    private readonly IMainWindowContext mainWindowContext;

    public ILogger Logger { get; set; }

    public PinTextService(IPinActionsService pinActionsService, INavigationIdGeneratorService navigationIdGeneratorService, ILocalizationService localizationService, IMainWindowContext mainWindowContext)
    {
        Guard.ThrowIfNull(pinActionsService);
        Guard.ThrowIfNull(navigationIdGeneratorService);
        Guard.ThrowIfNull(localizationService);
        Guard.ThrowIfNull(mainWindowContext);

        this.pinActionsService = pinActionsService;
        this.navigationIdGeneratorService = navigationIdGeneratorService;
        this.localizationService = localizationService;
        this.mainWindowContext = mainWindowContext;
        // Logger starts as NullLogger, so the Debug calls in the builders work even when no logger
        // is ever assigned to the property.
        Logger = NullLogger.Instance;
    }

    /// <summary>
    /// The unknown-card test runs before the type test, so a card that counts as unknown takes the
    /// unknown builder even if its Type is ProIdPlusQ; every other card uses the default builder.
    /// The factories are passed through untouched, and each builder invokes at most one of them, on
    /// the branch it returns from.
    /// </summary>
    [return: SkipLogging]
    public PinVisualInfo GetPinVisualInfo(PinInfoViewModel pinInfoViewModel, [SkipLogging] Func<ICommandBase?> changeCommand, [SkipLogging] Func<ICommandBase?> unblockCommand, [SkipLogging] Func<ICommandBase?> initializeCommand, bool diagnostic = false)
    {
        if (pinInfoViewModel.CardInfo.IsUnknownCard())
        {
            return GetPinVisualInfoUnknown(pinInfoViewModel, changeCommand, unblockCommand, initializeCommand, diagnostic);
        }
        if(pinInfoViewModel.CardInfo.Type == CardType.ProIdPlusQ)
        {
            return GetPinVisualInfoProIdPlusQ(pinInfoViewModel, changeCommand, unblockCommand, initializeCommand, diagnostic);
        }
        return GetPinVisualInfoDefault(pinInfoViewModel, changeCommand, unblockCommand, initializeCommand, diagnostic);
    }

    /// <summary>
    /// Checks the PIN in the order valid, then not initialized, then blocked, and returns from the
    /// first one that matches. A PIN that matches none of them throws, so the placeholder State set
    /// in the initializer is never returned.
    /// </summary>
    public PinVisualInfo GetPinVisualInfoDefault(PinInfoViewModel pinInfoViewModel, [SkipLogging] Func<ICommandBase?> changeCommand, [SkipLogging] Func<ICommandBase?> unblockCommand, [SkipLogging] Func<ICommandBase?> initializeCommand, bool diagnostic = false)
    {
        Logger.Debug("GetPinVisualInfo - GetPinVisualInfoDefault way");
        var resourceManager = StringResources.ResourceManager;
        // Diagnostic output is pinned to en-US so it reads the same whatever the user's culture
        // is. Otherwise the current culture is used for every lookup that passes culture.
        var culture = diagnostic ? CultureInfo.GetCultureInfo("en-US") : CultureInfo.CurrentCulture;


        var cardInfo = pinInfoViewModel.CardInfo;
        var pinInfo = pinInfoViewModel.PinInfo;
        var pinMinLength = pinActionsService.GetMinLength(pinInfo);
        var pinMaxLength = pinActionsService.GetMaxLength(pinInfo);
        // Missing try counts become 0. With both null, the try-limit text is formatted with 0 and
        // 0 rather than failing.
        var triesCurrent = pinInfo.TryLimit ?? 0;
        var triesMax = pinInfo.MaxTryLimit ?? 0;
        var isInitialized = cardInfo.GetIsPinInitialized(pinInfo);
        var isBlocked = cardInfo.GetIsPinBlocked(pinInfo);
        // Worked example: MaxTryLimit 3 and TryLimit 1 give format arguments 2 and 3 here, and the
        // Remaining text below receives 1. When the PIN is blocked, the Remaining part is replaced
        // by the Blocked text.
        var triesTemplateString = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_TryLimit", culture, triesMax - triesCurrent, triesMax);
        // The initializer holds the values shared by all branches. The branches below overwrite
        // State and always set StateLong, ActionName and Command before returning.
        var pinVisualInfo = new PinVisualInfo
        {
            Name = localizationService.GetPinObjectFirstFormText(pinInfo.Type),
            NavigationId = navigationIdGeneratorService.GetPinInfoId(pinInfo, cardInfo),
            TryLimit = triesTemplateString,
            TryLimitLong = triesTemplateString + " " + (isBlocked
                                ? resourceManager.GetString("PinTextService_PinVisualInfo_TryLimit_Blocked")
                                : resourceManager.GetStringFormat("PinTextService_PinVisualInfo_TryLimit_Remaining", culture, triesCurrent)),
            PinLength = $"{pinMinLength} - {pinMaxLength}",
            State = resourceManager.GetString("PinTextService_PinVisualInfo_PinState_Unknown", culture),
            ActionName = null,
            Command = null
        };

        // Validity is checked first, so a valid PIN is shown as valid whatever the initialized and
        // blocked flags report.
        if (cardInfo.GetIsPinValid(pinInfo))
        {
            pinVisualInfo.State = resourceManager.GetString("PinTextService_PinVisualInfo_PinState_Valid", culture);
            if (pinActionsService.CanChangePinObject(cardInfo, pinInfo))
            {
                pinVisualInfo.StateLong = pinVisualInfo.State;
                pinVisualInfo.ActionName = resourceManager.GetString("PinTextService_PinVisualInfo_PinState_Valid_ActionName", culture);
                // The change factory is called only on this path. A null factory leaves Command
                // null through the null-conditional call.
                pinVisualInfo.Command = changeCommand?.Invoke();
            }
            else
            {
                // An AdminPin that cannot be changed, in the standard view, gets just the bare
                // state as its long text, without the explanatory wrapper used in every other
                // case.
                if (pinInfo.Type == PinType.AdminPin && mainWindowContext.IsStandardView)
                {
                    pinVisualInfo.StateLong = pinVisualInfo.State;
                }
                else
                {
                    pinVisualInfo.StateLong = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Valid_StateLong", culture, pinVisualInfo.State);
                }
                pinVisualInfo.ActionName = null;
                pinVisualInfo.Command = null;
            }
            return pinVisualInfo;
        }

        // Not initialized is checked before blocked, so a PIN that is reported as both is shown as
        // uninitialized.
        if (!isInitialized)
        {
            pinVisualInfo.State = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Uninitialized", culture);
            // Unblock and initialize share the same action name, so only the command differs
            // between these two branches.
            if (pinActionsService.CanUnblockPinObject(cardInfo, pinInfo))
            {
                pinVisualInfo.StateLong = pinVisualInfo.State;
                pinVisualInfo.ActionName = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Uninitialized_ActionName", culture);
                pinVisualInfo.Command = unblockCommand?.Invoke();
            }
            else if (pinActionsService.CanInitializePinObject(cardInfo, pinInfo))
            {
                pinVisualInfo.StateLong = pinVisualInfo.State;
                pinVisualInfo.ActionName = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Uninitialized_ActionName", culture);
                pinVisualInfo.Command = initializeCommand?.Invoke();
            }
            else
            {
                // When no action is allowed, the long text wraps the short State and no command is
                // attached.
                pinVisualInfo.StateLong = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Uninitialized_StateLong", culture, pinVisualInfo.State);
                pinVisualInfo.ActionName = null;
                pinVisualInfo.Command = null;
            }
            return pinVisualInfo;
        }

        // Blocked state: the unblock command is offered only if the actions service allows it;
        // otherwise the long text explains the blocked state.
        if (isBlocked)
        {
            pinVisualInfo.State = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Blocked", culture);
            if (pinActionsService.CanUnblockPinObject(cardInfo, pinInfo))
            {
                pinVisualInfo.StateLong = pinVisualInfo.State;
                pinVisualInfo.ActionName = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Blocked_ActionName", culture);
                pinVisualInfo.Command = unblockCommand?.Invoke();
            }
            else
            {
                pinVisualInfo.StateLong = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Blocked_StateLong", culture, pinVisualInfo.State);
                pinVisualInfo.ActionName = null;
                pinVisualInfo.Command = null;
            }
            return pinVisualInfo;
        }

        // Reached only when the PIN is neither valid, uninitialized nor blocked. The message
        // carries the serial number, type, name and both flags for diagnosis.
        throw new Exception($"GetPinVisualInfoDefault - PINobject is in unexpected state! cardSerialNumber='{cardInfo.SerialNumber}', pinType={pinInfo.Type}, pinName={pinInfo.Name}, isInitialized={isInitialized}, isBlocked={isBlocked}");
    }

    /// <summary>
    /// Used for cards that IsUnknownCard reports as unknown. It does not ask for length bounds or
    /// read try counts; the fixed "not known" texts are used instead. It has the same branch order
    /// and action choice as the default builder, but State becomes the not-known text in every
    /// branch.
    /// </summary>
    public PinVisualInfo GetPinVisualInfoUnknown(PinInfoViewModel pinInfoViewModel, [SkipLogging] Func<ICommandBase?> changeCommand, [SkipLogging] Func<ICommandBase?> unblockCommand, [SkipLogging] Func<ICommandBase?> initializeCommand, bool diagnostic = false)
    {
        Logger.Debug("GetPinVisualInfo - GetPinVisualInfoUnknown way");
        var resourceManager = StringResources.ResourceManager;
        var culture = diagnostic ? CultureInfo.GetCultureInfo("en-US") : CultureInfo.CurrentCulture;

        var cardInfo = pinInfoViewModel.CardInfo;
        var pinInfo = pinInfoViewModel.PinInfo;
        var isInitialized = cardInfo.GetIsPinInitialized(pinInfo);
        var isBlocked = cardInfo.GetIsPinBlocked(pinInfo);

        // One text fills both TryLimit and TryLimitLong, because no try counts are shown for these
        // cards.
        var unknownStr = resourceManager.GetString("PinTextService_PinVisualInfo_PinAttempts_Notknown", culture);
        var pinVisualInfo = new PinVisualInfo
        {
            Name = localizationService.GetPinObjectFirstFormText(pinInfo.Type),
            NavigationId = navigationIdGeneratorService.GetPinInfoId(pinInfo, cardInfo),
            TryLimit = unknownStr,
            TryLimitLong = unknownStr,
            PinLength = resourceManager.GetString("PinTextService_PinVisualInfo_PinLength_Notknown", culture),
            State = resourceManager.GetString("PinTextService_PinVisualInfo_PinState_Unknown", culture),
            ActionName = null,
            Command = null
        };

        if (cardInfo.GetIsPinValid(pinInfo))
        {
            // State is the not-known text even for a valid PIN, but the flags still decide which
            // action and command are offered.
            pinVisualInfo.State = resourceManager.GetString("PinTextService_PinVisualInfo_PinState_Notknown", culture);
            if (pinActionsService.CanChangePinObject(cardInfo, pinInfo))
            {
                pinVisualInfo.StateLong = pinVisualInfo.State;
                pinVisualInfo.ActionName = resourceManager.GetString("PinTextService_PinVisualInfo_PinState_Valid_ActionName", culture);
                pinVisualInfo.Command = changeCommand?.Invoke();
            }
            else
            {
                if (pinInfo.Type == PinType.AdminPin && mainWindowContext.IsStandardView)
                {
                    pinVisualInfo.StateLong = pinVisualInfo.State;
                }
                else
                {
                    pinVisualInfo.StateLong = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Valid_StateLong", culture, pinVisualInfo.State);
                }
                pinVisualInfo.ActionName = null;
                pinVisualInfo.Command = null;
            }
            return pinVisualInfo;
        }

        if (!isInitialized)
        {
            // The uninitialized and blocked branches below also use the not-known State. Their
            // action names and commands still match the default builder's.
            pinVisualInfo.State = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Notknown", culture);
            if (pinActionsService.CanUnblockPinObject(cardInfo, pinInfo))
            {
                pinVisualInfo.StateLong = pinVisualInfo.State;
                pinVisualInfo.ActionName = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Uninitialized_ActionName", culture);
                pinVisualInfo.Command = unblockCommand?.Invoke();
            }
            else if (pinActionsService.CanInitializePinObject(cardInfo, pinInfo))
            {
                pinVisualInfo.StateLong = pinVisualInfo.State;
                pinVisualInfo.ActionName = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Uninitialized_ActionName", culture);
                pinVisualInfo.Command = initializeCommand?.Invoke();
            }
            else
            {
                pinVisualInfo.StateLong = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Uninitialized_StateLong", culture, pinVisualInfo.State);
                pinVisualInfo.ActionName = null;
                pinVisualInfo.Command = null;
            }
            return pinVisualInfo;
        }

        if (isBlocked)
        {
            pinVisualInfo.State = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Notknown", culture);
            if (pinActionsService.CanUnblockPinObject(cardInfo, pinInfo))
            {
                pinVisualInfo.StateLong = pinVisualInfo.State;
                pinVisualInfo.ActionName = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Blocked_ActionName", culture);
                pinVisualInfo.Command = unblockCommand?.Invoke();
            }
            else
            {
                pinVisualInfo.StateLong = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Blocked_StateLong", culture, pinVisualInfo.State);
                pinVisualInfo.ActionName = null;
                pinVisualInfo.Command = null;
            }
            return pinVisualInfo;
        }

        // Reached only when no state flag matches; the message names this builder so it can be
        // told apart from the default path.
        throw new Exception($"GetPinVisualInfoUnknown - PINobject is in unexpected state! cardSerialNumber='{cardInfo.SerialNumber}', pinType={pinInfo.Type}, pinName={pinInfo.Name}, isInitialized={isInitialized}, isBlocked={isBlocked}");
    }

    /// <summary>
    /// Same as the default builder, with one extra check for a temporary PIN placed between the
    /// valid check and the uninitialized check. A temporary PIN is shown as unchanged and is
    /// offered the change command, handled in the same way as a valid PIN.
    /// </summary>
    public PinVisualInfo GetPinVisualInfoProIdPlusQ(PinInfoViewModel pinInfoViewModel, [SkipLogging] Func<ICommandBase?> changeCommand, [SkipLogging] Func<ICommandBase?> unblockCommand, [SkipLogging] Func<ICommandBase?> initializeCommand, bool diagnostic = false)
    {
        Logger.Debug("GetPinVisualInfo - ProIdPlusQ card way");
        var resourceManager = StringResources.ResourceManager;
        var culture = diagnostic ? CultureInfo.GetCultureInfo("en-US") : CultureInfo.CurrentCulture;

        var cardInfo = pinInfoViewModel.CardInfo;
        var pinInfo = pinInfoViewModel.PinInfo;
        var pinMinLength = pinActionsService.GetMinLength(pinInfo);
        var pinMaxLength = pinActionsService.GetMaxLength(pinInfo);
        var triesCurrent = pinInfo.TryLimit ?? 0;
        var triesMax = pinInfo.MaxTryLimit ?? 0;
        var isInitialized = cardInfo.GetIsPinInitialized(pinInfo);
        var isBlocked = cardInfo.GetIsPinBlocked(pinInfo);
        // The temporary flag is read only on this path; the other builders never query it.
        var isTemporary = cardInfo.GetIsPinTemporary(pinInfo);
        var triesTemplateString = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_TryLimit", culture, triesMax - triesCurrent, triesMax);
        var pinVisualInfo = new PinVisualInfo
        {
            Name = localizationService.GetPinObjectFirstFormText(pinInfo.Type),
            NavigationId = navigationIdGeneratorService.GetPinInfoId(pinInfo, cardInfo),
            TryLimit = triesTemplateString,
            TryLimitLong = triesTemplateString + " " + (isBlocked
                                ? resourceManager.GetString("PinTextService_PinVisualInfo_TryLimit_Blocked")
                                : resourceManager.GetStringFormat("PinTextService_PinVisualInfo_TryLimit_Remaining", culture, triesCurrent)),
            PinLength = $"{pinMinLength} - {pinMaxLength}",
            State = resourceManager.GetString("PinTextService_PinVisualInfo_PinState_Unknown", culture),
            ActionName = null,
            Command = null
        };

        if (cardInfo.GetIsPinValid(pinInfo))
        {
            pinVisualInfo.State = resourceManager.GetString("PinTextService_PinVisualInfo_PinState_Valid", culture);
            if (pinActionsService.CanChangePinObject(cardInfo, pinInfo))
            {
                pinVisualInfo.StateLong = pinVisualInfo.State;
                pinVisualInfo.ActionName = resourceManager.GetString("PinTextService_PinVisualInfo_PinState_Valid_ActionName", culture);
                pinVisualInfo.Command = changeCommand?.Invoke();
            }
            else
            {
                if (pinInfo.Type == PinType.AdminPin && mainWindowContext.IsStandardView)
                {
                    pinVisualInfo.StateLong = pinVisualInfo.State;
                }
                else
                {
                    pinVisualInfo.StateLong = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Valid_StateLong", culture, pinVisualInfo.State);
                }
                pinVisualInfo.ActionName = null;
                pinVisualInfo.Command = null;
            }
            return pinVisualInfo;
        }

        // Because this check comes before the initialized and blocked checks, a temporary PIN that
        // is also blocked is offered change rather than unblock.
        if (isTemporary)
        {
            pinVisualInfo.State = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Unchanged", culture);
            if (pinActionsService.CanChangePinObject(cardInfo, pinInfo))
            {
                pinVisualInfo.StateLong = pinVisualInfo.State;
                pinVisualInfo.ActionName = resourceManager.GetString("PinTextService_PinVisualInfo_PinState_Valid_ActionName", culture);
                pinVisualInfo.Command = changeCommand?.Invoke();
            }
            else
            {
                if (pinInfo.Type == PinType.AdminPin && mainWindowContext.IsStandardView)
                {
                    pinVisualInfo.StateLong = pinVisualInfo.State;
                }
                else
                {
                    pinVisualInfo.StateLong = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Valid_StateLong", culture, pinVisualInfo.State);
                }
                pinVisualInfo.ActionName = null;
                pinVisualInfo.Command = null;
            }
            return pinVisualInfo;
        }

        if (!isInitialized)
        {
            pinVisualInfo.State = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Uninitialized", culture);
            if (pinActionsService.CanUnblockPinObject(cardInfo, pinInfo))
            {
                pinVisualInfo.StateLong = pinVisualInfo.State;
                pinVisualInfo.ActionName = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Uninitialized_ActionName", culture);
                pinVisualInfo.Command = unblockCommand?.Invoke();
            }
            else if (pinActionsService.CanInitializePinObject(cardInfo, pinInfo))
            {
                pinVisualInfo.StateLong = pinVisualInfo.State;
                pinVisualInfo.ActionName = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Uninitialized_ActionName", culture);
                pinVisualInfo.Command = initializeCommand?.Invoke();
            }
            else
            {
                pinVisualInfo.StateLong = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Uninitialized_StateLong", culture, pinVisualInfo.State);
                pinVisualInfo.ActionName = null;
                pinVisualInfo.Command = null;
            }
            return pinVisualInfo;
        }

        if (isBlocked)
        {
            pinVisualInfo.State = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Blocked", culture);
            if (pinActionsService.CanUnblockPinObject(cardInfo, pinInfo))
            {
                pinVisualInfo.StateLong = pinVisualInfo.State;
                pinVisualInfo.ActionName = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Blocked_ActionName", culture);
                pinVisualInfo.Command = unblockCommand?.Invoke();
            }
            else
            {
                pinVisualInfo.StateLong = resourceManager.GetStringFormat("PinTextService_PinVisualInfo_PinState_Blocked_StateLong", culture, pinVisualInfo.State);
                pinVisualInfo.ActionName = null;
                pinVisualInfo.Command = null;
            }
            return pinVisualInfo;
        }

        // The message also includes isTemporary, since that flag takes part in this builder's
        // branch order.
        throw new Exception($"GetPinVisualInfoProIdPlusQ - PINobject is in unexpected state! cardSerialNumber='{cardInfo.SerialNumber}', pinType={pinInfo.Type}, pinName={pinInfo.Name}, isInitialized={isInitialized}, isBlocked={isBlocked}, isTemporary={isTemporary}");
    }

    /// <summary>
    /// Runs the full builder with null factories, so Command always comes back null and only State
    /// is kept. It still throws when a PIN matches no state.
    /// </summary>
    public string GetPinState(PinInfoViewModel pinInfoViewModel, bool diagnostic = false)
    {
        return GetPinVisualInfo(pinInfoViewModel, null, null, null, diagnostic).State;
    }
}
