/*
 * Drives the WPF screen that changes one PIN object on a smart card. Run takes a NavigationContext
 * holding the CardInfoViewModel and a PinInfo under the "ChangePin" key, then fills the labels,
 * tooltips, title and attempt counter from localized texts. On a pin-pad reader it starts the
 * change at once. On a standard reader, ChangePinCommand encodes the typed old and new values and
 * calls IPinActionsService.ChangePinAsync while a busy indicator shows. The returned status
 * decides the dialog and where navigation goes: back to the PIN detail view, to the unblock view,
 * or staying here for another try.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Castle.Core.Logging;
using FluentValidation;
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.SPE;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Extensions;
using Welmeno.CardManager.Resources;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Views;

namespace Welmeno.CardManager.ViewModels
{

    public class ChangePinViewModel : ViewModelBase, IChangePinViewModel, IActivateAwareViewModel, IWithTitleViewModel
    {
        #region field definitions

        private readonly IMainWindowContext mainWindowContext;
        private readonly IDialogBoxService dialogBoxService;
        private readonly IPinActionsService pinActionsService;
        private readonly INavigationService navigationService;
        private readonly ISpeEventUiHandlingService speEventUiHandlingService;
        private readonly ILocalizationService localizationService;
        private readonly IDispatcherProvider dispatcherProvider;
        /// <summary>
        /// Set by GetRunParams on every Run and null before the first Run. CanChangePin reads it
        /// with ?., but the change and navigation paths use it directly, so they rely on Run having
        /// completed first.
        /// </summary>
        private CardInfoViewModel cardContext;

        /// <summary>
        /// Both forms are filled by SetupUiByInputParams and used in most user-facing texts.
        /// Through LocalizePinType, pinObjectSecondForm differs from pinObjectFirstForm only for
        /// PinType.Par2.
        /// </summary>
        private string pinObjectFirstForm;
        private string pinObjectSecondForm;

        #endregion

        #region properties

        private ILogger logger;
        /// <summary>
        /// The constructor sets NullLogger.Instance, so the many Debug and Warn calls need no null
        /// check. Assigning a real logger later replaces it.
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

        public const byte[] PinPadReaderChangePinParamValue = null;
        
        private string viewTitle;
        /// <summary>
        /// Mirrors ViewTitle. The ViewTitle setter raises change notifications for both names, so a
        /// binding to either one refreshes.
        /// </summary>
        public string TitleText
        {
            get => ViewTitle;
        }
        public string TitleImage
        {
            get => "GeneralImage";
        }

        /// <summary>
        /// The constructor sets it to the raw localized text. SetupUiByInputParams later replaces
        /// it with the text formatted with the second form and converted to upper case.
        /// </summary>
        public string ViewTitle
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


        private bool isPinFocused;
        /// <summary>
        /// Set to true by Run, after a wrong entry and after an unclassified error on a standard
        /// reader, and set to false while a standard change runs. A repeated true raises no
        /// notification because of the equality check.
        /// </summary>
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


        private PinInfo pinInfo;

        /// <summary>
        /// Compared with Equals before being replaced, so assigning an equal PinInfo raises
        /// nothing. Every later step reads the pin's type, limits and card from here.
        /// </summary>
        public PinInfo PinInfo
        {
            get => pinInfo;
            set
            {
                if (Equals(pinInfo, value))
                {
                    return;
                }

                pinInfo = value;
                RaisePropertyChanged(nameof(PinInfo));
            }
        }

        private PinType pinType;
        public PinType PinType
        {
            get => pinType;
            set
            {
                if (pinType == value)
                {
                    return;
                }
                pinType = value;
                RaisePropertyChanged(nameof(PinType));
            }
        }


        private string pinLabel;
        public string PinLabel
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

        private string newPinLabel;
        public string NewPinLabel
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

        private string newPin2Label;
        public string NewPin2Label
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

        private string pinToolTip;
        public string PinToolTip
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
        private string newPinToolTip;
        public string NewPinToolTip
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
        private string newPin2ToolTip;
        public string NewPin2ToolTip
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

        private string instructionText;
        public string InstructionText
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

        private string instructionText2;
        public string InstructionText2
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

        private string attemptsRemainingText;
        /// <summary>
        /// Built by ShowRemainingAttempts and HandleChangePinError. HandleChangePinError first
        /// clears it to null before writing the new value.
        /// </summary>
        public string AttemptsRemainingText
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

        private bool attemptsRemainingTextVisible;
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

        private string pin;
        /// <summary>
        /// Holds the current value. ChangePinWithStandardReader encodes it as the old password.
        /// </summary>
        [Required]
        public string Pin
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

        private string newPin;
        /// <summary>
        /// Encoded as the new password when a standard reader is used.
        /// </summary>
        [Required]
        public string NewPin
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

        private string newPin2;
        /// <summary>
        /// The confirmation field. The change call itself uses only Pin and NewPin.
        /// </summary>
        [Required]
        public string NewPin2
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

        private Regex validPinValidationRegex;
        /// <summary>
        /// Rebuilt for each Run by CreatePinValueValidationRegex. ValidatePinInputValue tests each
        /// typed text chunk against it, and a null value lets every chunk through.
        /// </summary>
        public Regex ValidPinValidationRegex
        {
            get => validPinValidationRegex;
            set
            {
                if (Equals(validPinValidationRegex, value))
                {
                    return;
                }
                validPinValidationRegex = value;
                RaisePropertyChanged(nameof(ValidPinValidationRegex));
            }
        }

        private bool isPinPadReader;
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
        /// Reads straight through to the main window context and raises no notification of its own.
        /// While the view is active, MainWindowContext_PropertyChanged re-evaluates the command
        /// whenever the context changes.
        /// </summary>
        public bool IsBusy
        {
            get => mainWindowContext.IsBusy;
        }

        private RelayCommand changePinCommand;

        #endregion

        #region command bindings

        public RelayCommand ChangePinCommand
        {
            get => changePinCommand;
            set
            {
                if (Equals(changePinCommand, value))
                {
                    return;
                }
                changePinCommand = value;
                RaisePropertyChanged(nameof(ChangePinCommand));
            }
        }

        /// <summary>
        /// Each dependency is null-checked before it is stored, so a missing service fails at
        /// construction. The logger is set before the title, and inputs are cleared before the
        /// command is created.
        /// </summary>
        public ChangePinViewModel(IMainWindowContext mainWindowContext, IDialogBoxService dialogBoxService, IPinActionsService pinActionsService,
                                                        INavigationService navigationService, ISpeEventUiHandlingService speEventUiHandlingService
            , ILocalizationService localizationService, IDispatcherProvider dispatcherProvider)
        {
            Guard.ThrowIfNull(mainWindowContext, nameof(mainWindowContext));
            Guard.ThrowIfNull(dialogBoxService, nameof(dialogBoxService));
            Guard.ThrowIfNull(pinActionsService, nameof(pinActionsService));
            Guard.ThrowIfNull(navigationService, nameof(navigationService));
            Guard.ThrowIfNull(speEventUiHandlingService, nameof(speEventUiHandlingService));
            Guard.ThrowIfNull(localizationService, nameof(localizationService));
            Guard.ThrowIfNull(dispatcherProvider, nameof(dispatcherProvider));

            this.mainWindowContext = mainWindowContext;
            this.dialogBoxService = dialogBoxService;
            this.pinActionsService = pinActionsService;
            this.navigationService = navigationService;
            this.speEventUiHandlingService = speEventUiHandlingService;
            this.localizationService = localizationService;
            this.dispatcherProvider = dispatcherProvider;

            Logger = NullLogger.Instance;
            ViewTitle = localizationService.GetLocalizedText("ChangePinViewModel_ViewTitle");

            InitializeProperties();
            InitializeCommands();
        }
        #endregion command bindings

        #region public methods

        /// <summary>
        /// The order matters here. GetRunParams must come before SetupUiByInputParams and
        /// ShowRemainingAttempts, because both read PinInfo and IsPinPadReader.
        /// SetupUiByInputParams fills pinObjectSecondForm, which ShowRemainingAttempts then formats
        /// into its text.
        /// </summary>
        public void Run(NavigationContext args)
        {
            ClearValidationErrors();
            GetRunParams(args);
            ClearPinInputs();
            SetupUiByInputParams();
            ShowRemainingAttempts();
            IsPinFocused = true;
            RaiseCanExecuteChanged();

            // CanChangePin is always false on a pin-pad reader, so the change is started here
            // instead of through the command. ChangePin is async void, so Run returns while the
            // reader still waits for input.
            if (IsPinPadReader)
            {
                ChangePin();
            }
        }

        /// <summary>
        /// The remaining count falls back to MaxTryLimit when TryLimit is null. For example,
        /// TryLimit 2 with MaxTryLimit 3 shows the text, while TryLimit null gives remaining equal
        /// to max and hides it. An unknown card always shows the "not known" text. A pin-pad reader
        /// returns early and leaves the previous text untouched.
        /// </summary>
        private void ShowRemainingAttempts()
        {
            if (IsPinPadReader)
            {
                return;
            }

            var pin = this.PinInfo;
            var remaining = pin.TryLimit ?? pin.MaxTryLimit;
            var max = pin.MaxTryLimit;
            if (pin.Card.IsUnknownCard() == true)
            {
                this.Logger.Debug($"IsUnknownCard - Bypassing: ChangePinViewModel - HandleChangePinError - ShowRemainingAttempts");
                string attemptsNotknown = this.localizationService.GetLocalizedText("PinTextService_PinVisualInfo_PinAttempts_Notknown");

                AttemptsRemainingText = string.Format(this.localizationService.GetLocalizedText("ChangePinViewModel_AttemptsRemainingText"), 
                                                                 this.pinObjectSecondForm, 
                                                                 attemptsNotknown);
                AttemptsRemainingTextVisible = true;
                return;
            }
            AttemptsRemainingText = string.Format(this.localizationService.GetLocalizedText("ChangePinViewModel_AttemptsRemainingText"), this.pinObjectSecondForm, remaining);
            AttemptsRemainingTextVisible = remaining < max;
        }

        /// <summary>
        /// Handler for text input. Setting Handled rejects the typed chunk. The chunk is rejected
        /// when the box already holds maxLength characters or the chunk fails the regex. Par2
        /// doubles the service maximum because each byte is typed as two hex characters: a maximum
        /// of 8 bytes allows 16 characters. Any sender that is not a PasswordBox makes the length
        /// test false, so only the regex applies.
        /// </summary>
        public void ValidatePinInputValue(object sender, TextCompositionEventArgs e)
        {
            var pinInfo = PinInfo;
            var validPinValueRegex = ValidPinValidationRegex;
            if (pinInfo == null)
            {
                return;
            }
            var maxLength = pinInfo.Type != PinType.Par2 ? pinActionsService.GetMaxLength(pinInfo) : pinActionsService.GetMaxLength(pinInfo) * 2;
            var matches = validPinValueRegex == null || validPinValueRegex.IsMatch(e.Text);
            var lengthOk = (sender as PasswordBox)?.Password.Length >= maxLength;
            e.Handled = lengthOk || !matches;
        }

        /// <summary>
        /// Suppresses only the Space key at key level; every other key passes through unchanged.
        /// </summary>
        public void DisableWhiteKeys(object sender, KeyEventArgs e)
        {
            e.Handled = e.Key == Key.Space;
        }
        #endregion

        #region private methods
        /// <summary>
        /// On a pin-pad reader only the two instruction texts and the title are set; labels and
        /// tooltips keep whatever they held before. On a standard reader the tooltips state a
        /// length range and character set. For Par2 the maximum is doubled and described as hex
        /// characters; for other types it is described as digits. For an unknown card the minimum
        /// is blank and the maximum becomes the "not known" text.
        /// </summary>
        private void SetupUiByInputParams()
        {
            var pin = this.PinInfo;
            var pinType = pin.Type;
            this.pinObjectFirstForm = LocalizePinType(pin.Type);
            this.pinObjectSecondForm = LocalizePinType(pin.Type, false);

            if (IsPinPadReader)
            {
                InstructionText = string.Format(this.localizationService.GetLocalizedText("ChangePinViewModel_InstructionText1_PinPadReader"), this.pinObjectSecondForm);
                InstructionText2 = string.Format(this.localizationService.GetLocalizedText("ChangePinViewModel_InstructionText2_PinPadReader"), this.pinObjectSecondForm);
            }
            else
            {
                InstructionText = string.Format(this.localizationService.GetLocalizedText("ChangePinViewModel_InstructionText1_CommonReader"), this.pinObjectSecondForm);
                InstructionText2 = string.Format(this.localizationService.GetLocalizedText("ChangePinViewModel_InstructionText2_CommonReader"), this.pinObjectSecondForm);

                PinLabel = this.pinObjectFirstForm + ":";
                NewPinLabel = string.Format(this.localizationService.GetLocalizedText("ChangePinViewModel_NewPinLabel"), this.pinObjectFirstForm);
                NewPin2Label = string.Format(this.localizationService.GetLocalizedText("ChangePinViewModel_NewPin2Label"), this.pinObjectFirstForm);

                var param1 = pinActionsService.GetMinLength(pin);
                var param2 = pinType == PinType.Par2 ? pinActionsService.GetMaxLength(pin) * 2 : pinActionsService.GetMaxLength(pin);
                var minLength = param1.ToString();
                var maxLength = param2.ToString();
                var chars = pinType == PinType.Par2 ? this.localizationService.GetLocalizedText("ChangePinViewModel_HexChars") : this.localizationService.GetLocalizedText("ChangePinViewModel_Digits");
                if (pin.Card.IsUnknownCard() == true)
                {
                    this.Logger.Debug($"IsUnknownCard - Bypassing: ChangePinViewModel - SetupUiByInputParams - GetPinVisualInfo - PinToolTip, NewPinToolTip, NewPin2ToolTip");
                    string pinLengthnotknown = this.localizationService.GetLocalizedText("PinTextService_PinVisualInfo_PinLength_Notknown");
                    minLength = string.Empty;
                    maxLength = pinLengthnotknown;
                }


                PinToolTip = string.Format(this.localizationService.GetLocalizedText("ChangePinViewModel_PinTooltip"),
                                                                                 FirstCharToUpper(this.pinObjectFirstForm), 
                                                                                 minLength, 
                                                                                 maxLength, 
                                                                                 chars);
                NewPinToolTip = string.Format(this.localizationService.GetLocalizedText("ChangePinViewModel_NewPinTooltip"), 
                                                                                 this.pinObjectFirstForm,
                                                                                 minLength, 
                                                                                 maxLength, 
                                                                                 chars);
                NewPin2ToolTip = string.Format(this.localizationService.GetLocalizedText("ChangePinViewModel_NewPin2Tooltip"), 
                                                                                 this.pinObjectFirstForm,
                                                                                 minLength, 
                                                                                 maxLength, 
                                                                                 chars);
            }
            ViewTitle = string.Format(this.localizationService.GetLocalizedText("ChangePinViewModel_ViewTitle"), this.pinObjectSecondForm).ToUpper();
        }

        /// <summary>
        /// The first form always comes from GetPinObjectFirstFormText. A second form is looked up
        /// separately only for Par2; every other type falls back to the first form.
        /// </summary>
        private string LocalizePinType(PinType pinType, bool firstForm = true)
        {
            if (firstForm)
            {
                return localizationService.GetPinObjectFirstFormText(pinType);
            }
            if (pinType == PinType.Par2)
            {
                return localizationService.GetPinObjectSecondFormText(pinType);
            }
            return localizationService.GetPinObjectFirstFormText(pinType);
        }

        /// <summary>
        /// Throws on null or empty input. Otherwise it upper-cases only the first character using
        /// the current culture and joins the remaining characters back unchanged, so "pin" becomes
        /// "Pin".
        /// </summary>
        static public string FirstCharToUpper(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                throw new ArgumentException("parameter empty", nameof(input));
            }
            return input.First().ToString().ToUpper() + String.Join("", input.Skip(1));
        }

        /// <summary>
        /// ObjectContext must be a CardInfoViewModel; otherwise ArgumentOutOfRangeException is
        /// thrown. A null "ChangePin" value also throws. IsPinpadSupported counts as a pin-pad only
        /// when it is exactly true, so null means a standard reader. The regex is built last, from
        /// the same PinInfo.
        /// </summary>
        private void GetRunParams(NavigationContext args)
        {
            cardContext = args.ObjectContext as CardInfoViewModel ?? throw new ArgumentOutOfRangeException($"{nameof(args.ObjectContext)}", $"{nameof(args.ObjectContext)} should be of type {nameof(CardInfoViewModel)}");
            var param = (PinInfo)args?.Params["ChangePin"];
            PinInfo = param ?? throw new ArgumentOutOfRangeException(nameof(args.Params), $"ChangePin parameter not found");
            PinType = PinInfo.Type;
            IsPinPadReader = cardContext.CardInfo.IsPinpadSupported == true;
            Logger.Debug($"CardInfo.{nameof(cardContext.CardInfo.IsPinpadSupported)}={cardContext.CardInfo.IsPinpadSupported}");
            ValidPinValidationRegex = CreatePinValueValidationRegex(param);
        }

        /// <summary>
        /// Par2 always gets a hex-only pattern of 0 to 48 characters, regardless of the service
        /// maximum. Other types get a class of letters, digits and the listed punctuation, repeated
        /// 0 to max times; a max of 8 yields "{0,8}". The ^ and $ anchors require the whole typed
        /// chunk to match, and space is not in the class.
        /// </summary>
        private Regex CreatePinValueValidationRegex(PinInfo pinInfo)
        {
            Guard.ThrowIfNull(pinInfo, nameof(pinInfo));
            if (pinInfo.Type == PinType.Par2)
            {
                const string hexMask = "^[A-Fa-f0-9]{0,48}$";
                return new Regex(hexMask);
            }

            pinActionsService.GetMinLength(pinInfo);
            var max = pinActionsService.GetMaxLength(pinInfo);
            return new Regex("^[A-Za-z0-9*.!@$%^&(){}\\[\\]:;<>,.?/~_+\\-=|\\\\]{0," + max + "}$");
        }

        #region IActivateAwareViewModel
        /// <summary>
        /// Must be paired with Deactivate. While subscribed, the context's event holds a reference
        /// to this instance.
        /// </summary>
        public void Activate()
        {
            mainWindowContext.PropertyChanged += MainWindowContext_PropertyChanged;
        }

        /// <summary>
        /// Any context property change, including IsBusy, re-evaluates the command's CanExecute.
        /// </summary>
        private void MainWindowContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaiseCanExecuteChanged();
        }

        public void Deactivate()
        {
            mainWindowContext.PropertyChanged -= MainWindowContext_PropertyChanged;
        }
        #endregion

        #region WPF databinding
        private void InitializeProperties()
        {
            ClearPinInputs();
        }

        /// <summary>
        /// Sets the inputs to null rather than to empty strings. Each setter raises a notification
        /// only if its value was non-null.
        /// </summary>
        private void ClearPinInputs()
        {
            Pin = null;
            NewPin = null;
            NewPin2 = null;
        }

        /// <summary>
        /// The command is also registered with ViewModelBase under its property name.
        /// </summary>
        private void InitializeCommands()
        {
            ChangePinCommand = new RelayCommand(ChangePin, CanChangePin);
            RegisterCommand(nameof(ChangePinCommand), () => ChangePinCommand);
        }

        /// <summary>
        /// Before Run, cardContext is null and the service receives a null cardInfo. Validation
        /// errors, a pin-pad reader or a busy main window each disable the command before the
        /// service is asked.
        /// </summary>
        private bool CanChangePin()
        {
            var cardInfo = cardContext?.CardInfo;
            var pinInfo = PinInfo;
            return !HasErrors
                   && !IsPinPadReader
                   && !IsBusy
                   && pinActionsService.CanChangePinObject(cardInfo, pinInfo);
        }
        #endregion

        #region logic

        /// <summary>
        /// Async void because RelayCommand takes a plain action. Both branches catch their own
        /// exceptions. ConfigureAwait(true) keeps continuations on the UI context, where properties
        /// and dialogs are updated.
        /// </summary>
        private async void ChangePin()
        {
            if (IsPinPadReader)
            {
                await ChangePinWithPinPadReader().ConfigureAwait(true);
            }
            else
            {
                await ChangePinWithStandardReader().ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Passes null for both values plus HandleSpeEvent, so the reader collects input and
        /// reports progress through events. HandleChangePinError can call this method again when
        /// the user agrees to retry. A user cancel returns silently with no refresh or navigation.
        /// Every other path refreshes the card, reports the outcome and returns to the PIN detail
        /// view. The finally block always clears the inputs.
        /// </summary>
        private async Task ChangePinWithPinPadReader()
        {
            var readerInfo = cardContext.ReaderInfo;
            var pin = PinInfo;

            try
            {
                var changeResult = await this.pinActionsService
                                             .ChangePinAsync(readerInfo, pin, null, null, 0, HandleSpeEvent)
                                             .ConfigureAwait(true);

                if (IsPinChanged(changeResult))
                {
                    await RefreshTreeCardInfo().ConfigureAwait(true);
                    dialogBoxService.Show(mainWindowContext.MainWindow
                        , String.Format(localizationService.GetLocalizedText("Messages_Info_PinObjectChangeSuccess"), FirstCharToUpper(this.pinObjectFirstForm))
                        , MessageBoxButton.OK
                        , MessageBoxImage.Information
                        , MessageBoxResult.OK);
                    NavigateSamePin(PinInfo);
                }
                else
                {
                    await HandleChangePinError(changeResult, pin).ConfigureAwait(true);
                }
            }
            catch (CardException exc)
            {
                if (exc.Reason == CardExceptionReason.CancelledByUser)
                {
                    return;
                }
                await RefreshTreeCardInfo().ConfigureAwait(true);
                pinActionsService.HandleException(mainWindowContext.MainWindow,
                                                   String.Format(localizationService.GetLocalizedText("Messages_Error_PinObjectChangeFailed"), this.pinObjectSecondForm), exc, MessageBoxImage.Error);
                NavigateSamePin(PinInfo);
            }
            catch (System.ComponentModel.Win32Exception exc)
            {
                await RefreshTreeCardInfo().ConfigureAwait(true);
                pinActionsService.HandleException(mainWindowContext.MainWindow,
                                                   String.Format(localizationService.GetLocalizedText("Messages_Error_PinObjectChangeFailed"), this.pinObjectSecondForm), exc, MessageBoxImage.Error);
                NavigateSamePin(PinInfo);
            }
            catch (System.Exception exc)
            {
                await RefreshTreeCardInfo().ConfigureAwait(true);
                pinActionsService.HandleException(mainWindowContext.MainWindow,
                                                   String.Format(localizationService.GetLocalizedText("Messages_Error_PinObjectChangeFailed"), this.pinObjectSecondForm), exc);
                NavigateSamePin(PinInfo);
            }
            finally
            {
                ClearPinInputs();
            }
        }

        /// <summary>
        /// Passes the same PinInfo as both pin arguments of the event handling service.
        /// </summary>
        private void HandleSpeEvent(SpeEventBase speEvent)
        {
            speEventUiHandlingService.HandleSpeEvent(speEvent, PinInfo, PinInfo);
        }

        /// <summary>
        /// Reloads the card properties through the main window context, so the tree and counters
        /// are current before a dialog or navigation.
        /// </summary>
        private async Task RefreshTreeCardInfo()
        {
            await this.mainWindowContext.RefreshProperties(cardContext).ConfigureAwait(true);
        }

        /// <summary>
        /// Focus is dropped before work begins, and the busy indicator is disposed explicitly
        /// before any message box so it is closed first. Par2 values are parsed as hex; all others
        /// are encoded as ASCII, where non-ASCII characters become '?'. A null Pin or NewPin makes
        /// GetBytes throw, and the generic catch reports it. A user cancel returns silently; other
        /// failures refresh, report and navigate back.
        /// </summary>
        private async Task ChangePinWithStandardReader()
        {
            var readerInfo = cardContext.ReaderInfo;
            var pin = PinInfo;
            IsPinFocused = false;
            try
            {
                using (var busyDialog = mainWindowContext.ShowBusyIndicator(string.Format(localizationService.GetLocalizedText("ProgressIndicator_PinObjectChange"), pinObjectSecondForm), false))
                {
                    byte[] oldPassword;
                    byte[] newPassword;
                    if (pin.Type != PinType.Par2)
                    {
                        var enc = System.Text.Encoding.ASCII;
                        oldPassword = enc.GetBytes(Pin);
                        newPassword = enc.GetBytes(NewPin);
                    }
                    else
                    {
                        oldPassword = ConvertHexStringToByteArray(Pin);
                        newPassword = ConvertHexStringToByteArray(NewPin);
                    }
                    var changeResult = await this.pinActionsService.ChangePinAsync(readerInfo, pin, oldPassword, newPassword, 0).ConfigureAwait(true);

                    if (IsPinChanged(changeResult))
                    {
                        await RefreshTreeCardInfo().ConfigureAwait(true);
                        busyDialog?.Dispose();
                        this.dialogBoxService.Show(mainWindowContext.MainWindow
                            , String.Format(localizationService.GetLocalizedText("Messages_Info_PinObjectChangeSuccess"), FirstCharToUpper(this.pinObjectFirstForm))
                            , MessageBoxButton.OK
                            , MessageBoxImage.Information
                            , MessageBoxResult.OK);
                        NavigateSamePin(PinInfo);
                    }
                    else
                    {
                        busyDialog?.Dispose();
                        await HandleChangePinError(changeResult, pin).ConfigureAwait(true);
                    }
                }
            }
            catch (CardException exc)
            {
                if (exc.Reason == CardExceptionReason.CancelledByUser)
                {
                    return;
                }
                Logger.Debug($"Exception - {nameof(ChangePinWithStandardReader)} - CardException");
                await RefreshTreeCardInfo().ConfigureAwait(true);
                pinActionsService.HandleException(mainWindowContext.MainWindow,
                                                   String.Format(localizationService.GetLocalizedText("Messages_Error_PinObjectChangeFailed"), this.pinObjectSecondForm), exc, MessageBoxImage.Error);
                NavigateSamePin(PinInfo);
            }
            catch (System.ComponentModel.Win32Exception exc)
            {
                Logger.Debug($"Exception - {nameof(ChangePinWithStandardReader)} - Win32Exception");
                await RefreshTreeCardInfo().ConfigureAwait(true);
                pinActionsService.HandleException(mainWindowContext.MainWindow,
                                                   String.Format(localizationService.GetLocalizedText("Messages_Error_PinObjectChangeFailed"), this.pinObjectSecondForm), exc, MessageBoxImage.Error);
                Logger.Debug($"Exception - {nameof(ChangePinWithStandardReader)} - Win32Exception - {nameof(NavigateSamePin)}");
                NavigateSamePin(PinInfo);
            }
            catch (System.Exception exc)
            {
                Logger.Debug($"Exception - {nameof(ChangePinWithStandardReader)} - Exception");
                await RefreshTreeCardInfo().ConfigureAwait(true);
                pinActionsService.HandleException(mainWindowContext.MainWindow,
                                                   String.Format(localizationService.GetLocalizedText("Messages_Error_PinObjectChangeFailed"), this.pinObjectSecondForm), exc);
                Logger.Debug($"Exception - {nameof(ChangePinWithStandardReader)} - Exception - {nameof(NavigateSamePin)}");
                NavigateSamePin(PinInfo);
            }
            finally
            {
                Logger.Debug($"Finally - {nameof(ChangePinWithStandardReader)} - {nameof(ClearPinInputs)} - start");
                ClearPinInputs();
                Logger.Debug($"Finally - {nameof(ChangePinWithStandardReader)} - {nameof(ClearPinInputs)} - end");
            }
        }

        /// <summary>
        /// Each pair of characters becomes one byte, so "0A1F" gives {0x0A, 0x1F} and an empty
        /// string gives an empty array. An odd length throws ArgumentException, and a pair that is
        /// not hex makes byte.Parse throw FormatException.
        /// </summary>
        private static byte[] ConvertHexStringToByteArray(string hexString)
        {
            if (hexString.Length % 2 != 0)
            {
                throw new ArgumentException(String.Format("The binary key cannot have an odd number of digits: {0}", hexString));
            }

            byte[] array = new byte[hexString.Length / 2];
            for (int i = 0; i < array.Length; i++)
            {
                string byteVal = hexString.Substring(i * 2, 2);
                array[i] = byte.Parse(byteVal, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
            }

            return array;
        }

        /// <summary>
        /// Only CardAuthStatus.Ok counts as success; every other status goes to
        /// HandleChangePinError.
        /// </summary>
        private bool IsPinChanged(ChangePinResult changeResult)
        {
            return changeResult.Status == CardAuthStatus.Ok;
        }

        /// <summary>
        /// Locked looks up the first unblock permission whose type is not Par2. If that permission
        /// is valid, the user is asked with No as the default: Yes opens the unblock view and No
        /// returns to the detail view. If it is invalid, the permission's node is selected in the
        /// tree. If none exists, an error is shown and the detail view opens. Forbidden keeps the
        /// view open with the attempt count taken from the result.
        /// </summary>
        private async Task HandleChangePinError(ChangePinResult changeResult, PinInfo pinInfo)
        {
            var status = changeResult.Status;
            AttemptsRemainingText = null;
            AttemptsRemainingTextVisible = false;

            if (status == CardAuthStatus.Locked)
            {
                await RefreshTreeCardInfo().ConfigureAwait(true);
                var pin = PinInfo;
                // Both PinInfo and its UnblockPermission may be null here; either one yields null
                // and leads to the "not found" branch.
                var unblockPermission = pin?.UnblockPermission?.FirstOrDefault(p => p.Type != PinType.Par2);
                if (unblockPermission != null)
                {
                    var unblockByPinCardPropertyType = PinType;
                    var unblockedPinCardPropertyType = unblockPermission.Type;
                    if (cardContext.CardInfo.GetIsPinValid(unblockPermission))
                    {
                        // The question puts the current pin type in its first form, followed by
                        // the permission's type in its second form.
                        var question = string.Format(this.localizationService.GetLocalizedText("Messages_Question_UnblockPermissionObjectValid"), LocalizePinType(unblockByPinCardPropertyType), LocalizePinType(unblockedPinCardPropertyType, false));
                        var result = dialogBoxService.Show(mainWindowContext.MainWindow, question, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
                        if (result == MessageBoxResult.Yes)
                        {
                            // The current PinInfo is passed as the unblocked pin and the
                            // permission as the pin that unblocks it.
                            NavigateUnblockPin(cardContext, PinInfo, unblockPermission);
                        }
                        else
                        {
                            NavigateSamePin(PinInfo);
                        }
                    }
                    else
                    {
                        dialogBoxService.Show(mainWindowContext.MainWindow,
                                        string.Format(this.localizationService.GetLocalizedText("Messages_Error_UnblockPermissionObjectInvalid"), this.pinObjectFirstForm, LocalizePinType(unblockedPinCardPropertyType)),
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Error,
                                        MessageBoxResult.OK);
                        SelectPinInNavigationTree(unblockPermission);
                    }
                }
                else
                {
                    dialogBoxService.Show(mainWindowContext.MainWindow,
                                    string.Format(this.localizationService.GetLocalizedText("Messages_Error_UnblockPermissionObjectNotFound"), this.pinObjectFirstForm),
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Error,
                                    MessageBoxResult.OK);
                    NavigateSamePin(PinInfo);
                }
            }
            else if (status == CardAuthStatus.Forbidden)
            {
                await RefreshTreeCardInfo().ConfigureAwait(true);
                // The count comes from the change result rather than from PinInfo, so it reflects
                // this failed attempt.
                var remaining = changeResult.AttemptsRemaining;
                dialogBoxService.Show(mainWindowContext.MainWindow,
                                      string.Format(this.localizationService.GetLocalizedText("Messages_Error_PinObjectChange_WrongEntry"), this.pinObjectSecondForm),
                                      MessageBoxButton.OK,
                                      MessageBoxImage.Error,
                                      MessageBoxResult.OK);
                if (pinInfo.Card.IsUnknownCard() == true)
                {
                    this.Logger.Debug($"IsUnknownCard - Bypassing: ChangePinViewModel - HandleChangePinError - WrongEntry");
                    string attemptsNotknown = this.localizationService.GetLocalizedText("PinTextService_PinVisualInfo_PinAttempts_Notknown");

                    AttemptsRemainingText = string.Format(this.localizationService.GetLocalizedText("ChangePinViewModel_AttemptsRemainingText"), 
                                                                     this.pinObjectSecondForm, 
                                                                     attemptsNotknown);
                }
                else
                {
                    AttemptsRemainingText = string.Format(this.localizationService.GetLocalizedText("ChangePinViewModel_AttemptsRemainingText"), this.pinObjectSecondForm, remaining);
                }
                AttemptsRemainingTextVisible = true;
                IsPinFocused = true;
            }
            else if (status == CardAuthStatus.Deactivated)
            {
                Logger.Debug($"Hodnotu {PinType} se nepodařilo změnit. Chyba: {status}");
                NavigateSamePin(PinInfo);
            }
            else
            {
                Logger.Warn($"Hodnotu {PinType} se nepodařilo změnit. Chyba: {status}");
                // On a pin-pad the retry question defaults to Yes, and each Yes runs the reader
                // flow again, which can land back here. A standard reader just refocuses the input
                // so the user can retype.
                if (IsPinPadReader)
                {
                    var message = String.Format(localizationService.GetLocalizedText("Messages_Question_PinObjectChangeRepeat"), this.pinObjectSecondForm);
                    var messageResult = dialogBoxService.Show(mainWindowContext.MainWindow, message, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes);
                    if (messageResult == MessageBoxResult.Yes)
                    {
                        await ChangePinWithPinPadReader().ConfigureAwait(true);
                    }
                    else
                    {
                        NavigateSamePin(PinInfo);
                    }
                }
                else
                {
                    IsPinFocused = true;
                }
            }
        }

        /// <summary>
        /// Every property change, including each keystroke in the PIN boxes, also re-evaluates the
        /// command, so the button tracks HasErrors and the inputs.
        /// </summary>
        protected override void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.RaisePropertyChanged(propertyName);
            RaiseCanExecuteChanged();
        }

        #region Navigation
        /// <summary>
        /// Finds the tree item whose PinInfo equals the argument under ==. A null argument does
        /// nothing, and a missing item only logs a warning.
        /// </summary>
        private void SelectPinInNavigationTree(PinInfo pinInfo)
        {
            if (pinInfo == null)
            {
                return;
            }
            var pinVm = cardContext.Pins.FirstOrDefault(p => p.PinInfo == pinInfo);
            if (pinVm == null)
            {
                this.Logger.Warn($"{pinInfo.Type} view not found in navigation tree");
                return;
            }
            this.mainWindowContext.TreeSelectedItem = pinVm;
        }

        /// <summary>
        /// Hands the card context and both PinInfo objects to the unblock view under the
        /// "UnblockedPin" and "UnblockedByPin" keys.
        /// </summary>
        private void NavigateUnblockPin(CardInfoViewModel context, PinInfo unblockedPinObject, PinInfo unblockByPinObject)
        {
            var navigationContext = new NavigationContext
            {
                ObjectContext = context,
                Params = new System.Collections.Generic.Dictionary<string, object>
                {
                    {"UnblockedPin", unblockedPinObject},
                    {"UnblockedByPin", unblockByPinObject},
                }
            };

            navigationService.ShowContentView<UnblockPinView>(navigationContext, true);
        }

        /// <summary>
        /// Unlike SelectPinInNavigationTree, a missing tree item throws InvalidOperationException.
        /// After RefreshTreeCardInfo, cardContext.Pins must still hold an item whose PinInfo equals
        /// the current one.
        /// </summary>
        private void NavigateSamePin(PinInfo pinInfo)
        {
            var pinVm = cardContext.Pins.FirstOrDefault(p => p.PinInfo == pinInfo);
            if (pinVm == null)
            {
                throw new InvalidOperationException("Pin info view model not found");
            }
            var navigationContext = new NavigationContext
            {
                ObjectContext = pinVm
            };

            navigationService.ShowContentView<PinDetailView>(navigationContext, true);
        }
        #endregion
        #endregion
        #endregion
    }
}
