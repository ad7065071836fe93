/*
 * A view model for setting the value of one PIN object on a smart card, either through typed
 * entries on a standard reader or entirely on a PIN-pad reader. Run reads the card view model and
 * the PinInfo from the navigation context, sets the reader and ProIdQ flags, and builds the
 * instruction texts, labels, tooltips and length regex. On a PIN-pad reader Run starts the
 * operation at once; otherwise InitializePinCommand starts it. Both paths turn a Verified result
 * into a tree refresh and a success message, send other statuses to HandleChangePinError, and send
 * exceptions to a property refresh, an error report and navigation back to the PIN detail view.
 * Every property change, and every change on the main window context while activated, re-queries
 * the command's CanExecute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using Castle.Core.Logging;
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.SPE;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Extensions;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Views;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;

namespace Welmeno.CardManager.ViewModels;

/// <summary>
/// Run must be called before the command or either initialize path is used, because it assigns
/// cardContext, PinInfo and the mode flags that those members read.
/// </summary>
public class InitializePinViewModel : ViewModelBase, IInitializePinViewModel, IActivateAwareViewModel, IWithTitleViewModel
{
    /// <summary>
    /// The constructor sets this to NullLogger.Instance, so the Debug and Warn calls below have a
    /// logger to call before any other logger is assigned; the equality check stops a change
    /// notification when the same instance is assigned again.
    /// </summary>
    public ILogger Logger
    {
        get => logger;
        set
        {
            if (Equals(logger, value))
            {
                return;
            }

            logger = value;
            RaisePropertyChanged(nameof(Logger));
        }
    }

    private readonly IMainWindowContext mainWindowContext;
    private readonly INavigationIdGeneratorService navigationIdGeneratorService;
    private readonly IDialogBoxService dialogBoxService;
    private readonly IPinActionsService pinActionsService;
    private readonly INavigationService navigationService;
    private readonly ISpeEventUiHandlingService speEventUiHandlingService;
    private readonly ILocalizationService localizationService;

    /// <summary>
    /// Assigned by GetRunParams on each Run; until then it holds null despite the non-nullable
    /// declaration, so members that dereference it must not run first.
    /// </summary>
    private CardInfoViewModel cardContext = null!;

    /// <summary>
    /// Each dependency is checked with Guard.ThrowIfNull before it is stored. The title set here
    /// uses the generic key and is replaced with pin-type-specific text by SetupUiByInputParams
    /// during Run.
    /// </summary>
    public InitializePinViewModel(
        IMainWindowContext mainWindowContext,
        INavigationIdGeneratorService navigationIdGeneratorService,
        IDialogBoxService dialogBoxService,
        IPinActionsService pinActionsService,
        INavigationService navigationService,
        ISpeEventUiHandlingService speEventUiHandlingService,
        ILocalizationService localizationService)
    {
        Guard.ThrowIfNull(mainWindowContext);
        Guard.ThrowIfNull(navigationIdGeneratorService);
        Guard.ThrowIfNull(dialogBoxService);
        Guard.ThrowIfNull(pinActionsService);
        Guard.ThrowIfNull(navigationService);
        Guard.ThrowIfNull(speEventUiHandlingService);
        Guard.ThrowIfNull(localizationService);

        this.mainWindowContext = mainWindowContext;
        this.navigationIdGeneratorService = navigationIdGeneratorService;
        this.dialogBoxService = dialogBoxService;
        this.pinActionsService = pinActionsService;
        this.navigationService = navigationService;
        this.speEventUiHandlingService = speEventUiHandlingService;
        this.localizationService = localizationService;

        Logger = NullLogger.Instance;

        ViewTitle = localizationService.GetLocalizedText("InitializePinViewModel_ViewTitle");

        InitializeProperties();
        InitializeCommands();
    }

    public void Run(NavigationContext args)
    {
        // Validation errors left from an earlier run are cleared before the new parameters and
        // empty inputs are set.
        ClearValidationErrors();
        // This must come before SetupUiByInputParams, which reads PinInfo, ProIdQMode and
        // IsPinPadReader as set here.
        GetRunParams(args);
        ClearPinInputs();

        SetupUiByInputParams();
        IsPinFocused = true;

        // The command's state is re-queried once the flags are final; CanExecuteInitializePin
        // returns false whenever IsPinPadReader is true.
        RaiseCanExecuteChanged();
        // A PIN-pad reader needs no typed input, so the operation starts straight away and the
        // user enters the values on the reader.
        if (IsPinPadReader)
        {
            ExecuteInitializePin();
        }
    }

    /// <summary>
    /// Picks localized texts for the current reader kind and card type. The second instruction
    /// comes from one of four keys: PIN pad or common reader, each with a ProIdQ variant. Labels,
    /// tooltips and lengths are filled only for a standard reader, because only that reader shows
    /// input boxes.
    /// </summary>
    private void SetupUiByInputParams()
    {
        PinInfo pinInfo = PinInfo!;
        PinType pinType = PinInfo!.Type;

        if (IsPinPadReader)
        {
            InstructionText = localizationService.GetLocalizedText(
                "InitializePinViewModel_InstructionText1",
                pinType);

            InstructionText2 = localizationService.GetLocalizedText(
                ProIdQMode
                    ? "InitializePinViewModel_InstructionText2_PinPadReader_ProIdQ"
                    : "InitializePinViewModel_InstructionText2_PinPadReader",
                pinType);
        }
        else
        {
            InstructionText = localizationService.GetLocalizedText(
                "InitializePinViewModel_InstructionText1",
                pinType);

            InstructionText2 = localizationService.GetLocalizedText(
                ProIdQMode
                    ? "InitializePinViewModel_InstructionText2_CommonReader_ProIdQ"
                    : "InitializePinViewModel_InstructionText2_CommonReader",
                pinType);

            // standardReaderInputGroup
            PinLabel = $"{pinType}:";
            
            NewPinLabel = localizationService.GetLocalizedText(
                "ChangePinViewModel_NewPinLabel",
                pinType);

            NewPin2Label = localizationService.GetLocalizedText(
                "ChangePinViewModel_NewPin2Label",
                pinType);

            // The lengths come from the PIN actions service and are used only as tooltip text
            // here; the validation regex asks for them again separately.
            int minLength = pinActionsService.GetMinLength(pinInfo);
            int maxLength = pinActionsService.GetMaxLength(pinInfo);
            string minLengthStr = minLength.ToString();
            string maxLengthStr = maxLength.ToString();
            // PinHex values are described as hex characters and every other PIN type as digits.
            string subjectTextOne = pinType == PinType.PinHex
                ? localizationService.GetLocalizedText("ChangePinViewModel_HexChars")
                : localizationService.GetLocalizedText("ChangePinViewModel_Digits");

            // For an unknown card the length range is not shown as numbers: the minimum becomes
            // empty and the maximum slot holds the localized "not known" text.
            if (pinInfo.Card.IsUnknownCard())
            {
                Logger.Debug("IsUnknownCard - Bypassing: UnblockPinViewModel - SetupUiByInputParams - GetPinVisualInfo - PinToolTip, NewPinToolTip, NewPin2ToolTip");
                string pinAttempts = localizationService.GetLocalizedText("PinTextService_PinVisualInfo_PinLength_Notknown");

                minLengthStr = string.Empty;
                maxLengthStr = pinAttempts;
            }

            string pinToolTip = localizationService.GetLocalizedText("ChangePinViewModel_PinTooltip");
            // The tooltip format takes four arguments in this order: type name, minimum, maximum
            // and character kind. For example, with a minimum of 4, a maximum of 8 and a non-hex
            // type, the arguments are the capitalized type name, "4", "8" and the digits text.
            // Only this tooltip capitalizes the type name.
            PinToolTip = string.Format(pinToolTip, FirstCharToUpper(pinType.ToString()), minLengthStr, maxLengthStr, subjectTextOne);

            string newPinToolTip = localizationService.GetLocalizedText("ChangePinViewModel_NewPinTooltip");
            NewPinToolTip = string.Format(newPinToolTip, pinType, minLengthStr, maxLengthStr, subjectTextOne);

            string newPin2ToolTip = localizationService.GetLocalizedText("ChangePinViewModel_NewPin2Tooltip");
            NewPin2ToolTip = string.Format(newPin2ToolTip, pinType, minLengthStr, maxLengthStr, subjectTextOne);
        }

        // Replaces the constructor's generic title with one that includes the PIN type; the
        // ViewTitle setter also raises TitleText.
        ViewTitle = localizationService.GetLocalizedText("InitializePinViewModel_ViewTitle", pinType);
    }

    /// <summary>
    /// The first form always comes from GetPinObjectFirstFormText. The second form differs only for
    /// PinHex, which uses GetPinObjectSecondFormText; every other type falls back to the first
    /// form.
    /// </summary>
    private string LocalizePinType(PinType pinType, bool firstForm = true)
    {
        if (firstForm)
        {
            return localizationService.GetPinObjectFirstFormText(pinType);
        }

        // Second Form
        return pinType switch
        {
            PinType.PinHex => localizationService.GetPinObjectSecondFormText(pinType),
            _ => localizationService.GetPinObjectFirstFormText(pinType)
        };
    }

    /// <summary>
    /// Upper-cases the first character with the current culture and copies the rest unchanged, so
    /// "pinHex" becomes "PinHex". Null or empty input throws ArgumentException.
    /// </summary>
    public static string FirstCharToUpper(string input) =>
        string.IsNullOrEmpty(input)
            ? throw new ArgumentException("parameter empty", nameof(input))
            : input.First().ToString().ToUpper() + String.Join("", input.Skip(1));

    /// <summary>
    /// ObjectContext must be a CardInfoViewModel, and the "InitPin" parameter must hold a non-null
    /// PinInfo; otherwise ArgumentOutOfRangeException is thrown before any flag is changed.
    /// </summary>
    private void GetRunParams(NavigationContext args)
    {
        // CardInfoViewModel
        cardContext = args.ObjectContext as CardInfoViewModel
            ?? throw new ArgumentOutOfRangeException(nameof(args.ObjectContext), "ObjectContext should be of type CardInfoViewModel");

        // PinInfo
        var pinInfo = (PinInfo?)args?.Params["InitPin"];
        PinInfo = pinInfo
            ?? throw new ArgumentOutOfRangeException(nameof(args.Params), "ChangePin parameter not found");
        PinType = PinInfo.Type;
        // ProIdQ cards take their own instruction texts, and on a standard reader they take the
        // old value from the Pin box instead of from NewPin.
        ProIdQMode = cardContext.CardInfo!.Type == Card.Info.CardType.ProIdQ;
        // A null IsPinpadSupported is treated as a standard reader.
        IsPinPadReader = cardContext.CardInfo.IsPinpadSupported ?? false;

        // log
        Logger.Debug($"CardInfo.IsPinpadSupported={cardContext!.CardInfo!.IsPinpadSupported}");

        // The regex is built from the local pinInfo, which is the same value just assigned to
        // PinInfo.
        ValidPinValidationRegex = CreatePinValueValidationRegex(pinInfo);
    }

    /// <summary>
    /// The pattern admits letters, digits, '*' and the listed special characters. Its length
    /// quantifier is {0,max}, using only the service's maximum; for example, a maximum of 8 gives
    /// {0,8}, which matches an empty string through an 8-character string.
    /// </summary>
    private Regex CreatePinValueValidationRegex(PinInfo pinInfo)
    {
        Guard.ThrowIfNull(pinInfo, nameof(pinInfo));
        int minLength = pinActionsService.GetMinLength(pinInfo);
        int maxLength = pinActionsService.GetMaxLength(pinInfo);

        // Pin - two character sets are allowed:
        // 1) [A-Za-z0-9]:
        //    contains all lowercase and uppercase letters and numbers (A-Z, a-z, 0-9).
        // 2) [.!@$%^&(){}[]:;<>,.?/~_+-=|\]
        //    contains special characters typically used in passwords (. ! @ $ % ^ & ( ) { } [ ] : ; < > , . ? /~_+ - = | \).

        var validationRegex = new Regex("^[A-Za-z0-9*.!@$%^&(){}\\[\\]:;<>,.?/~_+\\-=|\\\\]{0," + maxLength + "}$");
        return validationRegex;
    }

    /// <summary>
    /// While activated, any property change on the main window context, such as its busy state,
    /// re-queries CanExecute, because IsBusy reads straight from that context.
    /// </summary>
    public void Activate()
    {
        mainWindowContext.PropertyChanged += MainWindowContext_PropertyChanged;
    }

    private void MainWindowContext_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Must be paired with Activate. Without it, the context keeps this view model attached to its
    /// PropertyChanged event.
    /// </summary>
    public void Deactivate()
    {
        mainWindowContext.PropertyChanged -= MainWindowContext_PropertyChanged;
    }

    /// <summary>
    /// Inicializace property
    /// </summary>
    private void InitializeProperties()
    {
    }

    /// <summary>
    /// Vynuluje textové buňky
    /// </summary>
    private void ClearPinInputs()
    {
        // Each assignment raises PropertyChanged when the value was not already null, which
        // through the override also re-queries the command.
        Pin = null;
        NewPin = null;
        NewPin2 = null;
    }

    private void InitializeCommands()
    {
        // The command is created once. CanExecuteInitializePin gates only the standard reader
        // path, because it returns false on a PIN-pad reader.
        InitializePinCommand = new RelayCommand(execute: ExecuteInitializePin, canExecute: CanExecuteInitializePin);

        RegisterCommand(nameof(InitializePinCommand), () => InitializePinCommand);
    }

    private bool CanExecuteInitializePin()
    {
        var readerInfo = cardContext?.CardInfo!;
        var pin = PinInfo!;
        // Enabled only when there are no validation errors, the reader has no PIN pad, the main
        // window is not busy and the service allows initializing this PIN object for the card.
        return !HasErrors && !IsPinPadReader && !IsBusy && pinActionsService.CanInitializePinObject(readerInfo, pin);
    }

    /// <summary>
    /// This is async void because it serves as the command's execute delegate. Each path handles
    /// exceptions raised inside its own try block and resumes on the captured context.
    /// </summary>
    private async void ExecuteInitializePin()
    {
        if (IsPinPadReader)
        {
            await InitializePinWithPinPadReader().ConfigureAwait(true);
        }
        else
        {
            await InitializePinWithStandardReader().ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Typed PIN values are sent through ChangePinAsync under a busy indicator. The finally block
    /// clears all three input boxes whatever the outcome, including a cancellation.
    /// </summary>
    private async Task InitializePinWithStandardReader()
    {
        var readerInfo = cardContext.ReaderInfo!;
        var pin = PinInfo!;

        // Focus is cleared first so that later setting IsPinFocused to true in the error handling
        // is a real change and raises a notification.
        IsPinFocused = false;

        try
        {
            try
            {
                using (var busyDialog = mainWindowContext.ShowBusyIndicator(localizationService.GetLocalizedText("ProgressIndicator_PinObjectInit", PinType), false))
                {
                    var ascii = Encoding.ASCII;
                    // On ProIdQ cards the entered current PIN is the old value; on other cards the
                    // new PIN is passed as both the old and the new value. Both are ASCII-encoded,
                    // which the validation regex's character set fits.
                    var oldPinBytes = ProIdQMode ? ascii.GetBytes(Pin!) : ascii.GetBytes(NewPin!);
                    var newPinBytes = ascii.GetBytes(NewPin!);
                    var changePinResult = await pinActionsService.ChangePinAsync(
                        readerInfo,
                        pin,
                        oldPinBytes,
                        newPinBytes,
                        0).ConfigureAwait(true);
                    
                    // Only CardAuthStatus.Verified counts as success; every other status goes to
                    // HandleChangePinError after the indicator is hidden.
                    if (IsPinChanged(changePinResult))
                    {
                        // The navigation tree is rebuilt for this card's navigation id before the
                        // success message is shown.
                        await mainWindowContext.RefreshTree(true, cardContext.NavigationId).ConfigureAwait(true);

                        busyDialog?.Dispose(); // BusyIndicator should be hidden before MessageBox
                        dialogBoxService.Show(mainWindowContext.MainWindow,
                            localizationService.GetLocalizedText("Messages_Info_PinObjectInitSuccess", PinType),
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                    }
                    else
                    {
                        busyDialog?.Dispose(); // BusyIndicator should be hidden before MessageBox
                        await HandleChangePinError(changePinResult, pin).ConfigureAwait(true);
                    }
                }
            }
            catch (CardException exc)
            {
                // This returns without a refresh, message or navigation, but the outer finally
                // still clears the inputs.
                if (exc.Reason == CardExceptionReason.OperationCancelled)
                {
                    // pin change cancelled on card reader - no error handling
                    return;
                }

                // Each failure branch refreshes the card properties, reports through the service
                // with the localized failure text, and then returns to the PIN detail view.
                await RefreshTreeCardInfo().ConfigureAwait(true);
                pinActionsService.HandleException(mainWindowContext.MainWindow,
                    localizationService.GetLocalizedText("Messages_Error_PinObjectInitFailed", PinType), 
                    exc);
                NavigateSamePin(PinInfo!);
            }
            catch (Win32Exception exc)
            {
                await RefreshTreeCardInfo().ConfigureAwait(true);
                pinActionsService.HandleException(mainWindowContext.MainWindow,
                    localizationService.GetLocalizedText("Messages_Error_PinObjectInitFailed", PinType),
                    exc);
                NavigateSamePin(PinInfo!);
            }
            catch (Exception exc)
            {
                await RefreshTreeCardInfo().ConfigureAwait(true);
                pinActionsService.HandleException(mainWindowContext.MainWindow,
                    localizationService.GetLocalizedText("Messages_Error_PinObjectInitFailed", PinType),
                    exc);
                NavigateSamePin(PinInfo!);
            }
        }
        finally
        {
            ClearPinInputs();
        }
    }

    /// <summary>
    /// Forwards SPE events raised by the PIN-pad reader to the UI handling service, passing the
    /// current PinInfo as both of its PIN arguments.
    /// </summary>
    private void HandleSpeEvent(SpeEventBase speEvent)
    {
        speEventUiHandlingService.HandleSpeEvent(speEvent, PinInfo, PinInfo);
    }

    /// <summary>
    /// Reloads the card's properties through the main window context, so that status-driven dialogs
    /// and attempt counts use current card data.
    /// </summary>
    private async Task RefreshTreeCardInfo()
    {
        await mainWindowContext.RefreshProperties(cardContext).ConfigureAwait(true);
    }

    /// <summary>
    /// No values are typed on this path; the reader prompts for them, and its events are routed to
    /// HandleSpeEvent. This method is also re-entered from HandleChangePinError when the user
    /// accepts a repeat.
    /// </summary>
    private async Task InitializePinWithPinPadReader()
    {
        var readerInfo = cardContext.ReaderInfo!;
        var pin = PinInfo!;

        try
        {
            // Both PIN byte arguments are null because the values are entered on the PIN pad.
            var changePinResult =
                await pinActionsService.InitializePinAsync(readerInfo,
                    pin,
                    null,
                    null,
                    0,
                    new SpeEventDelegate(HandleSpeEvent)).ConfigureAwait(true);

            if (IsPinChanged(changePinResult))
            {
                await mainWindowContext.RefreshTree(true, cardContext.NavigationId).ConfigureAwait(true);

                dialogBoxService.Show(mainWindowContext.MainWindow,
                    localizationService.GetLocalizedText("Messages_Info_PinObjectInitSuccess", PinType),
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            else
            {
                await HandleChangePinError(changePinResult, pin).ConfigureAwait(true);
            }
        }
        catch (CardException exc)
        {
            if (exc.Reason == CardExceptionReason.OperationCancelled)
            {
                // pin change cancelled on card reader - no error handling
                return;
            }

            await RefreshTreeCardInfo().ConfigureAwait(true);
            pinActionsService.HandleException(mainWindowContext.MainWindow,
                localizationService.GetLocalizedText("Messages_Error_PinObjectInitFailed", PinType),
                exc);
            NavigateSamePin(PinInfo!);
        }
        catch (Win32Exception exc)
        {
            await RefreshTreeCardInfo().ConfigureAwait(true);
            pinActionsService.HandleException(mainWindowContext.MainWindow,
                localizationService.GetLocalizedText("Messages_Error_PinObjectInitFailed", PinType), 
                exc);
            NavigateSamePin(PinInfo!);
        }
        catch (Exception exc)
        {
            await RefreshTreeCardInfo().ConfigureAwait(true);
            pinActionsService.HandleException(mainWindowContext.MainWindow,
                localizationService.GetLocalizedText("Messages_Error_PinObjectInitFailed", PinType), 
                exc);
            NavigateSamePin(PinInfo!);
        }
        finally
        {
            ClearPinInputs();
        }
    }

    /// <summary>
    /// Success means exactly the Verified status.
    /// </summary>
    private bool IsPinChanged(ChangePinResult changeResult) =>
        changeResult.Status == CardAuthStatus.Verified;

    /// <summary>
    /// Handles the statuses Blocked, VerificationError and Failed in turn; any other status is
    /// logged and, on a PIN pad, offers a repeat. Blocked and VerificationError refresh the card
    /// properties first.
    /// </summary>
    private async Task HandleChangePinError(ChangePinResult changeResult, PinInfo pinInfo)
    {
        var status = changeResult.Status;

        // The attempts text from an earlier failure is hidden first, and only the
        // VerificationError branch shows it again.
        AttemptsRemainingText = null;
        AttemptsRemainingTextVisible = false;

        if (status == CardAuthStatus.Blocked)
        {
            // refresh Pins
            await RefreshTreeCardInfo().ConfigureAwait(true);

            // The first unblock permission that is not a PinHex object is chosen to unblock this
            // PIN.
            var unblockPin = PinInfo?.UnblockPermission?.FirstOrDefault(p => p.Type != PinType.PinHex);
            if (unblockPin is not null)
            {
                var unblockPinType = PinType;
                var unblockByPinType = unblockPin.Type;
                // If the unblocking PIN is valid, the user is asked whether to unblock now, with
                // No as the default. Yes opens the unblock view; No returns to this PIN's detail.
                if (cardContext.CardInfo!.GetIsPinValid(unblockPin))
                {
                    var msg = localizationService.GetLocalizedText("Messages_Question_UnblockPermissionObjectValid", unblockPinType, unblockByPinType);
                    var dialogResult = dialogBoxService.Show(
                        mainWindowContext.MainWindow,
                        msg,
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning,
                        MessageBoxResult.No);
                    if (dialogResult == MessageBoxResult.Yes)
                    {
                        NavigateUnblockPin(cardContext, PinInfo!, unblockPin);
                    }
                    else
                    {
                        NavigateSamePin(PinInfo!);
                    }
                }
                else
                {
                    dialogBoxService.Show(
                        mainWindowContext.MainWindow,
                        localizationService.GetLocalizedText("Messages_Error_UnblockPermissionObjectInvalid", PinType, unblockByPinType),
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);

                    // If the unblocking PIN is not valid, no navigation happens here; the
                    // unblocking PIN is selected in the tree instead.
                    SelectPinInNavigationTree(unblockPin);
                }
            }
            else
            {
                dialogBoxService.Show(
                    mainWindowContext.MainWindow,
                    localizationService.GetLocalizedText("Messages_Error_UnblockPermissionObjectNotFound", PinType),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                NavigateSamePin(PinInfo!);
            }
        }
        else if (status == CardAuthStatus.VerificationError)
        {
            // refresh Pins
            await RefreshTreeCardInfo().ConfigureAwait(true);

            // The count is captured from the result, but for an unknown card it is replaced with
            // the localized "not known" text.
            var attempts = changeResult.AttemptsRemaining;

            dialogBoxService.Show(
                mainWindowContext.MainWindow,
                localizationService.GetLocalizedText("Messages_Error_PinObjectChange_WrongEntry", PinType),
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            if (pinInfo.Card.IsUnknownCard())
            {
                Logger.Debug("IsUnknownCard - Bypassing: InitializePinViewModel - HandleChangePinError - WrongEntry");
                string pinAttempts = localizationService.GetLocalizedText("PinTextService_PinVisualInfo_PinAttempts_Notknown");
                AttemptsRemainingText = localizationService.GetLocalizedText("ChangePinViewModel_AttemptsRemainingText", PinType, pinAttempts);
            }
            else
            {
                AttemptsRemainingText = localizationService.GetLocalizedText("ChangePinViewModel_AttemptsRemainingText", PinType, attempts);
            }
            AttemptsRemainingTextVisible = true;
            // The view stays open with focus on the PIN box, so the user can type again without
            // navigating away.
            IsPinFocused = true;
        }
        else if (status == CardAuthStatus.Failed)
        {
            Logger.Debug($"Hodnotu {PinType} se nepodařilo změnit. Chyba: {status}");
            NavigateSamePin(PinInfo!);
        }
        else
        {
            // For an unexpected status, a PIN-pad reader offers a repeat with Yes as the default.
            // Yes runs the PIN-pad path again, which may reach this branch again; No returns to
            // the detail view.
            Logger.Warn($"Hodnotu {PinType} se nepodařilo změnit. Chyba: {status}");

            if (IsPinPadReader)
            {
                var msg = localizationService.GetLocalizedText("Messages_Question_PinObjectChangeRepeat", PinType);
                var dialogResult = dialogBoxService.Show(
                    mainWindowContext.MainWindow,
                    msg,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning,
                    MessageBoxResult.Yes);
                if (dialogResult == MessageBoxResult.Yes)
                {
                    await InitializePinWithPinPadReader().ConfigureAwait(true);
                }
                else
                {
                    NavigateSamePin(PinInfo!);
                }
            }
            else
            {
                // On a standard reader the view stays open and focus returns to the PIN input.
                IsPinFocused = true;
            }
        }
    }

    /// <inheritdoc />
    protected override void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
    {
        // The base notification is raised first. Then every property change, including each input
        // keystroke bound to Pin, NewPin or NewPin2, re-evaluates the command's CanExecute.
        base.RaisePropertyChanged(propertyName);

        RaiseCanExecuteChanged();
    }

    private void SelectPinInNavigationTree(PinInfo pinInfo)
    {
        if (pinInfo == null)
        {
            return;
        }

        // The PIN view model is found in the card's Pins list by comparing PinInfo with ==. If
        // nothing matches, only a warning is logged.
        var pinViewModel = cardContext.Pins.FirstOrDefault(p => p.PinInfo == pinInfo);
        if (pinViewModel == null)
        {
            Logger.Warn($"{pinInfo.Type} view not found in navigation tree");
            return;
        }

        mainWindowContext.TreeSelectedItem = pinViewModel;
    }


    private void NavigateUnblockPin(CardInfoViewModel context, PinInfo unblockedPinObject, PinInfo unblockByPinObject)
    {
        var unblockedPin = unblockedPinObject;
        var unblockByPin = unblockByPinObject;
        // The unblock view receives the card context and two parameters: "UnblockedPin" is this
        // blocked PIN, and "UnblockedByPin" is the PIN that unblocks it.
        navigationService.ShowContentView<UnblockPinView>(
            new NavigationContext
            {
                ObjectContext = context,
                Params = new Dictionary<string, object>
                {
                    { "UnblockedPin", unblockedPin },
                    { "UnblockedByPin", unblockByPin }
                }
            },
            true);
    }

    private void NavigateSamePin(PinInfo pinInfo)
    {
        var pinViewModel = cardContext.Pins.FirstOrDefault(p => p.PinInfo == pinInfo);
        if (pinViewModel == null)
        {
            // Unlike SelectPinInNavigationTree, a missing match throws here. This matters because
            // the method is called from inside catch blocks.
            throw new InvalidOperationException("Pin info view model not found");
        }

        navigationService.ShowContentView<PinDetailView>(new NavigationContext
        {
            ObjectContext = pinViewModel
        }, true);
    }

    #region Visual and Run Params

    /// <summary>
    /// TitleText mirrors ViewTitle, which is why the ViewTitle setter raises both names.
    /// </summary>
    public string? TitleText => ViewTitle;

    public string? TitleImage => "GeneralImage";

    public string? ViewTitle
    {
        get => viewTitle;
        set
        {
            if (string.Equals(viewTitle, value, StringComparison.Ordinal))
            {
                return;
            }

            viewTitle = value;
            RaisePropertyChanged(nameof(TitleText));
            RaisePropertyChanged(nameof(ViewTitle));
        }
    }

    public bool IsPinFocused
    {
        get => isPinFocused;
        set
        {
            if (isPinFocused == value)
            {
                return;
            }

            isPinFocused = value;
            RaisePropertyChanged(nameof(IsPinFocused));
        }
    }

    public PinInfo? PinInfo
    {
        get => pinInfo;
        private set
        {
            if (Equals(pinInfo, value))
            {
                return;
            }

            pinInfo = value;
            RaisePropertyChanged(nameof(PinInfo));
        }
    }

    public PinType PinType
    {
        get => pinType;
        private set
        {
            if (pinType == value)
            {
                return;
            }

            pinType = value;
            RaisePropertyChanged(nameof(PinType));
        }
    }

    public string? PinLabel
    {
        get => pinLabel;
        set
        {
            if (string.Equals(pinLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            pinLabel = value;
            RaisePropertyChanged(nameof(PinLabel));
        }
    }

    public string? NewPinLabel
    {
        get => newPinLabel;
        set
        {
            if (string.Equals(newPinLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            newPinLabel = value;
            RaisePropertyChanged(nameof(NewPinLabel));
        }
    }

    public string? NewPin2Label
    {
        get => newPin2Label;
        set
        {
            if (string.Equals(newPin2Label, value, StringComparison.Ordinal))
            {
                return;
            }

            newPin2Label = value;
            RaisePropertyChanged(nameof(NewPin2Label));
        }
    }

    public string? PinToolTip
    {
        get => pinToolTip;
        set
        {
            if (string.Equals(pinToolTip, value, StringComparison.Ordinal))
            {
                return;
            }

            pinToolTip = value;
            RaisePropertyChanged(nameof(PinToolTip));
        }
    }

    public string? NewPinToolTip
    {
        get => newPinToolTip;
        set
        {
            if (string.Equals(newPinToolTip, value, StringComparison.Ordinal))
            {
                return;
            }

            newPinToolTip = value;
            RaisePropertyChanged(nameof(NewPinToolTip));
        }
    }

    public string? NewPin2ToolTip
    {
        get => newPin2ToolTip;
        set
        {
            if (string.Equals(newPin2ToolTip, value, StringComparison.Ordinal))
            {
                return;
            }

            newPin2ToolTip = value;
            RaisePropertyChanged(nameof(NewPin2ToolTip));
        }
    }

    public string? InstructionText
    {
        get => instructionText;
        set
        {
            if (string.Equals(instructionText, value, StringComparison.Ordinal))
            {
                return;
            }

            instructionText = value;
            RaisePropertyChanged(nameof(InstructionText));
        }
    }

    public string? InstructionText2
    {
        get => instructionText2;
        set
        {
            if (string.Equals(instructionText2, value, StringComparison.Ordinal))
            {
                return;
            }

            instructionText2 = value;
            RaisePropertyChanged(nameof(InstructionText2));
        }
    }

    public string? AttemptsRemainingText
    {
        get => attemptsRemainingText;
        set
        {
            if (string.Equals(attemptsRemainingText, value, StringComparison.Ordinal))
            {
                return;
            }

            attemptsRemainingText = value;
            RaisePropertyChanged(nameof(AttemptsRemainingText));
        }
    }

    public bool AttemptsRemainingTextVisible
    {
        get => attemptsRemainingTextVisible;
        set
        {
            if (attemptsRemainingTextVisible == value)
            {
                return;
            }

            attemptsRemainingTextVisible = value;
            RaisePropertyChanged(nameof(AttemptsRemainingTextVisible));
        }
    }

    public bool ProIdQMode
    {
        get => proIdQMode;
        private set
        {
            if (proIdQMode == value)
            {
                return;
            }

            proIdQMode = value;
            RaisePropertyChanged(nameof(ProIdQMode));
        }
    }

    /// <summary>
    /// Pin, NewPin and NewPin2 are marked Required for validation, and ClearPinInputs resets all
    /// three to null.
    /// </summary>
    [Required]
    public string? Pin
    {
        get => pin;
        set
        {
            if (string.Equals(pin, value, StringComparison.Ordinal))
            {
                return;
            }

            pin = value;
            RaisePropertyChanged(nameof(Pin));
        }
    }

    [Required]
    public string? NewPin
    {
        get => newPin;
        set
        {
            if (string.Equals(newPin, value, StringComparison.Ordinal))
            {
                return;
            }

            newPin = value;
            RaisePropertyChanged(nameof(NewPin));
        }
    }

    [Required]
    public string? NewPin2
    {
        get => newPin2;
        set
        {
            if (string.Equals(newPin2, value, StringComparison.Ordinal))
            {
                return;
            }

            newPin2 = value;
            RaisePropertyChanged(nameof(NewPin2));
        }
    }

    /// <summary>
    /// Rebuilt on each Run from the current PIN's maximum length.
    /// </summary>
    public Regex ValidPinValidationRegex
    {
        get => validPinValidationRegex;
        private set
        {
            if (Equals(validPinValidationRegex, value))
            {
                return;
            }

            validPinValidationRegex = value;
            RaisePropertyChanged(nameof(ValidPinValidationRegex));
        }
    }

    public bool IsPinPadReader
    {
        get => isPinPadReader;
        set
        {
            if (isPinPadReader == value)
            {
                return;
            }

            isPinPadReader = value;
            RaisePropertyChanged(nameof(IsPinPadReader));
        }
    }

    /// <summary>
    /// This has no backing field and raises no change of its own; the command learns of busy
    /// changes through the main window context handler attached in Activate.
    /// </summary>
    public bool IsBusy => mainWindowContext.IsBusy;

    public RelayCommand InitializePinCommand
    {
        get => initializePinCommand;
        private set
        {
            if (Equals(initializePinCommand, value))
            {
                return;
            }

            initializePinCommand = value;
            RaisePropertyChanged(nameof(InitializePinCommand));
        }
    }

    public const byte[]? PinPadReaderChangePinParamValue = null;

    private ILogger logger = null!;
    private string? viewTitle;
    private bool isPinFocused;
    private PinInfo? pinInfo;
    private PinType pinType;
    private string? pinLabel;
    private string? newPinLabel;
    private string? newPin2Label;
    private string? pinToolTip;
    private string? newPinToolTip;
    private string? newPin2ToolTip;
    private string? instructionText;
    private string? instructionText2;
    private string? attemptsRemainingText;
    private bool attemptsRemainingTextVisible;
    private bool proIdQMode;
    private string? pin;
    private string? newPin;
    private string? newPin2;
    /// <summary>
    /// Assigned in GetRunParams; it holds null until the first Run.
    /// </summary>
    private Regex validPinValidationRegex = null!;
    private bool isPinPadReader;
    private RelayCommand initializePinCommand = null!;

    #endregion Visual and Run Params
}
