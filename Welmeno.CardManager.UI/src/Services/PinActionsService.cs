/*
 * Decides which PIN actions (change, unblock, remote unblock, initialize) the current card permits
 * and runs them on a thread-pool worker against a card service opened for the chosen reader. The
 * Can* checks share one pattern: IsActionAllowed first needs a PIN of the same type on the card
 * and the action in the provider's allowed list, then initialized and blocked state from CardInfo
 * decides the rest. Ordinary operations open and dispose their card service inside the worker.
 * Remote unblock is split into two calls: GenerateChallenge opens a service and transaction that
 * stay open in the returned ChallengeSession, RemoteUnblockPinAsync reuses them, and the caller
 * must dispose the session afterwards. Failures are reported by the HandleException overloads,
 * which log and show a message box.
 */
using System.ComponentModel;
using System.Windows;
using Castle.Core.Logging;
using Welmeno.Castle.Extensions.Aspects;
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.SPE;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Extensions;
using Welmeno.CardManager.Features;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Services;

/// <summary>
/// Služba pro PIN akce s podporou lokalizace chybových zpráv.
/// </summary>
[LoggingAspect]
public class PinActionsService : IPinActionsService
{
    private readonly ICardServiceProvider cardServiceProvider;
    private readonly IPinTypeActionsProvider pinTypeActionsProvider;
    private readonly IMainWindowContext mainWindowContext;
    private readonly IDialogBoxService dialogBoxService;
    private readonly IFeatureService featureService;
    /// <summary>
    /// Not guarded in the constructor, so it may be null; the localized error label then drops out
    /// of the messages built below.
    /// </summary>
    private readonly ILocalizationService? _loc;
    public ILogger Logger { get; set; }

    public PinActionsService(
        ICardServiceProvider cardServiceProvider,
        IPinTypeActionsProvider pinTypeActionsProvider,
        IMainWindowContext mainWindowContext,
        IDialogBoxService dialogBoxService,
        IFeatureService featureService,
        ILocalizationService localizationService)
    {
        Guard.ThrowIfNull(cardServiceProvider);
        Guard.ThrowIfNull(pinTypeActionsProvider);
        Guard.ThrowIfNull(mainWindowContext);
        Guard.ThrowIfNull(dialogBoxService);
        Guard.ThrowIfNull(featureService);

        this.cardServiceProvider = cardServiceProvider;
        this.pinTypeActionsProvider = pinTypeActionsProvider;
        this.mainWindowContext = mainWindowContext;
        this.dialogBoxService = dialogBoxService;
        this.featureService = featureService;
        _loc = localizationService;
        // Starts as a no-op logger so logging calls work before a real logger is assigned to the
        // property.
        Logger = NullLogger.Instance;
    }

    /// <inheritdoc/>
    [SkipLogging]
    public void HandleException(Window owner, string messagePrefix, Win32Exception exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error)
    {
        // With prefix "Change PIN", a localized label "Error" and an exception with message
        // "Access denied" and code 5, the text is "Change PIN Error: Access denied, 5".
        var errorMessage = $"{messagePrefix} {_loc?.Get("Error")}: {exc?.Message}, {exc?.ErrorCode}";
        Logger?.Error(errorMessage, exc);
        dialogBoxService?.Show(owner, errorMessage, MessageBoxButton.OK, messageBoxImage, MessageBoxResult.OK);
    }

    /// <inheritdoc/>
    [SkipLogging]
    public void HandleException(Window owner, string messagePrefix, CardException exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error)
    {
        var errorMessage = $"{messagePrefix} {_loc?.Get("Error")}: {exc?.Message}, {exc?.Reason}";
        Logger?.Error(errorMessage, exc);
        dialogBoxService?.Show(owner, errorMessage, MessageBoxButton.OK, messageBoxImage, MessageBoxResult.OK);
    }

    /// <inheritdoc/>
    [SkipLogging]
    public void HandleException(Window owner, ApplicationException exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error)
    {
        // Uses the exception message as is, with no prefix or code, so that message must already
        // be readable by the user.
        Logger?.Error(exc.Message, exc);
        dialogBoxService?.Show(owner, exc.Message, MessageBoxButton.OK, messageBoxImage, MessageBoxResult.OK);
    }

    /// <inheritdoc/>
    [SkipLogging]
    public void HandleException(Window owner, string messagePrefix, Exception exc)
    {
        // The error label here is fixed text, not taken from the localization service, and the
        // code shown is HResult.
        var msg = $"{messagePrefix} Chyba: {exc?.Message}, {exc?.HResult}";
        Logger?.Error(msg, exc);
        dialogBoxService?.Show(owner, msg, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
    }

    /// <inheritdoc/>
    [SkipLogging]
    public int GetMinLength(PinInfo pinInfo)
    {
        // With no PIN info the minimum is 4.
        if (pinInfo == null)
        {
            return 4;
        }
        // A length reported by the card overrides the defaults by type.
        if (pinInfo.MinPinLength.HasValue)
        {
            return pinInfo.MinPinLength.Value;
        }
        // Default by type when the card gives no minimum: 8 for PinTypeCCapiPuk, 4 for every other
        // type.
        return pinInfo?.Type switch
        {
            PinType.PinTypeCCapiPuk => 8,
            _ => 4,
        };
    }

    /// <inheritdoc/>
    [SkipLogging]
    public int GetMaxLength(PinInfo pinInfo)
    {
        // The maximum is 15 when there is no PIN info and when the card reports none; a
        // MaxPinLength reported by the card wins.
        if (pinInfo == null)
        {
            return 15;
        }
        if (pinInfo.MaxPinLength.HasValue)
        {
            return pinInfo.MaxPinLength.Value;
        }
        return pinInfo?.Type switch
        {
            _ => 15,
        };
    }

    /// <inheritdoc/>
    public bool IsActionAllowed(CardInfo cardInfo, PinInfo pinInfo, PinAction pinAction)
    {
        Guard.ThrowIfNull(pinInfo);
        Guard.ThrowIfNull(cardInfo);

        var pinType = pinInfo.Type;
        // The PIN is looked up again by type on the card, so a PinInfo whose type is missing from
        // cardInfo.Pins is refused even if the provider allows the action.
        var pinObject = GetPinObjectInfo(cardInfo, pinType);
        var allowed = pinTypeActionsProvider.GetAllowedPinActions(cardInfo, pinInfo);

        return (pinObject != null) && allowed.Contains(pinAction);
    }

    /// <inheritdoc/>
    [SkipLogging]
    public PinInfo? GetPinObjectInfo(CardInfo cardInfo, PinType pinType)
    {
        // For LocalSignaturePin, only the entry marked as the system applet's PIN counts; for
        // other types the first entry of that type is taken.
        if (pinType == PinType.LocalSignaturePin)
        {
            return cardInfo?.Pins?.FirstOrDefault(p => p.Type == pinType && p.IsSystemAppletPin);
        }
        else
        {
            return cardInfo?.Pins?.FirstOrDefault(p => p.Type == pinType);
        }
    }

    /// <inheritdoc/>
    public PinInfoViewModel? GetPinObjectInfoViewModel(CardInfoViewModel cardInfo, PinType pinType)
    {
        // Takes a snapshot of the children, filtered to PIN view models, and then applies the same
        // LocalSignaturePin rule as GetPinObjectInfo.
        var rawPinViewModels = cardInfo?.Children?.ToList()?.OfType<PinInfoViewModel>();
        if (pinType == PinType.LocalSignaturePin)
        {
            return rawPinViewModels?.FirstOrDefault(x => x.PinInfo?.Type == pinType && x.PinInfo?.IsSystemAppletPin == true);
        }
        else
        {
            return rawPinViewModels?.FirstOrDefault(x => x.PinInfo?.Type == pinType);
        }
    }

    /// <inheritdoc/>
    public bool CanChangePinObject(CardInfo cardInfo, PinInfo pinInfo)
    {
        if (cardInfo == null || pinInfo == null)
        {
            return false;
        }

        // CAdmin can be changed only outside the standard view; every other type passes this step.
        var allowChangeAction = true;
        if (pinInfo != null && pinInfo.Type == PinType.CAdmin)
        {
            allowChangeAction = !mainWindowContext.IsStandardView;
        }

        if (!IsActionAllowed(cardInfo, pinInfo, PinAction.Change))
        {
            return false;
        }

        // The first ChangePermission entry is the PIN that authorizes the change. If the list is
        // empty the result is false; otherwise both that PIN and the target must be initialized
        // and not blocked.
        var verifyPinObject = pinInfo?.ChangePermission?.FirstOrDefault();
        return allowChangeAction &&
               IsInitialized(cardInfo, pinInfo) &&
               !IsBlocked(cardInfo, pinInfo) &&
               (verifyPinObject != null) &&
               IsInitialized(cardInfo, verifyPinObject) &&
               !IsBlocked(cardInfo, verifyPinObject);
    }

    /// <inheritdoc/>
    public async Task<ChangePinResult> ChangePinAsync(ReaderInfo readerInfo, PinInfo pinInfo, byte[] oldPinData, byte[] newPinData, int retryCount)
    {
        Guard.ThrowIfNull(readerInfo);
        Guard.ThrowIfNull(pinInfo);

        // The window handle is read on the calling thread before the work moves to the thread
        // pool, so the card call receives that value.
        var mainWindowHandle = mainWindowContext.MainWindowHandle;
        var result = await Task.Run(() =>
        {
            // Each call opens its own card service for the reader and disposes it when the worker
            // lambda ends.
            using var cardService = cardServiceProvider.GetCardService(readerInfo);

            var status = cardService.ChangePin(
                pinInfo,
                oldPinData,
                newPinData,
                0,
                out int attemptsRemaining,
                mainWindowHandle);

            // Runs on the worker after the card call and before the result is built, so the task
            // does not complete until this returns.
            mainWindowContext.WaitForDialogClose();

            return new ChangePinResult
            {
                Status = status,
                AttemptsRemaining = attemptsRemaining
            };
        }).ConfigureAwait(false);

        // Reached only if the worker did not throw.
        Logger.Info($"Změna objektu {pinInfo?.Type} úspěšně dokončena");
        return result;
    }

    /// <inheritdoc/>
    public async Task<ChangePinResult> ChangePinAsync(
        ReaderInfo readerInfo,
        PinInfo pinInfo,
        byte[] oldPinData,
        byte[] newPinData,
        int retryCount,
        SpeEventDelegate speDelegate)
    {
        Guard.ThrowIfNull(readerInfo);
        Guard.ThrowIfNull(pinInfo);

        var mainWindowHandle = mainWindowContext.MainWindowHandle;
        return await Task.Run(() =>
        {
            // The SPE delegate is handed to the provider along with the reader, and the service is
            // disposed when the lambda ends.
            using var cardService = cardServiceProvider.GetCardService(readerInfo, speDelegate);

            CardAuthStatus res = cardService.ChangePin(pinInfo, oldPinData, newPinData, 0, out int attemptsRemaining, mainWindowHandle);
            mainWindowContext.WaitForDialogClose();
            return new ChangePinResult
            {
                Status = res,
                AttemptsRemaining = attemptsRemaining
            };
        }).ConfigureAwait(false);
    }

    /// <inheritdoc/>
    public bool CanRemoteUnblockPinObject(CardInfo cardInfo, PinInfo pinInfo)
    {
        // Remote unblock is offered only on cards of the macOs family.
        if (cardInfo == null || pinInfo == null
            || cardInfo.Family != CardFamily.macOs)
        {
            return false;
        }
        // Also needs CAdmin among the PINs that may unblock this one, plus the AllowRemoteUnblock
        // feature.
        return pinInfo.UnblockPermission.Any(p => p.Type == PinType.CAdmin)
            && featureService.IsEnabled<AllowRemoteUnblock>();
    }

    /// <inheritdoc/>
    public async Task<ChallengeSession> GenerateChallenge(ReaderInfo readerInfo, CardInfo cardInfo, PinInfo pinInfo)
    {
        return await Task.Run(() =>
        {
            // The service and transaction are not disposed here; ChallengeSession takes ownership,
            // and disposing it releases both.
            var cardService = cardServiceProvider.GetCardService(readerInfo);
            var transaction = cardService.CreateMinidriverTransaction(true);
            var challenge = cardService.GetChallenge(transaction, pinInfo);
            // The challenge is read inside the transaction that RemoteUnblockPinAsync later
            // reuses, so the session must stay undisposed between the two calls.
            return new ChallengeSession(cardService, transaction, challenge);
        }).ConfigureAwait(false);
    }

    /// <inheritdoc/>
    public async Task<UnblockPinResult> RemoteUnblockPinAsync(
        ChallengeSession session,
        PinInfo unblockPinInfo,
        byte[] cryptogram,
        PinInfo newPinInfo,
        byte[] newPinData)
    {
        // Uses the service and transaction held by the session and does not dispose them; the
        // caller disposes the session once the result is handled.
        var mainWindowHandle = mainWindowContext.MainWindowHandle;
        return await Task.Run(() =>
        {
            var cardService = session.CardService;
            var transaction = session.Transaction;

            CardAuthStatus res = cardService.RemoteUnblockPin(
                transaction: transaction,
                unblockPinInfo: unblockPinInfo,
                cryptogram: cryptogram,
                newPinInfo: newPinInfo,
                newPinData: newPinData,
                flags: UnblockFlag.NONE,
                attemptsRemaining: out var attemptsRemaining,
                window: mainWindowHandle);

            mainWindowContext.WaitForDialogClose();
            return new UnblockPinResult
            {
                Status = res,
                AttemptsRemaining = attemptsRemaining
            };
        }).ConfigureAwait(false);
    }

    /// <inheritdoc/>
    public bool CanUnblockPinObject(CardInfo cardInfo, PinInfo? unblockedPinObject)
    {
        if (cardInfo == null || unblockedPinObject == null)
        {
            return false;
        }

        // Unblocking needs the action allowed for the target PIN before any unblocker is chosen.
        if (!IsActionAllowed(cardInfo, unblockedPinObject, PinAction.Unblock))
        {
            return false;
        }

        // The unblocker is the first permitted PIN other than CAdmin that is initialized and not
        // blocked. CAdmin-based unblocking goes through the remote challenge path instead.
        var unblockByPinObject = unblockedPinObject?.UnblockPermission?.FirstOrDefault(p =>
            p.Type != PinType.CAdmin &&
            IsInitialized(cardInfo, p) &&
            !IsBlocked(cardInfo, p));

        // The target must be blocked unless the CanUnblockNotBlockedPinObjects feature is enabled.
        // Example: a blocked user PIN whose only non-CAdmin unblocker is itself blocked yields
        // false.
        return (featureService.IsEnabled<CanUnblockNotBlockedPinObjects>() || IsBlocked(cardInfo, unblockedPinObject!)) &&
                (unblockByPinObject != null);
    }

    /// <inheritdoc/>
    public async Task<UnblockPinResult> UnblockPinAsync(
        ReaderInfo readerInfo,
        PinInfo unblockedByPinInfo,
        byte[] unblockedByPinData,
        PinInfo newPinInfo,
        byte[] newPinData,
        int retryCount)
    {
        Guard.ThrowIfNull(readerInfo);
        Guard.ThrowIfNull(unblockedByPinInfo);
        var mainWindowHandle = mainWindowContext.MainWindowHandle;

        var result = await Task.Run(() =>
        {
            // Like the change operation, each unblock opens and disposes its own card service for
            // the reader.
            using var cardService = cardServiceProvider.GetCardService(readerInfo);

            var status = cardService.UnblockPin(
                unblockedByPinInfo,
                unblockedByPinData,
                newPinInfo,
                newPinData,
                0,
                out var attemptsRemaining,
                mainWindowHandle);

            mainWindowContext.WaitForDialogClose();

            return new UnblockPinResult
            {
                Status = status,
                AttemptsRemaining = attemptsRemaining
            };
        }).ConfigureAwait(false);

        // Reached only if the worker did not throw, with the same logging as the overload without
        // a delegate.
        Logger.Info($"Successfully completed unlocking of {newPinInfo?.Type} by {unblockedByPinInfo?.Type}");
        return result;
    }

    /// <summary>
    /// The same unblock as above, except that the card service is opened with the SPE delegate.
    /// </summary>
    public async Task<UnblockPinResult> UnblockPinAsync(
        ReaderInfo readerInfo,
        PinInfo unblockedByPinInfo,
        byte[] unblockedByPinData,
        PinInfo newPinInfo,
        byte[] newPinData,
        int retryCount,
        SpeEventDelegate speDelegate)
    {
        Guard.ThrowIfNull(readerInfo);
        Guard.ThrowIfNull(unblockedByPinInfo);
        var mainWindowHandle = mainWindowContext.MainWindowHandle;

        var result = await Task.Run(() =>
        {
            using var cardService = cardServiceProvider.GetCardService(readerInfo, speDelegate);

            var status = cardService.UnblockPin(
                unblockedByPinInfo,
                unblockedByPinData,
                newPinInfo,
                newPinData,
                0,
                out var attemptsRemaining,
                mainWindowHandle);

            mainWindowContext.WaitForDialogClose();

            return new UnblockPinResult
            {
                Status = status,
                AttemptsRemaining = attemptsRemaining
            };
        }).ConfigureAwait(false);

        Logger.Info($"Successfully completed unlocking of {newPinInfo?.Type} by {unblockedByPinInfo?.Type}");
        return result;
    }

    /// <inheritdoc/>
    public bool CanInitializePinObject(CardInfo cardInfo, PinInfo pinInfo)
    {
        if (cardInfo == null || pinInfo == null)
        {
            return false;
        }

        // Initialization is offered only when the action is allowed and the card reports the PIN
        // as not yet initialized.
        if (!IsActionAllowed(cardInfo, pinInfo, PinAction.Initialize))
        {
            return false;
        }

        return !IsInitialized(cardInfo, pinInfo);
    }

    /// <inheritdoc/>
    public async Task<ChangePinResult> InitializePinAsync(ReaderInfo readerInfo, PinInfo pinInfo, byte[] oldPinData, byte[] newPinData, int retryCount, SpeEventDelegate speDelegate)
    {
        Guard.ThrowIfNull(readerInfo);
        Guard.ThrowIfNull(pinInfo);

        var mainWindowHandle = mainWindowContext.MainWindowHandle;
        return await Task.Run(() =>
        {
            using var cardService = cardServiceProvider.GetCardService(readerInfo, speDelegate);

            // Initialization reuses the card's change operation, passing the old and new PIN data
            // through unchanged.
            CardAuthStatus res = cardService.ChangePin(pinInfo, oldPinData, newPinData, 0, out var attemptsRemaining, mainWindowHandle);
            mainWindowContext.WaitForDialogClose();
            return new ChangePinResult
            {
                Status = res,
                AttemptsRemaining = attemptsRemaining
            };
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Initialized and blocked state come from CardInfo for the given PIN, so the results depend on
    /// how fresh that CardInfo is.
    /// </summary>
    private bool IsInitialized(CardInfo cardInfo, PinInfo pinInfo) => cardInfo.GetIsPinInitialized(pinInfo);

    private bool IsBlocked(CardInfo cardInfo, PinInfo pinInfo)
    {
        var isBlocked = cardInfo.GetIsPinBlocked(pinInfo);
        return isBlocked;
    }

    #region Helper methods
    /// <summary>
    /// Validuje výsledek ověření PIN.
    /// </summary>
    /// <param name="status">Status ověření.</param>
    /// <param name="attemptRemaining">Zbývající pokusy.</param>
    /// <param name="pinType">Typ PINu.</param>
    /// <exception cref="PinNotVerifiedException">Thrown když ověření selhalo.</exception>
    public void ValidatePinVerifyResult(CardAuthStatus status, int attemptRemaining, PinType pinType)
    {
        // Success returns normally and user cancellation throws UserCancelledOperationException.
        // Every other status throws PinNotVerifiedException, carrying the status, the remaining
        // attempts and the PIN type, so callers can report how many tries are left.
        switch (status)
        {
            case CardAuthStatus.OperationSuccessful:
                return; // Úspěch

            case CardAuthStatus.CancelledByUser:
                throw new UserCancelledOperationException();

            default:
                // Vyhodit výjimku s kompletními informacemi
                throw new PinNotVerifiedException(new VerifyPinResult
                {
                    Status = status,
                    AttemptsRemaining = attemptRemaining,
                    PinType = pinType
                });
        }
    }
    #endregion
}
