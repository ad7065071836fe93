using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Configuration;
using Welmeno.CardManager.Extensions;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Views;
using LocalizationKeys = Welmeno.CardManager.Resources.StringResourceKeys;
using ViewModelParameterKeys = Welmeno.CardManager.Services.NavigationParameterNames;

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

namespace Welmeno.CardManager.ViewModels;

#pragma warning disable CA1707 // Identifiers should not contain underscores

/// <summary>
///     Provides the view model for performing a remote unblock operation on a refillable pin.
///     <remarks>
///         UI Control - VM Parameter contains CardInfoViewModel.
///         <br />
///         <br />m_usr_221_V4.00 - Odblokování e-mailem
///         <br />
///     </remarks>
/// </summary>
public class RemoteUnblockPinViewModel : ViewModelBase, IRemoteUnblockPinViewModel, IActivateAwareViewModel, IWithTitleViewModel
{
  private readonly IConfigurationManager configurationManager;

  #region Fields

  private CardInfoViewModel cardContext;
  private IDialogBoxService dialogBoxService;
  private ILocalizationService _loc;

  private IMainWindowContext mainWindowContext;

  private INavigationService navigationService;
  private IPinActionsService pinActionsService;
  private ISpeEventUiHandlingService speEventUiHandlingService; //m_usr_247_V4.00

  #endregion Fields

  /// <summary>
  /// Initializes a new instance of the <see cref="RemoteUnblockPinViewModel"/> class.
  /// </summary>
  /// <param name="mainWindowContext">The main window context.</param>
  /// <param name="navigationService">The navigation service.</param>
  /// <param name="dialogBoxService">The dialog box service.</param>
  /// <param name="pinActionsService">The PIN actions service.</param>
  /// <param name="dispatcherProvider">The dispatcher provider for UI thread marshalling.</param>
  /// <param name="localizationService">The localization service.</param>
  public RemoteUnblockPinViewModel(IMainWindowContext mainWindowContext
                                 , INavigationService navigationService
                                 , IDialogBoxService dialogBoxService
                                 , IPinActionsService pinActionsService
                                 , IDispatcherProvider dispatcherProvider
                                 , ISpeEventUiHandlingService speEventUiHandlingService
                                 , ILocalizationService localizationService
                                 , IConfigurationManager configurationManager)
  {
    Guard.ThrowIfNull(mainWindowContext);
    Guard.ThrowIfNull(navigationService);
    Guard.ThrowIfNull(dialogBoxService);
    Guard.ThrowIfNull(pinActionsService);
    Guard.ThrowIfNull(dispatcherProvider);
    _ = Guard.ThrowIfNull(speEventUiHandlingService); //m_usr_247_V4.00
    _ = Guard.ThrowIfNull(localizationService);
    Guard.ThrowIfNull(configurationManager);

    this.mainWindowContext = mainWindowContext;
    this.navigationService = navigationService;
    this.dialogBoxService = dialogBoxService;
    this.pinActionsService = pinActionsService;
    this.speEventUiHandlingService = speEventUiHandlingService;
    this.configurationManager = configurationManager;
    _loc = localizationService;

    // Starts with a no-op logger so logging calls never need a null check. A container can replace
    // it later through the Logger property setter.
    Logger = global::Castle.Core.Logging.NullLogger.Instance;
    ViewTitle = localizationService.GetLocalizedText("RemoteUnblockPinView_Title");

    this.InitializeProperties();
    this.InitializeCommands();
  }

  /// <summary>
  /// Every property change also re-evaluates command availability, so setting NewPin,
  /// CryptogramText or the session immediately re-enables or disables the buttons.
  /// </summary>
  protected override void RaisePropertyChanged(string? propertyName = null)
  {
    base.RaisePropertyChanged(propertyName);
    this.RaiseCanExecuteChanged();
  }

  private global::Castle.Core.Logging.ILogger logger;

  /// <summary>
  /// Gets or sets the logger instance used for logging messages and events.
  /// </summary>
  public global::Castle.Core.Logging.ILogger Logger
  {
    get => this.logger;
    set
    {
      if (Equals(this.logger, value))
      {
        return;
      }

      this.logger = value;
      this.RaisePropertyChanged(nameof(this.Logger));
    }
  }

  #region Properties

  /// <summary>
  /// Gets the title text used for the dialog box header.
  /// </summary>
  public string TitleText => this.ViewTitle;

  /// <summary>
  /// Gets the title image resource key used for the dialog box header.
  /// </summary>
  public string TitleImage => "GeneralImage";

  private string instructionText;

  /// <summary>
  /// Gets the instruction text.
  /// </summary>
  public string InstructionText
  {
    get => this.instructionText;
    private set
    {
      if (string.Equals(this.instructionText, value, StringComparison.Ordinal))
      {
        return;
      }

      this.instructionText = value;
      this.RaisePropertyChanged(nameof(this.InstructionText));
    }
  }

  private string instructionText1;

  /// <summary>
  /// Gets the instruction text1.
  /// </summary>
  public string InstructionText1
  {
    get => this.instructionText1;
    private set
    {
      if (string.Equals(this.instructionText1, value, StringComparison.Ordinal))
      {
        return;
      }

      this.instructionText1 = value;
      this.RaisePropertyChanged(nameof(this.InstructionText1));
    }
  }

  private string instructionText2;

  /// <summary>
  /// Gets the instruction text2.
  /// </summary>
  public string InstructionText2
  {
    get => this.instructionText2;
    private set
    {
      if (string.Equals(this.instructionText2, value, StringComparison.Ordinal))
      {
        return;
      }

      this.instructionText2 = value;
      this.RaisePropertyChanged(nameof(this.InstructionText2));
    }
  }

  private string operatorContactInfo;

  /// <summary>
  /// Gets the operator contact info text.
  /// </summary>
  public string OperatorContactInfo
  {
    get => this.operatorContactInfo;
    private set
    {
      if (string.Equals(this.operatorContactInfo, value, StringComparison.Ordinal))
      {
        return;
      }

      this.operatorContactInfo = value;
      this.RaisePropertyChanged(nameof(this.OperatorContactInfo));
    }
  }

  private bool operatorContactInfoVisible;

  /// <summary>
  /// Gets a value indicating whether the operator contact info panel is visible.
  /// </summary>
  public bool OperatorContactInfoVisible
  {
    get => this.operatorContactInfoVisible;
    private set
    {
      if (this.operatorContactInfoVisible == value)
      {
        return;
      }

      this.operatorContactInfoVisible = value;
      this.RaisePropertyChanged(nameof(this.OperatorContactInfoVisible));
    }
  }

  private string viewTitle;

  public string ViewTitle
  {
    get => this.viewTitle;
    set
    {
      if (string.Equals(this.viewTitle, value, StringComparison.Ordinal))
      {
        return;
      }

      this.viewTitle = value;
      // TitleText is computed from ViewTitle, so both notifications are raised to keep the dialog
      // header bound to TitleText in step.
      this.RaisePropertyChanged(nameof(this.TitleText));
      this.RaisePropertyChanged(nameof(this.ViewTitle));
    }
  }

  private bool isPinPadReader;

  /// <summary>
  /// Gets or sets a value indicating whether the current Reader object is PinPad Reader.
  /// </summary>
  public bool IsPinPadReader
  {
    get => this.isPinPadReader;
    set
    {
      if (this.isPinPadReader == value)
      {
        return;
      }

      this.isPinPadReader = value;
      this.RaisePropertyChanged(nameof(this.IsPinPadReader));
    }
  }

  private bool isChallengeInfoVisible;

  /// <summary>
  /// Gets or sets a value indicating whether the challenge info is visible.
  /// </summary>
  public bool IsChallengeInfoVisible
  {
    get => this.isChallengeInfoVisible;
    set
    {
      if (this.isChallengeInfoVisible == value)
      {
        return;
      }

      this.isChallengeInfoVisible = value;
      this.RaisePropertyChanged(nameof(this.IsChallengeInfoVisible));
    }
  }
  /// <summary>
  ///   Gets a value indicating whether the main window is busy.
  /// </summary>
  public bool IsBusy => this.mainWindowContext.IsBusy;

  private string newPin;

  /// <summary>
  ///   Gets or sets the new PIN.
  /// </summary>
  [Required(AllowEmptyStrings = false, ErrorMessage = "Není zadán nový PIN")]
  public string NewPin
  {
    get => this.newPin;
    set
    {
      if (string.Equals(this.newPin, value, StringComparison.Ordinal))
      {
        return;
      }

      this.newPin = value;
      this.RaisePropertyChanged(nameof(this.NewPin));
    }
  }

  private string newPin2;
  /// <summary>
  ///   Gets or sets the second new PIN.
  /// </summary>
  [Required(AllowEmptyStrings = false, ErrorMessage = "Není zadán nový PIN podruhé")]
  public string NewPin2
  {
    get => this.newPin2;
    set
    {
      if (string.Equals(this.newPin2, value, StringComparison.Ordinal))
      {
        return;
      }

      this.newPin2 = value;
      this.RaisePropertyChanged(nameof(this.NewPin2));
    }
  }

  private string newPin2ToolTip;
  /// <summary>
  ///   Gets or sets the tool tip for the second new PIN input field.
  /// </summary>
  public string NewPin2ToolTip
  {
    get => this.newPin2ToolTip;
    set
    {
      if (string.Equals(this.newPin2ToolTip, value, StringComparison.Ordinal))
      {
        return;
      }

      this.newPin2ToolTip = value;
      this.RaisePropertyChanged(nameof(this.NewPin2ToolTip));
    }
  }

  private string newPinToolTip;
  /// <summary>
  ///   Gets or sets the tool tip for the new PIN input field.
  /// </summary>
  public string NewPinToolTip
  {
    get => this.newPinToolTip;
    set
    {
      if (string.Equals(this.newPinToolTip, value, StringComparison.Ordinal))
      {
        return;
      }

      this.newPinToolTip = value;
      this.RaisePropertyChanged(nameof(this.NewPinToolTip));
    }
  }

  private string newPin2Label;
  /// <summary>
  ///      Gets or sets the label for the second new PIN input field.
  /// </summary>
  public string NewPin2Label
  {
    get => this.newPin2Label;
    set
    {
      if (string.Equals(this.newPin2Label, value, StringComparison.Ordinal))
      {
        return;
      }

      this.newPin2Label = value;
      this.RaisePropertyChanged(nameof(this.NewPin2Label));
    }
  }

  private string challengeText;
  /// <summary>
  ///   Gets or sets the challenge text.
  /// </summary>
  public string ChallengeText
  {
    get => this.challengeText;
    set
    {
      if (string.Equals(this.challengeText, value, StringComparison.Ordinal))
      {
        return;
      }

      this.challengeText = value;
      this.RaisePropertyChanged(nameof(this.ChallengeText));
    }
  }

  private string cryptogramText;
  /// <summary>
  ///   Gets or sets the cryptogram text (remote unblock answer).
  /// </summary>
  public string CryptogramText
  {
    get => this.cryptogramText;
    set
    {
      if (string.Equals(this.cryptogramText, value, StringComparison.Ordinal))
      {
        return;
      }

      this.cryptogramText = value;
      this.RaisePropertyChanged(nameof(this.CryptogramText));
    }
  }

  private ChallengeSession challengeSession;

  private ChallengeSession ChallengeSession
  {
    get => this.challengeSession;
    set
    {
      if (Equals(this.challengeSession, value))
      {
        return;
      }

      this.challengeSession = value;
      this.RaisePropertyChanged(nameof(this.ChallengeSession));
    }
  }

  private string cardNumber;

  /// <summary>
  ///   Gets or sets the card number.
  ///   <remarks>
  ///     PAN karty (16 číslic) nebo Externí identifikátor karty
  ///   </remarks>
  /// </summary>
  public string CardNumber
  {
    get => this.cardNumber;
    private set
    {
      if (string.Equals(this.cardNumber, value, StringComparison.Ordinal))
      {
        return;
      }

      this.cardNumber = value;
      this.RaisePropertyChanged(nameof(this.CardNumber));
    }
  }

  private string newPinLabel;

  /// <summary>
  ///   Gets or sets the NewPinLabel.
  /// </summary>
  public string NewPinLabel
  {
    get => this.newPinLabel;
    set
    {
      if (string.Equals(this.newPinLabel, value, StringComparison.Ordinal))
      {
        return;
      }

      this.newPinLabel = value;
      this.RaisePropertyChanged(nameof(this.NewPinLabel));
    }
  }

  private PinInfo pinInfo;

  public PinInfo PinInfo
  {
    get => this.pinInfo;
    private set
    {
      if (Equals(this.pinInfo, value))
      {
        return;
      }

      this.pinInfo = value;
      this.RaisePropertyChanged(nameof(this.PinInfo));
    }
  }

  private PinType pinType;

  public PinType PinType
  {
    get => this.pinType;
    private set
    {
      if (this.pinType == value)
      {
        return;
      }

      this.pinType = value;
      this.RaisePropertyChanged(nameof(this.PinType));
    }
  }

  #endregion Properties

  #region Commands

  private RelayCommand generateChallengeCommand;

  /// <summary>
  ///   Gets the command that is used to generate challenge and request remote unblock operation.
  /// </summary>
  public RelayCommand GenerateChallengeCommand
  {
    get => this.generateChallengeCommand;
    private set
    {
      if (Equals(this.generateChallengeCommand, value))
      {
        return;
      }

      this.generateChallengeCommand = value;
      this.RaisePropertyChanged(nameof(this.GenerateChallengeCommand));
    }
  }

  private RelayCommand unblockPinCommand;

  /// <summary>
  /// Gets the command that is used to perform the remote unblock action for a PIN.
  /// </summary>
  public RelayCommand UnblockPinCommand
  {
    get => this.unblockPinCommand;
    private set
    {
      if (Equals(this.unblockPinCommand, value))
      {
        return;
      }

      this.unblockPinCommand = value;
      this.RaisePropertyChanged(nameof(this.UnblockPinCommand));
    }
  }

  #endregion Commands

  /// <summary>
  ///   Initializes the commands.
  /// </summary>
  private void InitializeCommands()
  {
    this.GenerateChallengeCommand = new RelayCommand(this.GenerateChallenge, this.CanGenerateChallenge);
    this.UnblockPinCommand = new RelayCommand(this.ExecuteUnblockPin, this.CanExecuteUnblockPin);

    this.RegisterCommand(nameof(this.GenerateChallengeCommand), () => this.GenerateChallengeCommand);
    this.RegisterCommand(nameof(this.UnblockPinCommand), () => this.UnblockPinCommand);
  }

  /// <summary>
  ///   Determines whether this instance can execute the unblock pin.
  /// </summary>
  private bool CanExecuteUnblockPin() => !this.HasErrors && !this.IsBusy && this.pinActionsService.CanRemoteUnblockPinObject(this.cardContext?.CardInfo, this.PinInfo);

  // EXECUTION OF UNBLOCK PIN
  /// <summary>
  ///   Executes unblock pin command action - for all types of devices (Reader or PinPadReader)
  /// </summary>
  private async void ExecuteUnblockPin()
  {
    // Async void command handler. Both branches catch their own exceptions in try/catch, so
    // failures inside the try do not reach the dispatcher unhandled.
    if (this.IsPinPadReader)
    {
      // PinPad Reader connected - Logikakarta, WaveNet, RSA eToken HID Global pinpad
      await this.UnblockPinByPinPadReader().ConfigureAwait(true);
    }
    else
    {
      // Standard Reader connected - Windows Hello, SafeNet MA
      await this.UnblockPinByStandardReader().ConfigureAwait(true);
    }
  }

  // UnblockPinByStandardReader
  /// <summary>
  ///   Invokes UnblockPinByStandardReader
  /// </summary>
  private async Task UnblockPinByStandardReader()
  {
    // The card's admin key is passed to the card service as the pin pair used to authorize the
    // remote unblock of PinInfo.
    PinInfo pinPairOfUnblockedPin = this.pinActionsService.GetPinObjectInfo(this.cardContext.CardInfo, PinType.AdminKey);
    try
    {
      var message = this._loc.GetLocalizedText(nameof(LocalizationKeys.RemoteUnblockPinView_BusyDialogMessage), this.PinType);
      this.Logger.Debug($"Message key: {nameof(LocalizationKeys.RemoteUnblockPinView_BusyDialogMessage)}, Localized text: {message}, Culture: {Thread.CurrentThread.CurrentCulture}, UI Culture: {Thread.CurrentThread.CurrentUICulture}");
      using (IBusyIndicator? busyDialog = this.mainWindowContext.ShowBusyIndicator())
      {
        //m_usr_223_V4.00 – Částečná oprava kódování nového PIN při řízeném přístupu / EXECUTION BLOCK UNBLOCK PIN
        Encoding enc = Encoding.ASCII;
        // Normalizes the operator's answer before hex decoding: trims, uppercases and removes
        // spaces. For example, " ab12 cd34 " becomes "AB12CD34", which decodes to the four bytes
        // AB 12 CD 34.
        byte[] ucCryptogram = CryptogramText.Trim().ToUpper().Replace(" ", string.Empty).FromHex(); //m_usr_246_V4.00 - promítnuto z V3.00
        // The new PIN is sent as ASCII bytes, so "1234" becomes 31 32 33 34. Encoding.ASCII
        // replaces any non-ASCII character with '?'.
        byte[] ucNewPin = enc.GetBytes(this.NewPin);
        // The cryptogram is only valid for the challenge held in ChallengeSession, which is
        // cleared in finally. After any attempt, the user needs a fresh challenge to try again.
        UnblockPinResult unblockPinResult = await this.pinActionsService.RemoteUnblockPinAsync(this.ChallengeSession, pinPairOfUnblockedPin, ucCryptogram, this.PinInfo, ucNewPin).ConfigureAwait(true);
        if (this.IsPinUnblocked(unblockPinResult))
        {
          await this.RefreshTreeCardInfo().ConfigureAwait(true);
          // The busy indicator is closed before the success dialog so it does not cover the
          // message box. Leaving the using block disposes it again.
          busyDialog?.Dispose();

          this.HandleUnblockPinOk(this.cardContext.CardInfo, this.PinInfo);
        }
        else
        {
          // The busy indicator is closed before the error dialog so the dialog is not shown
          // underneath it.
          busyDialog?.Dispose();
          this.HandleUnblockPinError(unblockPinResult);
        }
      }
    }
    catch (CardException exc)
    {
      //Activate the change pin dialog again after the user has corrected the error

      if (exc.Reason == CardExceptionReason.SmartCardOperationFailed)   // SCARD_E_COMM_DATA_LOST
      {
        // A lost communication error first navigates back to the PIN detail. The common handling
        // below then runs as well.
        this.NavigateSamePin(this.PinInfo);
      }

      await this.RefreshTreeCardInfo()
        .ConfigureAwait(true);
      this.pinActionsService.HandleException(this.mainWindowContext.MainWindow
                                           , $"Hodnotu {this.PinInfo} se nepodařilo vzdáleně odblokovat."
                                           , exc);
      // After any failure, the user is returned to the detail view of the PIN that was being
      // unblocked.
      this.NavigateSamePin(this.PinInfo);
    }
    catch (Win32Exception exc)
    {
      await this.RefreshTreeCardInfo()
        .ConfigureAwait(true);
      this.pinActionsService.HandleException(this.mainWindowContext.MainWindow
                                           , $"Hodnotu {this.PinInfo} se nepodařilo vzdáleně odblokovat."
                                           , exc);
      this.NavigateSamePin(this.PinInfo);
    }
    catch (Exception exc)
    {
      await this.RefreshTreeCardInfo()
        .ConfigureAwait(true);
      this.pinActionsService.HandleException(this.mainWindowContext.MainWindow
                                           , $"Hodnotu {this.PinInfo} se nepodařilo vzdáleně odblokovat."
                                           , exc);
      this.NavigateSamePin(this.PinInfo);
    }
    finally
    {
      //Actual PIN must not display in UI
      this.ClearPinInputs();
      this.ClearChallengeSession();
    }
  }


  // UnblockPinByPinPadReader
  /// <summary>
  ///   Invokes UnblockPinByPinPadReader.
  /// </summary>
  private async Task UnblockPinByPinPadReader()
  {
    PinInfo pinPairOfUnblockedPin = this.pinActionsService.GetPinObjectInfo(this.cardContext.CardInfo, PinType.AdminKey);
    try
    {
      //m_usr_246_V4.00 - promítnuto z V3.00
      byte[] ucCryptogram = this.CryptogramText.Trim().ToUpper().Replace(" ", string.Empty).FromHex();
      //m_usr_246_V4.00 - upraveno pro LK pinpad - nedělá se tam kontrola platnosti PINu - takže necháme vypadat různě
      UnblockPinResult unblockPinResult = await this.pinActionsService.RemoteUnblockPinAsync(this.ChallengeSession, pinPairOfUnblockedPin, ucCryptogram, this.PinInfo, null).ConfigureAwait(true);
      if (this.IsPinUnblocked(unblockPinResult))
      {
        await this.RefreshTreeCardInfo().ConfigureAwait(true);
        this.HandleUnblockPinOk(this.cardContext.CardInfo, this.PinInfo);
      }
      else
      {
        // No busy indicator is shown on the PIN pad path, because the reader's own prompt is the
        // user's feedback.
        this.HandleUnblockPinError(unblockPinResult);
      }
    }
    catch (CardException exc)
    {
      //Activate the change pin dialog again after the user has corrected the error

      if (exc.Reason == CardExceptionReason.SmartCardOperationFailed)   // SCARD_E_COMM_DATA_LOST
      {
        this.NavigateSamePin(this.PinInfo);
      }

      await this.RefreshTreeCardInfo()
        .ConfigureAwait(true);
      this.pinActionsService.HandleException(this.mainWindowContext.MainWindow
                                           , $"Hodnotu {this.PinInfo} se nepodařilo vzdáleně odblokovat."
                                           , exc);
      this.NavigateSamePin(this.PinInfo);
    }
    catch (Win32Exception exc)
    {
      await this.RefreshTreeCardInfo()
        .ConfigureAwait(true);
      this.pinActionsService.HandleException(this.mainWindowContext.MainWindow
                                           , $"Hodnotu {this.PinInfo} se nepodařilo vzdáleně odblokovat."
                                           , exc);
      this.NavigateSamePin(this.PinInfo);
    }
    catch (Exception exc)
    {
      await this.RefreshTreeCardInfo()
        .ConfigureAwait(true);
      this.pinActionsService.HandleException(this.mainWindowContext.MainWindow
                                           , $"Hodnotu {this.PinInfo} se nepodařilo vzdáleně odblokovat."
                                           , exc);
      this.NavigateSamePin(this.PinInfo);
    }
    finally
    {
      //Actual PIN must not display in UI
      this.ClearPinInputs();
      this.ClearChallengeSession();
    }
  }

  /// <summary>
  ///   Refreshes tree card infoAsync.
  /// </summary>
  private async Task RefreshTreeCardInfo()
  {
    await this.mainWindowContext.RefreshProperties(this.cardContext).ConfigureAwait(true);
  }

  /// <summary>
  ///   Handles the card command result from a remote unblock pin operation initiated from a user interface.
  /// </summary>
  private void HandleUnblockPinError(UnblockPinResult result) //m_usr_261_V4.00 - přejmenováno - "public void HandleCardCommandResult(PinCmdResult result)"
  {
    var errorText = string.Empty;
    // Only WrongEntry and Blocked get a specific message. Timeout and UnknownResponse are only
    // logged and navigate back without a dialog. Any other non-Ok status falls through and shows
    // an error with empty text.
    switch (result.Status)
    {
      case CardAuthStatus.WrongEntry:
        errorText = this._loc.GetLocalizedText(nameof(LocalizationKeys.RemoteUnblockPinView_DialogWindow_UnblockPinError_WrongEntry));
        break;
      case CardAuthStatus.Blocked:
        // The Blocked message takes the PIN type as its {0} placeholder.
        errorText = string.Format(
          this._loc.GetLocalizedText(nameof(LocalizationKeys.RemoteUnblockPinView_DialogWindow_UnblockPinError_Blocked)), this.PinType);
        break;
      case CardAuthStatus.Timeout:
      case CardAuthStatus.UnknownResponse:
        this.Logger.Debug(string.Format(
          this._loc.GetLocalizedText(nameof(LocalizationKeys.RemoteUnblockPinView_DialogWindow_UnblockPinError_Timeout)), this.PinType, result.Status));
        this.NavigateSamePin(this.PinInfo);
        return;
    }

    this.dialogBoxService.ShowError(this.mainWindowContext.MainWindow
                                  , errorText);
  }

  /// <summary>
  ///   Handles a successful remote unblock of the PIN.
  /// </summary>
  /// <param name="cardInfo"></param>
  /// <param name="pin"></param>
  private void HandleUnblockPinOk(CardInfo cardInfo, PinInfo pin)
  {
    _ = this.dialogBoxService.Show(this.mainWindowContext.MainWindow
                                 , string.Format(
                                     this._loc.GetLocalizedText(nameof(LocalizationKeys.RemoteUnblockPinView_DialogWindow_UnblockPinOk)), this.PinType)
                                 , MessageBoxButton.OK
                                 , MessageBoxImage.Information
                                 , MessageBoxResult.OK);
    this.NavigateSamePin(this.PinInfo);
  }


  /// <summary>
  ///   Navigates to the PIN detail using pinInfo.
  /// </summary>
  private void NavigateSamePin(PinInfo pinInfo)
  {
    // Finds the PIN view model whose PinInfo matches by ==. If no entry matches, this throws,
    // including when called from the catch blocks above.
    var vm = this.cardContext.Pins
                 .FirstOrDefault(p => p.PinInfo == pinInfo);
    if (vm == null)
    {
      throw new InvalidOperationException("Pin info view model not found");
    }

    NavigationContext context = new()
    {
      ObjectContext = vm
    };
    // Opens the detail view of the same PIN in the content area, passing the found PIN view model
    // as its object context.
    this.navigationService.ShowContentView<PinDetailView>(context, true);
  }

  /// <summary>
  ///   Determines whether pin is unblocked.
  /// </summary>
  private bool IsPinUnblocked(UnblockPinResult changeResult) => changeResult.Status == CardAuthStatus.Ok;

  #region Busy UI handling for "UnblockPin"

  /// <summary>
  ///   Determines whether this instance can generate challenge.
  /// </summary>
  private bool CanGenerateChallenge() => !this.IsBusy && this.pinActionsService.CanRemoteUnblockPinObject(this.cardContext?.CardInfo, this.PinInfo);

  /// <summary>
  /// Async void command handler. Any exception from challenge generation is caught and shown as an
  /// error dialog with the exception message.
  /// </summary>
  private async void GenerateChallenge()
  {
    //reset challenge session
    this.ClearChallengeSession();

    // Actual PIN must not display in UI
    this.ClearPinInputs();

    try
    {
      using (this.mainWindowContext.ShowBusyIndicator())
      {
        // the current pin
        PinInfo pinInfo = this.cardContext.CardInfo.Pins.FirstOrDefault(p => p.Type == PinType.AdminKey);

        var challengeSession = await this.pinActionsService.GenerateChallenge(this.cardContext.ReaderInfo, this.cardContext.CardInfo, pinInfo)
                                                         .ConfigureAwait(true);
        this.ChallengeSession = challengeSession;
        // The challenge bytes are shown as hex split by SplitBy(4), making the text easier for the
        // user to read out or copy to the operator.
        this.ChallengeText = this.ChallengeSession.Challenge.ToHex().SplitBy(4, " ");
        // The challenge panel is shown only after a session exists. ClearPinInputs hides it again.
        this.IsChallengeInfoVisible = true;
      }
    }
    catch (Exception ex)
    {
      this.Logger.Error("Chyba generování výzvy", ex);
      // error message
      this.dialogBoxService.ShowError(this.mainWindowContext.MainWindow
                                    , string.Format(this._loc.GetLocalizedText(nameof(LocalizationKeys.RemoteUnblockPinView_DialogWindow_GenerateChallengeError)), ex.Message));
    }
  }
  #endregion

  #region Init functions

  private void InitializeProperties()
  {
    //Reset challenge session
    this.ClearChallengeSession();
    // Actual PIN must not display in UI
    this.ClearPinInputs();
  }

  #endregion Init functions

  private void ClearChallengeSession()
  {
    this.ChallengeSession?.Dispose();
    // Dispose comes before clearing the reference so the session's resources are released. The
    // null-conditional call makes repeated calls harmless.
    this.ChallengeSession = null;
  }

  #region IActivateAwareViewModel Members

  /// <summary>
  ///   Activates the view model.
  /// </summary>
  public void Activate()
  {
    // Subscribes to main window changes so the commands re-check IsBusy. Deactivate must remove
    // the same handler, or the view model stays referenced and handles events twice.
    this.mainWindowContext.PropertyChanged += this.MainWindowContext_PropertyChanged;
  }

  /// <summary>
  ///   The main window context_ property changed.
  /// </summary>
  /// <param name="sender">
  ///   The sender.
  /// </param>
  /// <param name="e">
  ///   The e.
  /// </param>
  private void MainWindowContext_PropertyChanged(object sender
                                               , PropertyChangedEventArgs e)
  {
    //BusyIndicator handling - (IsBusy)
    this.RaiseCanExecuteChanged();
  }

  /// <summary>
  ///   Deactivates the view model.
  /// </summary>
  public void Deactivate()
  {
    this.mainWindowContext.PropertyChanged -= this.MainWindowContext_PropertyChanged;
    // Leaving the view drops any pending challenge, so an answer cannot be applied after
    // returning.
    this.ClearChallengeSession();
  }

  #endregion IActivateAwareViewModel Members

  #region IRunnableViewModel Members

  /// <summary>
  /// Runs the view model with the provided navigation context.
  /// </summary>
  /// <param name="args">The navigation context used for run.</param>
  public void Run(NavigationContext args)
  {
    // Must run first, because every later step reads cardContext, PinInfo or IsPinPadReader set
    // here.
    this.GetRunParams(args);

    //reset challenge session
    this.ClearChallengeSession();

    // Clears validation errors and inputs left from a previous run of this reused view model.
    this.ClearValidationErrors();
    this.ClearPinInputs();

    // load input params into UI
    this.SetupUiByInputParams();

    // update e.g. busy indicator
    this.RaiseCanExecuteChanged();

    // Invoke a new GenerateChallenge command, if it is possible
    //m_usr_264_2_V4.00 Invocation GenerateChallenge is Redundance
    if (this.CanGenerateChallenge())
    {
      // Fire-and-forget: Run returns before the challenge is ready, and the challenge panel
      // appears when generation completes.
      this.GenerateChallenge();
    }
  }

  /// <summary>
  /// Clears the current PIN related inputs.
  /// </summary>
  private void ClearPinInputs()
  {
    // Also clears the challenge text and hides its panel, so a challenge is never displayed
    // without a live session.
    this.NewPin = null;
    this.NewPin2 = null;
    this.ChallengeText = null;
    this.CryptogramText = null;
    this.IsChallengeInfoVisible = false;
  }

  /// <summary>
  /// Sets up UI elements based on input parameters.
  /// </summary>
  private void SetupUiByInputParams()
  {
    //1. New PIN and New PIN confirmation - Tooltips, NewPin..Labels
    //Setup PIN 
    PinInfo pinInfo = this.PinInfo;
    PinType pinType = this.PinInfo.Type;
    string pinTypeFirstForm = this._loc.GetPinObjectFirstFormText(pinType);
    string pinTypeSecondForm = this._loc.GetPinObjectSecondFormText(pinType);

    //VM_PIN
    this.InstructionText = string.Format(
      this._loc.GetLocalizedText(nameof(LocalizationKeys.RemoteUnblockPinViewModel_InstructionText)), pinTypeSecondForm);
    this.InstructionText1 = string.Format(
      this._loc.GetLocalizedText(nameof(LocalizationKeys.RemoteUnblockPinView_InstructionText1)), pinTypeSecondForm);
    this.InstructionText2 = string.Format(
      this._loc.GetLocalizedText(nameof(LocalizationKeys.RemoteUnblockPinView_InstructionText2)), pinTypeSecondForm);

    // Kontaktní osoba
    string contactPerson = this.configurationManager.GetConfiguredValue(ConfigurationKey.RemoteUnblockContactInfo);
    // The contact panel is shown only when a contact value is configured. Nothing here sets it
    // back to hidden.
    if (!string.IsNullOrEmpty(contactPerson))
    {
      this.OperatorContactInfo = string.Format(
        this._loc.GetLocalizedText(nameof(LocalizationKeys.RemoteUnblockPinViewModel_ContactPerson)),
        contactPerson);
      this.OperatorContactInfoVisible = true;
    }

    this.CardNumber = this.cardContext.SerialNumber;

    //PinPad
    if (!this.IsPinPadReader)
    {
      this.NewPinLabel = this._loc.GetLocalizedText(nameof(LocalizationKeys.ChangePinViewModel_NewPinLabel), pinType);
      this.NewPin2Label = this._loc.GetLocalizedText(nameof(LocalizationKeys.ChangePinViewModel_NewPin2Label), pinType);

      int minLength = this.pinActionsService.GetMinLength(pinInfo);
      // The PUK maximum is doubled because it is entered as hex characters, two per byte. For
      // example, a maximum of 8 becomes 16.
      int maxLength = pinType == PinType.PUK ? this.pinActionsService.GetMaxLength(pinInfo) * 2 : this.pinActionsService.GetMaxLength(pinInfo);
      var minLen = minLength.ToString();
      var maxLen = maxLength.ToString();
      string pinTypeChar = pinType == PinType.PUK
        ? this._loc.GetLocalizedText(nameof(LocalizationKeys.ChangePinViewModel_HexChars))
        : this._loc.GetLocalizedText(nameof(LocalizationKeys.ChangePinViewModel_Digits));

      // For an unknown card, no minimum is shown, and the maximum position carries the "not known"
      // text instead of a number.
      if (pinInfo.Card.IsUnknownCard())
      {
        this.Logger.Debug("IsUnknownCard - Bypassing: RemoteUnblockViewModel - SetupUiByInputParams - GetPinVisualInfo - PinToolTip, NewPinToolTip, NewPin2ToolTip");
        var pinChars = this._loc.GetLocalizedText(nameof(LocalizationKeys.PinTextService_PinVisualInfo_PinLength_Notknown));
        //vse je not-known
        minLen = string.Empty;
        maxLen = pinChars;
      }

      this.NewPinToolTip =
        string.Format(this._loc.GetLocalizedText(nameof(LocalizationKeys.ChangePinViewModel_NewPinTooltip)), pinTypeFirstForm, minLen, maxLen, pinTypeChar);
      this.NewPin2ToolTip =
        string.Format(this._loc.GetLocalizedText(nameof(LocalizationKeys.ChangePinViewModel_NewPin2Tooltip)), pinTypeFirstForm, minLen, maxLen, pinTypeChar);
    }
  }

  /// <summary>
  /// Extracts run parameters from the provided navigation context.
  /// </summary>
  /// <param name="args">The navigation context containing run parameters.</param>
  /// <exception cref="ArgumentOutOfRangeException">Thrown when required parameters are missing or invalid.</exception>
  private void GetRunParams(NavigationContext args)
  {
    //A. common
    //contextObject vs. cardInfo
    if (args.ObjectContext is not CardInfoViewModel cardInfoViewModel)
    {
      // The view must be opened with a CardInfoViewModel as the object context. Anything else is
      // rejected before any state is changed.
      throw new ArgumentOutOfRangeException(nameof(args.ObjectContext), "ObjectContext should be of type CardInfoViewModel");
    }
    this.cardContext = cardInfoViewModel;

    //B. only RemoteUnblockPinView
    //Params - pinInfo
    var unblockPin = (PinInfo)args?.Params[ViewModelParameterKeys.UnblockedPin];
    this.PinInfo = unblockPin ?? throw new ArgumentOutOfRangeException(nameof(args.Params), "UnblockedPin param not found");
    this.PinType = unblockPin.Type;

    if (this.cardContext.CardInfo == null) //Zaruka spravnosti (teoreticky jiz nepotrebna)
    {
      throw new ArgumentOutOfRangeException(nameof(args.Params), "CardInfo parameter not found");
    }

    // Standard vs. Pinpad reader device 
    this.IsPinPadReader = cardInfoViewModel.CardInfo.IsPinpadSupported ?? false;

    //ValidUnblockedPinValidationRegex
    this.ValidUnblockedPinValidationRegex = this.CreatePinValueValidationRegex(this.PinInfo);
  }

  #endregion IRunnableViewModel Members

  #region RegEx(Regex, PinInfo

  private Regex regEx;

  public Regex ValidUnblockedPinValidationRegex
  {
    get => this.regEx;
    set
    {
      if (Equals(this.regEx, value))
      {
        return;
      }

      this.regEx = value;
      this.RaisePropertyChanged(nameof(this.ValidUnblockedPinValidationRegex));
    }
  }
  #endregion

  #region Functions

  #region RegEx

  /// <summary>
  /// Create PIN value validation RegEx
  /// </summary>
  /// <param name="pinInfo"></param>
  /// <returns></returns>
  private Regex CreatePinValueValidationRegex(PinInfo pinInfo)
  {
    Guard.ThrowIfNull(pinInfo);
    int minLen = this.pinActionsService.GetMinLength(pinInfo);
    int maxLen = this.pinActionsService.GetMaxLength(pinInfo);

    // Accepts only the listed characters, with a length from 0 up to the PIN object's maximum. For
    // example, a maximum of 8 gives {0,8}, so an empty string also matches.
    return new(@"^[A-Za-z0-9*.!@$%^&(){}[\]:;<>,.?/~_+-=|\\]{0," + maxLen + "}$");
  }

  #endregion RegEx

  #endregion Functions
}

#pragma warning restore CA1707 // Identifiers should not contain underscores
