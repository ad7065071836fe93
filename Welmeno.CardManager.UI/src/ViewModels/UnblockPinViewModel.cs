/*
 * Drives a screen that either unblocks a smart card PIN object or sets it for the first time,
 * using a second PIN object as the authorizing key. Run takes a NavigationContext that holds a
 * CardInfoViewModel and two PinInfo entries, "UnblockedPin" and "UnblockedByPin". From these it
 * fills the labels, tooltips, instructions, attempt counters and keystroke regexes, and on a
 * PIN-pad reader it starts the operation at once. SetPinCommand runs UnblockPinObject, which takes
 * either the PIN-pad path or the standard-reader path. Both paths call
 * IPinActionsService.UnblockPinAsync, refresh the card tree, then offer the next PIN in the chain
 * or show error dialogs and navigate. Any property change re-raises the command's CanExecute, and
 * Activate/Deactivate attach and detach the main window context's PropertyChanged so that IsBusy
 * changes reach the command too.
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
using System.Windows.Controls;
using System.Windows.Input;
using Castle.Core.Logging;
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.SPE;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Extensions;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Views;

namespace Welmeno.CardManager.ViewModels
{
    /// <summary>
    /// The view model reads every value needed for one unblock or initialize round from the
    /// navigation parameters in Run. Most members depend on Run having been called first.
    /// </summary>
    public class UnblockPinViewModel : ViewModelBase, IUnblockPinViewModel, IActivateAwareViewModel, IWithTitleViewModel
    {
        private readonly IMainWindowContext mainWindowContext;
        private readonly INavigationService navigationService;
        private readonly IDialogBoxService dialogBoxService;
        private readonly IPinActionsService pinActionsService;
        private readonly IUnblockPinObjectChainService unblockPinObjectChainService;
        private readonly ISpeEventUiHandlingService speEventUiHandlingService;
        /// <summary>
        /// Supplies all user-visible text. Get and GetLocalizedText are both used, each with its
        /// own set of keys, and the pin-object first/second form helpers give localized PIN type
        /// names.
        /// </summary>
        private readonly ILocalizationService _loc;

        /// <summary>
        /// Assigned only in GetRunParams, so it is null until the first Run. CanUnblockPinObject
        /// and GetPin guard it with ?., but the unblock and navigation methods dereference it
        /// directly.
        /// </summary>
        private CardInfoViewModel cardContext;

        private ILogger logger;

        /// <summary>
        /// The constructor assigns NullLogger.Instance, so the Debug calls below work before a real
        /// logger is injected through this property.
        /// </summary>
        public ILogger Logger
        {
            get => this.logger;
            set
            {
                if (Equals(this.logger, value))
                {
                    return;
                }

                this.logger = value;

                this.RaisePropertyChanged();
            }
        }

        // ---------- Const

        public const byte[] PinPadReaderUnblockPinParamValue = null;

        private string viewTitle;

        /// <summary>
        /// Has no backing field of its own. The ViewTitle setter raises a change for this name so
        /// that bindings to either property refresh.
        /// </summary>
        public string TitleText
        {
            get => this.ViewTitle;
        }

        /// <summary>
        /// A fixed resource key for the header image, the same for both the initialize and the
        /// unblock variants.
        /// </summary>
        public string TitleImage
        {
            get => "GeneralImage";
        }

        public string ViewTitle
        {
            get => this.viewTitle;

            set
            {
                // The ordinal comparison skips the notifications when the title text is unchanged,
                // which also avoids a redundant RaiseCanExecuteChanged through the override.
                if (string.Equals(this.viewTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.viewTitle = value;

                this.RaisePropertyChanged(nameof(TitleText));
                this.RaisePropertyChanged(nameof(this.ViewTitle));
            }
        }

        private bool isPinFocused;

        /// <summary>
        /// Set true after Run and after a wrong entry so the view can put focus back on the PIN
        /// box. The standard-reader path clears it while the card call runs.
        /// </summary>
        public bool IsPinFocused
        {
            get => this.isPinFocused;

            set
            {
                if (this.isPinFocused == value)
                {
                    return;
                }

                this.isPinFocused = value;
                this.RaisePropertyChanged();
            }
        }

        private bool isInitializing;

        /// <summary>
        /// True when CardInfo reports that the unblocked PIN is not initialized yet. It switches
        /// the title, button text, instructions and dialog wording between the "set" and "unlock"
        /// variants.
        /// </summary>
        public bool IsInitializing
        {
            get => this.isInitializing;

            set
            {
                if (this.isInitializing == value)
                {
                    return;
                }

                this.isInitializing = value;
                this.RaisePropertyChanged();
            }
        }

        private PinType unblockedPinType;

        /// <summary>
        /// Copied from UnblockedPinObject.Type in GetRunParams and used mainly as a format argument
        /// in the localized texts.
        /// </summary>
        public PinType UnblockedPinType
        {
            get => this.unblockedPinType;

            set
            {
                if (this.unblockedPinType == value)
                {
                    return;
                }

                this.unblockedPinType = value;
                this.RaisePropertyChanged();
            }
        }

        private PinType unblockedByPinType;

        /// <summary>
        /// Copied from UnblockedByPinObject.Type. It selects the message in
        /// HandleBlockedDuringUnblocking and appears in the PIN-pad error texts.
        /// </summary>
        public PinType UnblockedByPinType
        {
            get => this.unblockedByPinType;

            set
            {
                if (this.unblockedByPinType == value)
                {
                    return;
                }

                this.unblockedByPinType = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The localized first-form name of the unblocking PIN type, computed in
        /// SetupUiByInputParams. It stays null until Run has set up the UI.
        /// </summary>
        private string unblockedByObjectFirstForm;

        /// <summary>
        /// The localized second-form name of the unblocking PIN type. It differs from the first
        /// form only for AuthenticationPin (see LocalizePinType). GetInstructions and the error
        /// dialogs read it, so it must be computed before them.
        /// </summary>
        private string unblockedByObjectSecondForm;

        /// <summary>
        /// The PIN being unblocked or initialized. NavigateSamePin uses it to return to that PIN's
        /// detail view after every outcome.
        /// </summary>
        private PinInfo unblockedPinObject;

        public PinInfo UnblockedPinObject
        {
            get => this.unblockedPinObject;
            set
            {
                if (Equals(this.unblockedPinObject, value))
                {
                    return;
                }

                this.unblockedPinObject = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The PIN whose value authorizes the operation. ShowRemainingAttempts reports its try
        /// counter, and its UnblockPermission list drives HandleBlockedDuringUnblocking.
        /// </summary>
        private PinInfo unblockedByPinObject;

        public PinInfo UnblockedByPinObject
        {
            get => this.unblockedByPinObject;

            set
            {
                if (Equals(this.unblockedByPinObject, value))
                {
                    return;
                }

                this.unblockedByPinObject = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Set only for standard readers in SetupUiByInputParams. The PIN-pad path leaves this
        /// label and the tooltips below untouched.
        /// </summary>
        private string unblockByLabel;

        public string UnblockByLabel
        {
            get => this.unblockByLabel;
            set
            {
                if (string.Equals(this.unblockByLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.unblockByLabel = value;
                this.RaisePropertyChanged();
            }
        }

        String newPinLabel;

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
                this.RaisePropertyChanged();
            }
        }

        private string newPin2Label;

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
                this.RaisePropertyChanged();
            }
        }

        private string unblockByToolTip;

        public string UnblockByToolTip
        {
            get => this.unblockByToolTip;
            set
            {
                if (string.Equals(this.unblockByToolTip, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.unblockByToolTip = value;
                this.RaisePropertyChanged();
            }
        }

        private string newPinToolTip;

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
                this.RaisePropertyChanged();
            }
        }

        private string newPin2ToolTip;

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
                this.RaisePropertyChanged();
            }
        }

        private string instructionText;

        public string InstructionText
        {
            get => this.instructionText;
            set
            {
                if (string.Equals(this.instructionText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.instructionText = value;
                this.RaisePropertyChanged();
            }
        }

        private string instructionText2;

        public string InstructionText2
        {
            get => this.instructionText2;
            set
            {
                if (string.Equals(this.instructionText2, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.instructionText2 = value;
                this.RaisePropertyChanged();
            }
        }

        private string instructionText3;

        public string InstructionText3
        {
            get => this.instructionText3;
            set
            {
                if (string.Equals(this.instructionText3, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.instructionText3 = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Holds the tries left on the unblocking PIN. ShowRemainingAttempts sets it on Run, and
        /// the error handlers clear it and then refill it on a wrong entry.
        /// </summary>
        private string attemptsRemainingText;

        public string AttemptsRemainingText
        {
            get => this.attemptsRemainingText;
            set
            {
                if (string.Equals(this.attemptsRemainingText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.attemptsRemainingText = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// ShowRemainingAttempts shows it only when tries have already been used or the card type
        /// is unknown. A wrong entry always shows it.
        /// </summary>
        private bool attemptsRemainingTextVisible;

        public bool AttemptsRemainingTextVisible
        {
            get => this.attemptsRemainingTextVisible;
            set
            {
                if (this.attemptsRemainingTextVisible == value)
                {
                    return;
                }

                this.attemptsRemainingTextVisible = value;
                this.RaisePropertyChanged();
            }
        }

        private string setButtonText;

        public string SetButtonText
        {
            get => this.setButtonText;
            set
            {
                if (string.Equals(this.setButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.setButtonText = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The value typed for the unblocking PIN. UnblockPinWithStandardReader encodes it as
        /// ASCII, and ClearPinInputs resets it to null after every attempt.
        /// </summary>
        private string unblockByPin;

        [Required]
        public string UnblockByPin
        {
            get => this.unblockByPin;
            set
            {
                if (string.Equals(this.unblockByPin, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.unblockByPin = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The new value for the unblocked PIN. It is encoded as ASCII and sent as
        /// unblockedPinValue on the standard-reader path.
        /// </summary>
        private string newPin;

        [Required]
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
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The second entry of the new value. Its label and tooltip come from the NewPin2
        /// localization keys.
        /// </summary>
        private string newPin2;

        [Required]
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
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Built by CreatePinValueValidationRegex from the unblocked PIN's maximum length.
        /// ValidateNewPinTextInput uses it to filter each typed fragment.
        /// </summary>
        private Regex validUnblockedPinValidationRegex;

        public Regex ValidUnblockedPinValidationRegex
        {
            get => this.validUnblockedPinValidationRegex;

            set
            {
                if (Equals(this.validUnblockedPinValidationRegex, value))
                {
                    return;
                }

                this.validUnblockedPinValidationRegex = value;

                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The same kind of filter, built from the unblocking PIN's maximum length and used by
        /// ValidateUnblockedByPinTextInput.
        /// </summary>
        private Regex validUnblockedByPinValidationRegex;

        public Regex ValidUnblockedByPinValidationRegex
        {
            get => this.validUnblockedByPinValidationRegex;

            set
            {
                if (Equals(this.validUnblockedByPinValidationRegex, value))
                {
                    return;
                }

                this.validUnblockedByPinValidationRegex = value;

                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// True only when CardInfo.IsPinpadSupported is exactly true, so null counts as false. In
        /// that mode the reader collects both PIN values and null byte arrays are passed to the
        /// service.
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
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Has no backing field. Its changes reach the command because
        /// MainWindowContext_PropertyChanged re-raises CanExecuteChanged while the view model is
        /// activated.
        /// </summary>
        public bool IsBusy
        {
            get => this.mainWindowContext.IsBusy;
        }

        /// <summary>
        /// Created once in InitializeCommands. It is also registered by name with the base class
        /// there.
        /// </summary>
        private RelayCommand setPinCommand;

        public RelayCommand SetPinCommand
        {
            get => this.setPinCommand;

            set
            {
                if (Equals(this.setPinCommand, value))
                {
                    return;
                }

                this.setPinCommand = value;

                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The backing field for IsPinPadReader, which GetRunParams assigns through the property.
        /// </summary>
        private bool isPinPadReader;

        /// <summary>
        /// Throws through Guard when any dependency is null, then sets a provisional title, clears
        /// the inputs and builds the command. cardContext and the PIN objects stay unset until Run.
        /// </summary>
        public UnblockPinViewModel(IMainWindowContext mainWindowContext, INavigationService navigationService, IDialogBoxService dialogBoxService, IPinActionsService pinActionsService, IDispatcherProvider dispatcherProvider, IUnblockPinObjectChainService unblockPinObjectChainService, ISpeEventUiHandlingService speEventUiHandlingService, ILocalizationService localizationService)
        {
            Guard.ThrowIfNull(mainWindowContext, nameof(mainWindowContext));
            Guard.ThrowIfNull(navigationService, nameof(navigationService));
            Guard.ThrowIfNull(dialogBoxService, nameof(dialogBoxService));
            Guard.ThrowIfNull(pinActionsService, nameof(pinActionsService));
            Guard.ThrowIfNull(dispatcherProvider, nameof(dispatcherProvider));
            Guard.ThrowIfNull(unblockPinObjectChainService, nameof(unblockPinObjectChainService));
            Guard.ThrowIfNull(speEventUiHandlingService, nameof(speEventUiHandlingService));
            Guard.ThrowIfNull(localizationService, nameof(localizationService));

            this.mainWindowContext = mainWindowContext;
            this.navigationService = navigationService;
            this.dialogBoxService = dialogBoxService;
            this.pinActionsService = pinActionsService;
            this.unblockPinObjectChainService = unblockPinObjectChainService;
            this.speEventUiHandlingService = speEventUiHandlingService;
            this._loc = localizationService;

            // Assigned through the property, so this raises PropertyChanged and the
            // CanExecuteChanged hook before the command exists.
            this.Logger = NullLogger.Instance;

            // A provisional title. SetupUiByInputParams replaces it with a formatted initialize or
            // unblock title on every Run.
            ViewTitle = this._loc.Get("UNBLOCK_PIN_OBJECT");

            InitializeProperties();

            InitializeCommands();
        }

        /// <inheritdoc/>
        public void Run(NavigationContext args)
        {
            // Clears validation errors first so that errors left from an earlier Run do not keep
            // HasErrors true and disable the command.
            ClearValidationErrors();

            // Must come before the steps below, because they read UnblockedByPinObject,
            // IsPinPadReader, IsInitializing and the regexes that it sets. It throws
            // ArgumentOutOfRangeException when the context or a parameter is missing.
            GetRunParams(args);

            ClearPinInputs();

            // Does nothing on a PIN-pad reader, where no attempt counter is shown before the
            // reader prompts.
            ShowRemainingAttempts();

            SetupUiByInputParams();

            IsPinFocused = true;

            // cardContext is set now, so the pinActionsService check inside CanUnblockPinObject
            // can give a real answer.
            RaiseCanExecuteChanged();

            // UnblockPinObject is async void, so Run returns while the reader is still waiting for
            // input. The result is handled entirely inside the PIN-pad path.
            if (this.IsPinPadReader)
            {
                // One action command capable
                UnblockPinObject();
            }
        }

        private void ShowRemainingAttempts()
        {
            if (this.IsPinPadReader) return;

            // Assumes GetRunParams has already set this PIN. With a null value the member accesses
            // below throw.
            var pinInfo = this.UnblockedByPinObject;

            // A missing TryLimit falls back to the maximum. For example, TryLimit null and
            // MaxTryLimit 3 give 3 remaining, which equals the limit, so the text stays hidden.
            var attemptsRemaining = pinInfo.TryLimit ?? pinInfo.MaxTryLimit;

            var attemptsLimit = pinInfo.MaxTryLimit;

            string attemptsText;

            // For an unknown card, the count is replaced by a "not known" text and always shown,
            // and the method returns early.
            if (pinInfo.Card.IsUnknownCard())
            {
                //BYPASS ERROR ------------------------------------------------

                this.logger.Debug(string.Format("IsUnknownCard - Bypassing: UnblockPinViewModel - HandleChangePinError - " +
                    $"{nameof(ShowRemainingAttempts)}"));

                attemptsText = this._loc.GetLocalizedText("PinTextService_PinVisualInfo_PinAttempts_Notknown");

                AttemptsRemainingText = string.Format(
                        this._loc.GetLocalizedText("UnblockPinViewModel_AttemptsRemainingText"),
                        pinInfo.Type,
                        attemptsText);

                AttemptsRemainingTextVisible = true;

                return;

                //Alta integración de errores ---------------------------------
            }

            // The format receives the PIN type and the nullable count. A null count formats as an
            // empty string.
            AttemptsRemainingText = string.Format(this._loc.GetLocalizedText
                ("UnblockPinViewModel_AttemptsRemainingText"), pinInfo.Type, attemptsRemaining);

            // Shown only after tries were used. For example, TryLimit 2 and MaxTryLimit 3 give 2 <
            // 3, so the text is visible, while TryLimit 3 hides it. The lifted comparison is
            // already false when either value is null.
            AttemptsRemainingTextVisible = attemptsRemaining < attemptsLimit
                && attemptsRemaining.HasValue && attemptsLimit.HasValue;
        }

        private void SetupUiByInputParams()
        {
            // Both forms are computed before GetInstructions, which reads
            // unblockedByObjectSecondForm from the field rather than taking it as a parameter.
            this.unblockedByObjectFirstForm = LocalizePinType(this.UnblockedByPinType, firstForm: true);

            this.unblockedByObjectSecondForm = LocalizePinType(this.UnblockedByPinType, firstForm: false);

            (InstructionText, InstructionText2, InstructionText3) =
                GetInstructions(this.UnblockedPinObject, this.UnblockedByPinObject);

            // The title format takes the unblocked PIN type in both variants. Only the resource
            // key depends on IsInitializing.
            ViewTitle = IsInitializing
                ? string.Format(this._loc.GetLocalizedText("UnblockPinViewModel_ViewTitle_Initialize"),
                    this.UnblockedPinType)
                : string.Format(this._loc.GetLocalizedText("UnblockPinViewModel_ViewTitle_Unblock"),
                    this.UnblockedPinType);

            // Labels, button text and tooltips matter only when the user types the values. On a
            // PIN-pad reader they keep their previous values, which are null the first time.
            if (!this.IsPinPadReader)
            {
                this.UnblockByLabel = this.unblockedByObjectFirstForm + ":";

                this.NewPinLabel = $"{this.UnblockedPinType}:";

                this.NewPin2Label = string.Format(this._loc.GetLocalizedText
                    ("UnblockPinViewModel_NewPin2Label"), this.UnblockedPinType);

                this.SetButtonText = this.IsInitializing
                    ? this._loc.GetLocalizedText("UnblockPinViewModel_Command_Initialize")
                    : this._loc.GetLocalizedText("UnblockPinViewModel_Command_Unblock");

                int unblockedByMinLength = this.pinActionsService.GetMinLength(this.UnblockedByPinObject);
                int unblockedByMaxLength = this.pinActionsService.GetMaxLength(this.UnblockedByPinObject);
                int unblockedMinLength = this.pinActionsService.GetMinLength(this.UnblockedPinObject);
                // For AuthenticationPin the tooltip counts hex characters, so the service maximum
                // is doubled. For example, 8 becomes 16. The keystroke regex still uses the
                // undoubled service value.
                int unblockedMaxLength = this.UnblockedPinObject.Type == PinType.AuthenticationPin
                    ? this.pinActionsService.GetMaxLength(this.UnblockedPinObject) * 2
                    : this.pinActionsService.GetMaxLength(this.UnblockedPinObject);

                string length_unblockedMinLength = unblockedMinLength.ToString();
                string length_unblockedMaxLength = unblockedMaxLength.ToString();

                // The value type follows the unblocked PIN and is reused in UnblockByToolTip as
                // well.
                string valuesType = this.UnblockedPinObject.Type == PinType.AuthenticationPin
                    ? this._loc.GetLocalizedText("ChangePinViewModel_HexChars")
                    : this._loc.GetLocalizedText("ChangePinViewModel_Digits");

                string pinObject = this._loc.GetPinObjectFirstFormText(this.UnblockedPinObject.Type);

                // For an unknown card, only the two new-PIN tooltips lose their numbers: the
                // minimum becomes empty and the maximum becomes the "not known" text.
                // UnblockByToolTip keeps the service lengths.
                if (this.UnblockedPinObject.Card.IsUnknownCard())
                {
                    //BYPASS ERROR ------------------------------------------------

                    this.logger.Debug(string.Format("IsUnknownCard - Bypassing: UnblockPinViewModel - SetupUiByInputParams - " +
                        "GetPinVisualInfo - " +
                        $"PinToolTip, {nameof(this.NewPinToolTip)}, {nameof(this.NewPin2ToolTip)}"));

                    string unknownInfo = this._loc.GetLocalizedText("PinTextService_PinVisualInfo_PinLength_Notknown");

                    length_unblockedMinLength = string.Empty;

                    length_unblockedMaxLength = unknownInfo;

                    //Alta integración de errores ---------------------------------
                }

                // The first tooltip uses the same format key as the new-PIN tooltip, with the
                // unblocking PIN's own name and lengths as arguments 0 to 2.
                this.UnblockByToolTip = string.Format(this._loc.GetLocalizedText
                    ("ChangePinViewModel_NewPinTooltip"),
                    unblockedByObjectFirstForm,
                    unblockedByMinLength,
                    unblockedByMaxLength,
                    valuesType);

                this.NewPinToolTip = string.Format(this._loc.GetLocalizedText
                ("ChangePinViewModel_NewPinTooltip"),
                    pinObject,
                    length_unblockedMinLength,
                    length_unblockedMaxLength,
                    valuesType);

                this.NewPin2ToolTip = string.Format(this._loc.GetLocalizedText
                ("ChangePinViewModel_NewPin2Tooltip"),
                    pinObject,
                    length_unblockedMinLength,
                    length_unblockedMaxLength,
                    valuesType);
            }
        }

        /// <summary>
        /// Returns the first form whenever firstForm is true. With firstForm false, only
        /// AuthenticationPin gets a distinct second form, and every other type falls back to its
        /// first form.
        /// </summary>
        private string LocalizePinType(PinType pinType, bool firstForm = true)
        {
            if (firstForm) return this._loc.GetPinObjectFirstFormText(pinType);

            string result;

            switch (pinType)
            {
                case PinType.AuthenticationPin:
                    result = this._loc.GetPinObjectSecondFormText(pinType);
                    break;

                default:
                    result = this._loc.GetPinObjectFirstFormText(pinType);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Picks one of four text sets from IsInitializing and IsPinPadReader. The parameter's type
        /// only selects the initialize wording. The formatted names come from UnblockedPinType and
        /// unblockedByObjectSecondForm, so GetRunParams and the form fields must be set first.
        /// </summary>
        private (string instructionText1, string instructionText2, string instructionText3) 
            GetInstructions(PinInfo unblockedPinInfo, PinInfo unblockedByPinInfo)
        {
            PinType type = unblockedPinInfo.Type;

            string info1 = string.Empty;
            string info2 = string.Empty;
            string info3 = string.Empty;

            if (this.IsInitializing)
            {
                // When initializing, the first line has separate keys for PinUnblockKey and
                // QualifiedPin. Every other type uses the generic pin-object key.
                info1 = type switch
                {
                    PinType.PinUnblockKey => string.Format(
                        this._loc.GetLocalizedText("UnblockPinViewModel_InstructionText1_Init_PUK"),
                        this.UnblockedPinType),
                    PinType.QualifiedPin => string.Format(
                        this._loc.GetLocalizedText("UnblockPinViewModel_InstructionText1_Init_QPIN"),
                        this.UnblockedPinType),
                    _ => string.Format(this._loc.GetLocalizedText("UnblockPinViewModel_InstructionText1_Init_PinObject"),
                        this.UnblockedPinType),
                };

                // A PIN-pad reader gets all three lines and returns. A common reader leaves the
                // second line empty.
                if (this.IsPinPadReader)
                {
                    info2 = string.Format(this._loc.GetLocalizedText("UnblockPinViewModel_InstructionText2_Init_PinPadReader"),
                        this.UnblockedPinType, this.unblockedByObjectSecondForm);

                    info3 = string.Format(this._loc.GetLocalizedText("UnblockPinViewModel_InstructionText3_Init_PinPadReader"),
                        this.UnblockedPinType);

                    return (info1, info2, info3);
                }

                info3 = string.Format(this._loc.GetLocalizedText
                    ("UnblockPinViewModel_InstructionText3_Init_CommonReader"),
                    this.UnblockedPinType, this.unblockedByObjectSecondForm);

                return (info1, info2, info3);
            }

            // When unblocking, the first line is the same for both reader kinds. Only the second
            // and third lines depend on the reader.
            info1 = string.Format(this._loc.GetLocalizedText("UnblockPinViewModel_InstructionText1_Unblock"), 
                this.UnblockedPinType, this.unblockedByObjectSecondForm);

            if (this.IsPinPadReader)
            {
                info2 = string.Format(this._loc.GetLocalizedText
                    ("UnblockPinViewModel_InstructionText2_Unblock_PinPadReader"),
                    this.UnblockedPinType, this.unblockedByObjectSecondForm);

                info3 = string.Format(this._loc.GetLocalizedText
                    ("UnblockPinViewModel_InstructionText3_Unblock_PinPadReader"),
                    this.UnblockedPinType);

                return (info1, info2, info3);
            }

            // The format arguments come in the opposite order from the PIN-pad variant, with the
            // unblocking name first, to match this key's placeholders.
            info3 = string.Format(this._loc.GetLocalizedText
                ("UnblockPinViewModel_InstructionText3_Unblock_CommonReader"),
                this.unblockedByObjectSecondForm, this.UnblockedPinType);

            return (info1, info2, info3);
        }

        private void GetRunParams(NavigationContext args)
        {
            // The type pattern also rejects a null ObjectContext, and both cases throw
            // ArgumentOutOfRangeException.
            if (args.ObjectContext is not CardInfoViewModel context)
            {
                throw new ArgumentOutOfRangeException(nameof(args.ObjectContext), $"{nameof(args.ObjectContext)} should be of type {nameof(CardInfoViewModel)}");
            }

            this.cardContext = context;

            // A stored null value makes ?? throw ArgumentOutOfRangeException. A non-PinInfo value
            // fails the cast with InvalidCastException.
            var unblockedPinInfo = (PinInfo)args?.Params["UnblockedPin"] ?? throw new ArgumentOutOfRangeException(nameof(args.Params), "UnblockedPin param not found");

            UnblockedPinObject = unblockedPinInfo;

            UnblockedPinType = unblockedPinInfo.Type;

            var unblockedByPinInfo = (PinInfo)args?.Params["UnblockedByPin"] ?? throw new ArgumentOutOfRangeException(nameof(args.Params), "UnblockedByPin param not found");

            UnblockedByPinObject = unblockedByPinInfo;

            UnblockedByPinType = unblockedByPinInfo.Type;

            // This check runs after both PIN objects are assigned, so on failure the PIN
            // properties keep the new values.
            if (this.cardContext.CardInfo == null)
            {
                throw new ArgumentOutOfRangeException(nameof(args.Params), "CardInfo parameter not found");
            }

            IsPinPadReader = context.CardInfo.IsPinpadSupported == true;

            // GetIsPinInitialized is asked about the unblocked PIN. A false answer switches the
            // whole screen into initialize mode.
            IsInitializing = !context.CardInfo.GetIsPinInitialized(this.UnblockedPinObject);

            // Each PIN gets its own regex, because the maximum length differs per PIN object.
            ValidUnblockedPinValidationRegex = CreatePinValueValidationRegex(UnblockedPinObject);
            ValidUnblockedByPinValidationRegex = CreatePinValueValidationRegex(UnblockedByPinObject);
        }

        /// <summary>
        /// Builds an anchored pattern that accepts letters, digits and the listed punctuation, from
        /// zero up to maxLength characters. For example, maxLength 8 ends the pattern with {0,8}.
        /// Because it is matched against one keystroke's text, it acts mainly as a character
        /// whitelist.
        /// </summary>
        private Regex CreatePinValueValidationRegex(PinInfo pinInfo)
        {
            Guard.ThrowIfNull(pinInfo, nameof(pinInfo));

            int minLength = this.pinActionsService.GetMinLength(pinInfo);

            int maxLength = this.pinActionsService.GetMaxLength(pinInfo);

            Regex mNewPinRegex = new Regex("^[A-Za-z0-9*.!@$%^&(){}\\[\\]:;<>,.?/~_+\\-=|\\\\]{0," + maxLength + "}$");

            return mNewPinRegex;
        }

        /// <summary>
        /// Must be paired with Deactivate. The subscription holds a delegate to this instance
        /// inside the main window context.
        /// </summary>
        public void Activate()
        {
            this.mainWindowContext.PropertyChanged += MainWindowContext_PropertyChanged;
        }

        /// <summary>
        /// Any main window property change, including IsBusy, re-evaluates the command's
        /// enablement.
        /// </summary>
        private void MainWindowContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaiseCanExecuteChanged();
        }

        public void Deactivate()
        {
            this.mainWindowContext.PropertyChanged -= MainWindowContext_PropertyChanged;
        }

        /// <summary>
        /// A text input handler: setting Handled rejects the typed text. With no PIN object, every
        /// input is accepted.
        /// </summary>
        public void ValidateUnblockedByPinTextInput(object sender, TextCompositionEventArgs e)
        {
            if (this.UnblockedByPinObject is not { } pin)
            {
                return;
            }

            // A missing MaxPinLength falls back to 10 characters.
            var pinMaxLength = pin.MaxPinLength ?? 10;

            // A null regex counts as valid input.
            var isValidInput = this.ValidUnblockedByPinValidationRegex is not { } regex || regex.IsMatch(e.Text);

            // When sender is not a PasswordBox, the lifted comparison is null >= n, which is
            // false, so no limit applies. For example, with a maximum of 6 and 6 characters
            // already typed, the next character is rejected.
            var isMaxLength = (sender as PasswordBox)?.Password.Length >= pinMaxLength;

            e.Handled = isMaxLength || !isValidInput;
        }

        public void ValidateNewPinTextInput(object sender, TextCompositionEventArgs e)
        {
            if (this.UnblockedPinObject is not { } pin)
            {
                return;
            }

            // Mirrors the unblocking-PIN handler, but uses the unblocked PIN's maximum length and
            // regex.
            var pinMaxLength = pin.MaxPinLength ?? 10;

            var isValidInput = this.ValidUnblockedPinValidationRegex is not { } regex || regex.IsMatch(e.Text);

            var isMaxLength = (sender as PasswordBox)?.Password.Length >= pinMaxLength;

            e.Handled = isMaxLength || !isValidInput;
        }

        /// <summary>
        /// Sets Handled only for Space, so every other key passes through to the text input
        /// handlers.
        /// </summary>
        public void DisableWhiteKeys(object sender, KeyEventArgs e)
        {
            e.Handled = e.Key == Key.Space;
        }

        private void InitializeProperties()
        {
            ClearPinInputs();
        }

        /// <summary>
        /// Each setter raises PropertyChanged, so bound inputs and the command refresh. Values that
        /// are already null raise nothing.
        /// </summary>
        private void ClearPinInputs()
        {
            UnblockByPin = null;
            NewPin = null;
            NewPin2 = null;
        }

        private void InitializeCommands()
        {
            // Execution goes through the async void UnblockPinObject, and enablement through
            // CanUnblockPinObject.
            SetPinCommand = new RelayCommand(
                UnblockPinObject,
                CanUnblockPinObject
            );

            RegisterCommand(nameof(SetPinCommand), () => SetPinCommand);
        }

        /// <summary>
        /// Before Run, cardInfo is null and is passed on as null. The command stays disabled while
        /// validation errors exist or the main window is busy.
        /// </summary>
        private bool CanUnblockPinObject()
        {
            var cardInfo = this.cardContext?.CardInfo;

            return !HasErrors && !IsBusy && this.pinActionsService.CanUnblockPinObject(cardInfo, this.UnblockedPinObject);
        }

        /// <summary>
        /// Fetches the PinInfo again from the card info by type. Only the standard-reader path uses
        /// this for the chain lookup; the PIN-pad path uses UnblockedPinObject.
        /// </summary>
        private PinInfo GetPin()
        {
            return this.pinActionsService.GetPinObjectInfo(this.cardContext?.CardInfo, this.UnblockedPinType);
        }

        /// <summary>
        /// Async void because it is the command's action. Both paths catch their own exceptions,
        /// and ConfigureAwait(true) keeps the continuations on the UI context for property and
        /// dialog updates.
        /// </summary>
        private async void UnblockPinObject()
        {
            if (this.IsPinPadReader)
            {
                await UnblockPinWithPinPadReader().ConfigureAwait(true);
            }
            else
            {
                await UnblockPinWithStandardReader().ConfigureAwait(true);
            }
        }

        private async Task UnblockPinWithPinPadReader()
        {
            var reader = this.cardContext.ReaderInfo;

            var pin = this.UnblockedPinObject;

            var cardInfo = this.cardContext.CardInfo;

            // The words are chosen before the call so that the success and failure texts match the
            // mode that was active when the operation started.
            string actionName = this.IsInitializing
                ? this._loc.Get("is_set")
                : this._loc.Get("unlocked ");

            string errorActionName = this.IsInitializing
                ? this._loc.Get("set")
                : this._loc.Get("unlock");

            try
            {
                try
                {
                    // The PIN values are null because the reader collects them. HandleSpeEvent
                    // forwards the reader's events to the UI handling service while the call is in
                    // progress.
                    var changeResult = await this.pinActionsService.UnblockPinAsync(
                        readerInfo: reader,
                        unblockingPin: this.UnblockedByPinObject,
                        unblockingPinValue: null,
                        unblockedPin: this.UnblockedPinObject,
                        unblockedPinValue: null,
                        0,
                        this.HandleSpeEvent).ConfigureAwait(true);

                    // On success the card tree is refreshed before HandleUnblockPinOk, which may
                    // navigate away.
                    if (IsPinUnblocked(changeResult))
                    {
                        await RefreshTreeCardInfo().ConfigureAwait(true);

                        HandleUnblockPinOk(cardInfo, pin, actionName);

                        return;
                    }

                    // A non-success status does not throw. It is routed to the PIN-pad error
                    // handler, which may retry or navigate.
                    await HandleUnblockPinWithPinPadReaderError(changeResult, pin).ConfigureAwait(true);
                }
                catch (CardException ex)
                {
                    // A cancel on the reader returns to the PIN detail view without refreshing the
                    // tree or showing an error dialog.
                    if (ex.Reason == CardExceptionReason.OperationInterruptedByUser)
                    {
                        NavigateSamePin(this.UnblockedPinObject);

                        return;
                    }

                    // Other card failures refresh the tree, report the error through the service,
                    // then return to the detail view.
                    await RefreshTreeCardInfo().ConfigureAwait(true);

                    this.pinActionsService.HandleException(this.mainWindowContext.MainWindow,
                        $"{string.Format(this._loc.Get("Value_couldNotBe_"), this.UnblockedPinType)} {errorActionName}.", ex, MessageBoxImage.Error);

                    NavigateSamePin(this.UnblockedPinObject);
                }
                catch (Win32Exception ex)
                {
                    await RefreshTreeCardInfo().ConfigureAwait(true);

                    this.pinActionsService.HandleException(this.mainWindowContext.MainWindow,
                        $"{string.Format(this._loc.Get("Value_couldNotBe_"), this.UnblockedPinType)} {errorActionName}.", ex, MessageBoxImage.Error);

                    NavigateSamePin(this.UnblockedPinObject);
                }
                catch (Exception ex)
                {
                    await RefreshTreeCardInfo().ConfigureAwait(true);

                    // Unlike the two typed catches above, no MessageBoxImage argument is passed
                    // here.
                    this.pinActionsService.HandleException(this.mainWindowContext.MainWindow,
                        $"{string.Format(this._loc.Get("Value_couldNotBe_"), this.UnblockedPinType)} {errorActionName}.", ex);

                    NavigateSamePin(this.UnblockedPinObject);
                }
            }
            finally
            {
                // Runs after success, errors, cancel and any retry started from the error handler,
                // so typed values never outlive an attempt.
                ClearPinInputs();
            }
        }

        private void HandleSpeEvent(SpeEventBase speEvent)
        {
            this.speEventUiHandlingService.HandleSpeEvent(speEvent, UnblockedPinObject, UnblockedByPinObject);
        }

        private async Task UnblockPinWithStandardReader()
        {
            var reader = this.cardContext.ReaderInfo;

            var cardInfo = this.cardContext.CardInfo;

            // This PinInfo is looked up fresh from the card info by type and is passed to the
            // chain service and the error handler.
            var pin = GetPin();

            IsPinFocused = false;

            string actionName = this.IsInitializing
                ? this._loc.Get("is_set")
                : this._loc.Get("unlocked ");

            string errorActionName = this.IsInitializing
                ? this._loc.Get("set")
                : this._loc.Get("unlock");

            // Shown in the busy indicator while the card call runs.
            string statusMessage = this.IsInitializing
                ? $"{this._loc.Get("Settings")} {this.UnblockedPinType} ..."
                : $"{this._loc.Get("Unlocking")} {this.UnblockedPinType} ...";

            try
            {
                try
                {
                    // The indicator is disposed explicitly before any result dialog so it closes
                    // first. The using block still covers the exception paths.
                    using (var busyDialog = this.mainWindowContext.ShowBusyIndicator(statusMessage, false))
                    {
                        // Encoding.ASCII turns any non-ASCII character into '?'. The keystroke
                        // regexes admit only ASCII characters.
                        var encoding = Encoding.ASCII;

                        // A null UnblockByPin or NewPin makes GetBytes throw
                        // ArgumentNullException, which ends up in the general catch below.
                        var unblockingPinValue = encoding.GetBytes(this.UnblockByPin);

                        var unblockedPinValue = encoding.GetBytes(this.NewPin);

                        var changeResult = await this.pinActionsService.UnblockPinAsync(
                            readerInfo: reader,
                            unblockingPin: this.UnblockedByPinObject,
                            unblockingPinValue: unblockingPinValue,
                            unblockedPin: this.UnblockedPinObject,
                            unblockedPinValue: unblockedPinValue,
                            0).ConfigureAwait(true);

                        if (IsPinUnblocked(changeResult))
                        {
                            await RefreshTreeCardInfo().ConfigureAwait(true);

                            busyDialog?.Dispose();

                            HandleUnblockPinOk(cardInfo, pin, actionName);

                            return;
                        }

                        // The indicator is closed before the error handler opens dialogs or starts
                        // a retry.
                        busyDialog?.Dispose();

                        // Awaited inside the try, so a retry started there still sees the current
                        // inputs. This call's finally clears them only after the retry returns.
                        await HandleUnblockPinError(changeResult, pin).ConfigureAwait(true);
                    }
                }
                catch (CardException ex)
                {
                    // A user cancel leaves the view without navigating. The finally still clears
                    // the inputs.
                    if (ex.Reason == CardExceptionReason.OperationInterruptedByUser)
                    {
                        return;
                    }

                    await RefreshTreeCardInfo().ConfigureAwait(true);

                    this.pinActionsService.HandleException(this.mainWindowContext.MainWindow,
                        $"{string.Format(this._loc.Get("Value_couldNotBe_"), this.UnblockedPinType)} {errorActionName}.", ex, MessageBoxImage.Error);

                    NavigateSamePin(this.UnblockedPinObject);
                }
                catch (Win32Exception ex)
                {
                    await RefreshTreeCardInfo().ConfigureAwait(true);

                    this.pinActionsService.HandleException(this.mainWindowContext.MainWindow,
                        $"{string.Format(this._loc.Get("Value_couldNotBe_"), this.UnblockedPinType)} {errorActionName}.", ex, MessageBoxImage.Error);

                    NavigateSamePin(this.UnblockedPinObject);
                }
                catch (Exception ex)
                {
                    await RefreshTreeCardInfo().ConfigureAwait(true);

                    this.pinActionsService.HandleException(this.mainWindowContext.MainWindow,
                        $"{string.Format(this._loc.Get("Value_couldNotBe_"), this.UnblockedPinType)}  {errorActionName}.", ex);

                    NavigateSamePin(this.UnblockedPinObject);
                }
            }
            finally
            {
                ClearPinInputs();
            }
        }

        private void HandleUnblockPinOk(CardInfo cardInfo, PinInfo pin, string actionName)
        {
            // The chain service decides whether another PIN should follow. A null result ends the
            // chain with an information dialog.
            var nextPinInfo = this.unblockPinObjectChainService.GetNextPinInfoToUnblock(cardInfo, pin);

            if (nextPinInfo != null)
            {
                // The next PIN's own state picks the verb: "unlock" if it is already initialized,
                // "set" otherwise.
                string nextAction = cardInfo.GetIsPinInitialized(nextPinInfo)
                    ? this._loc.Get("unlock")
                    : this._loc.Get("set");

                // The format gets the current PIN type and action, then the next action and type
                // twice, to fill the question's placeholders.
                string text = string.Format(this._loc.Get("nextActionQuestion"),
                    UnblockedPinType, actionName, nextAction,
                    nextPinInfo.Type, nextAction,
                    nextPinInfo.Type);

                var result = this.dialogBoxService.Show(this.mainWindowContext.MainWindow, text, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);

                if (result == MessageBoxResult.Yes)
                {
                    // Yes opens the unblock view for the next PIN through the navigation service.
                    // No returns to the current PIN's detail view.
                    this.navigationService.NavigateUnblockPin(this.cardContext, nextPinInfo);
                }
                else
                {
                    NavigateSamePin(this.UnblockedPinObject);
                }
            }
            else
            {
                this.dialogBoxService.Show(this.mainWindowContext.MainWindow,
                    string.Format(this._loc.Get("unlockResultMessage"), UnblockedPinType, actionName),
                    MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);

                NavigateSamePin(this.UnblockedPinObject);
            }
        }

        /// <summary>
        /// Only Success counts. Every other status goes to an error handler.
        /// </summary>
        private bool IsPinUnblocked(UnblockPinResult changeResult)
        {
            return changeResult.Status == CardAuthStatus.Success;
        }

        private async Task HandleUnblockPinError(UnblockPinResult changeResult, PinInfo pinInfo)
        {
            var status = changeResult.Status;

            // The stale counter is cleared first. Only the WrongEntry branch fills it again.
            AttemptsRemainingText = null;
            AttemptsRemainingTextVisible = false;

            string errorActionName = this.IsInitializing
                    ? this._loc.Get("set")
                    : this._loc.Get("unlock");

            // The unblocking PIN was blocked by this attempt. The tree is refreshed before
            // deciding, so that the validity checks in the handlers see the card's new state.
            if (status == CardAuthStatus.BlockedDuringUnblocking)
            {
                await RefreshTreeCardInfo().ConfigureAwait(true);

                if (IsSpecialCaseBlockedIokDuringUnblockPuk())
                {
                    HandleSpecialCaseBlockedIokDuringUnblockPuk();
                }
                else
                {
                    HandleBlockedDuringUnblocking();
                }
            }
            else if (status == CardAuthStatus.WrongEntry)
            {
                // On a wrong entry the user stays on this view with the counter for the unblocking
                // PIN shown and focus restored.
                var attemptsRemaining = changeResult.AttemptsRemaining;

                this.dialogBoxService.Show(this.mainWindowContext.MainWindow,
                string.Format(
                        this._loc.Get("unlockFailedMessage"),
                        UnblockedPinType,
                        errorActionName,
                        unblockedByObjectSecondForm,
                        unblockedByObjectSecondForm),
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

                // Unknown cards show a localized "Unknown" in place of the count.
                if (pinInfo.Card.IsUnknownCard())
                {
                    //BYPASS ERROR ------------------------------------------------

                    this.logger.Debug(string.Format("IsUnknownCard - Bypassing: UnblockPinViewModel - HandleUnblockPinError - " +
                        "WrongEntry - attemptsRemaining"));

                    AttemptsRemainingText = $"{this._loc.Get("RemainingNumberOfAttemptsForEntry")}" +
                        $" {unblockedByObjectSecondForm}: {this._loc.Get("Unknown ")}";

                    //Alta integración de errores ---------------------------------
                }
                else
                {
                    AttemptsRemainingText = $"{this._loc.Get("RemainingNumberOfAttemptsForEntry")}" +
                        $" {unblockedByObjectSecondForm}: {attemptsRemaining}";
                }

                AttemptsRemainingTextVisible = true;

                IsPinFocused = true;
            }
            else if (status == CardAuthStatus.UnknownUnblockPinMode)
            {
                // An unknown unblock mode returns to the detail view without a dialog.
                NavigateSamePin(this.UnblockedPinObject);
            }
            else
            {
                string actionName = this.IsInitializing
                    ? this._loc.Get("Settings")
                    : this._loc.Get("Unlocking");

                // For any other status the user is asked whether to retry. Yes reruns the standard
                // path with the values still in the inputs.
                var result = this.dialogBoxService.Show(this.mainWindowContext.MainWindow,
                    string.Format(
                        this._loc.Get("unlockFailedRetryQuestion"),
                        this.UnblockedPinType,
                        errorActionName,
                        unblockedByObjectSecondForm,
                        actionName,
                        this.UnblockedPinType),
                    MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes);

                if (result == MessageBoxResult.Yes)
                {
                    await UnblockPinWithStandardReader().ConfigureAwait(true);
                }
                else
                {
                    NavigateSamePin(this.UnblockedPinObject);
                }

                IsPinFocused = true;
            }
        }

        private void HandleBlockedDuringUnblocking()
        {
            // Takes the first non-AuthenticationPin entry from the unblocking PIN's
            // UnblockPermission list. A null PIN or list gives null.
            var pinObject = this.UnblockedByPinObject
                ?.UnblockPermission
                ?.FirstOrDefault(p => p.Type != PinType.AuthenticationPin);

            // When that PIN is valid, the user is offered a new round in which the blocked
            // unblocking PIN becomes the PIN to unblock and pinObject authorizes it.
            if (pinObject != null && this.cardContext.CardInfo.GetIsPinValid(pinObject))
            {
                string unblockedByObjectType = LocalizePinType(pinObject.Type, false);

                string info = string.Format(
                    this._loc.Get("blockedDuringUnblockingMessage"),
                    unblockedByObjectFirstForm,
                    unblockedByObjectSecondForm,
                    unblockedByObjectType,
                    unblockedByObjectSecondForm,
                    unblockedByObjectType);

                // The dialog defaults to No, which returns to the detail view of the original PIN.
                var result = this.dialogBoxService.Show(this.mainWindowContext.MainWindow, info,
                    MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);

                if (result == MessageBoxResult.Yes)
                {
                    NavigateUnblockPin(this.cardContext, this.UnblockedByPinObject, pinObject);
                }
                else
                {
                    NavigateSamePin(this.UnblockedPinObject);
                }

                return;
            }

            // With no usable alternative, the message is specific to the two PUK types. Other
            // types get a generic message with both PIN types.
            string message = UnblockedByPinType switch
            {
                PinType.PinUnblockKeyIosAuth => this._loc.Get("IOKblocked"),
                PinType.PinUnblockKeyDigitalSignature => this._loc.Get("DOKblocked"),
                _ => string.Format(this._loc.Get("blockedCannotUnlockedCardNoLongerUsed"),
                    UnblockedByPinType, UnblockedPinType),
            };

            this.dialogBoxService.Show(this.mainWindowContext.MainWindow, message,
                MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

            NavigateSamePin(this.UnblockedPinObject);
        }

        /// <summary>
        /// Case accepted by the card:
        /// Unblock PUK blocked with unblock IOK
        /// </summary>
        private void HandleSpecialCaseBlockedIokDuringUnblockPuk()
        {
            // Looks across all card PINs for the system-applet PinUnblockKeyIosAuth.
            // IsSpecialCaseBlockedIokDuringUnblockPuk requires the current unblocking PIN to be
            // the non-system one.
            var unblockedByObject = this.cardContext.CardInfo
                ?.Pins
                ?.FirstOrDefault(p => p.Type == PinType.PinUnblockKeyIosAuth &&
                    p.IsSystemAppletPin == true);

            // From that PIN's permissions, it takes the PinUnblockKeyDigitalSignature entry, if
            // one exists.
            var pinObject = unblockedByObject
                ?.UnblockPermission
                ?.FirstOrDefault(p => p.Type == PinType.PinUnblockKeyDigitalSignature);

            if (pinObject != null && this.cardContext.CardInfo.GetIsPinValid(pinObject))
            {
                PinType? byOtherPin = unblockedByObject?.Type;
                PinType? otherPin = pinObject.Type;

                // The format receives raw enum values here rather than the localized forms used by
                // HandleBlockedDuringUnblocking.
                string info = string.Format(
                    this._loc.Get("blockedDuringUnblockingMessage"),
                    byOtherPin, byOtherPin,
                    otherPin, byOtherPin,
                    otherPin);

                var result = this.dialogBoxService.Show(this.mainWindowContext.MainWindow, info,
                    MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);

                if (result == MessageBoxResult.Yes)
                {
                    // Yes navigates so that the system-applet PIN becomes the one to unblock,
                    // authorized by the digital signature key.
                    NavigateUnblockPin(this.cardContext, unblockedByObject, pinObject);
                }
                else
                {
                    NavigateSamePin(this.UnblockedPinObject);
                }

                return;
            }

            // The fallback message uses the same switch as HandleBlockedDuringUnblocking, but the
            // generic case receives the localized first and second forms.
            string message = UnblockedByPinType switch
            {
                PinType.PinUnblockKeyIosAuth => this._loc.Get("IOKblocked"),
                PinType.PinUnblockKeyDigitalSignature => this._loc.Get("DOKblocked"),
                _ => string.Format(this._loc.Get("blockedCannotUnlockedCardNoLongerUsed"),
                    unblockedByObjectFirstForm, unblockedByObjectSecondForm),
            };

            this.dialogBoxService.Show(this.mainWindowContext.MainWindow, message,
                MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

            NavigateSamePin(this.UnblockedPinObject);
        }

        private bool IsSpecialCaseBlockedIokDuringUnblockPuk()
        {
            // True only when a PinUnblockKey is being unblocked by a PinUnblockKeyIosAuth whose
            // IsSystemAppletPin is exactly false. A null flag does not match.
            return this.UnblockedPinObject.Type == PinType.PinUnblockKey &&
                this.UnblockedByPinObject.Type == PinType.PinUnblockKeyIosAuth &&
                this.UnblockedByPinObject.IsSystemAppletPin == false;
        }

        /// <summary>
        /// Follows the same status dispatch as HandleUnblockPinError. The difference is that a
        /// wrong entry asks to retry rather than staying on the form, because the reader owns
        /// input.
        /// </summary>
        private async Task HandleUnblockPinWithPinPadReaderError(UnblockPinResult changeResult, PinInfo pinInfo)
        {
            var status = changeResult.Status;

            AttemptsRemainingText = null;
            AttemptsRemainingTextVisible = false;

            if (status == CardAuthStatus.BlockedDuringUnblocking)
            {
                await RefreshTreeCardInfo().ConfigureAwait(true);

                if(IsSpecialCaseBlockedIokDuringUnblockPuk())
                {
                    HandleSpecialCaseBlockedIokDuringUnblockPuk();
                }
                else
                {
                    HandleBlockedDuringUnblocking();
                }
            }
            else if (status == CardAuthStatus.WrongEntry)
            {
                string actionName = this.IsInitializing
                    ? this._loc.Get("set")
                    : this._loc.Get("unlock");

                // The count comes from the result of the failed call rather than from the PinInfo.
                var attemptsRemaining = changeResult.AttemptsRemaining;

                // The question is asked before the counter text is updated. Its arguments use the
                // raw UnblockedByPinType twice in place of the localized forms.
                var result = this.dialogBoxService.Show(this.mainWindowContext.MainWindow,
                    string.Format(this._loc.Get("unlockFailedRetryQuestion"),
                    UnblockedPinType, actionName, UnblockedByPinType, UnblockedByPinType),
                    MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes);

                if (pinInfo.Card.IsUnknownCard())
                {
                    //BYPASS ERROR ------------------------------------------------

                    this.logger.Debug(string.Format("IsUnknownCard - Bypassing: UnblockPinViewModel - HandleUnblockPinWithPinPadReaderError - " +
                        "WrongEntry - attemptsRemaining"));

                    AttemptsRemainingText = $"{this._loc.Get("RemainingNumberOfAttemptsForEntry")}" +
                        $" {UnblockedByPinType}: {this._loc.Get("Unknown ")}";

                    //Alta integración de errores ---------------------------------
                }
                else
                {
                    AttemptsRemainingText = $"{this._loc.Get("RemainingNumberOfAttemptsForEntry")}" +
                        $" {UnblockedByPinType}: {attemptsRemaining}";
                }

                AttemptsRemainingTextVisible = true;

                // Yes restarts through the async void UnblockPinObject without awaiting it. This
                // handler and the caller's finally complete while the reader waits again.
                if (result == MessageBoxResult.Yes)
                {
                    UnblockPinObject();
                }
                else
                {
                    NavigateSamePin(this.UnblockedPinObject);
                }
            }
            else if (status == CardAuthStatus.UnknownUnblockPinMode)
            {
                string actionName = this.IsInitializing
                    ? this._loc.Get("set")
                    : this._loc.Get("unlock");

                // An unknown unblock mode is only logged with the status and a localized error
                // word, then the view returns to the detail page.
                string info = $"{string.Format(this._loc.Get("Value_couldNotBe_"),
                    UnblockedPinType, actionName)}. {this._loc.Get("Error")}: {status}";

                this.logger.Debug(info);

                NavigateSamePin(this.UnblockedPinObject);
            }
            else
            {
                string actionName = this.IsInitializing
                    ? this._loc.Get("set")
                    : this._loc.Get("unlock");

                string otherInfo = this.IsInitializing
                    ? this._loc.Get("Settings")
                    : this._loc.Get("Unlocking");

                var result = this.dialogBoxService.Show(this.mainWindowContext.MainWindow,
                    string.Format(
                        this._loc.Get("unlockFailedRetryQuestion"),
                        UnblockedPinType, actionName, unblockedByObjectSecondForm,
                        otherInfo, UnblockedPinType),
                    MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes);

                if (result == MessageBoxResult.Yes)
                {
                    // Any other failure offers a retry, which is awaited on the PIN-pad path
                    // directly.
                    await UnblockPinWithPinPadReader().ConfigureAwait(true);
                }
                else
                {
                    NavigateSamePin(this.UnblockedPinObject);
                }
            }
        }

        /// <summary>
        /// Asks the main window context to reload the properties for this card's tree node.
        /// </summary>
        private async Task RefreshTreeCardInfo()
        {
            await this.mainWindowContext.RefreshProperties(this.cardContext).ConfigureAwait(true);
        }

        /// <summary>
        /// Builds a NavigationContext with the same "UnblockedPin" and "UnblockedByPin" keys that
        /// GetRunParams reads, so the two must stay in step.
        /// </summary>
        private void NavigateUnblockPin(CardInfoViewModel context, PinInfo unblockedPinObject, PinInfo unblockByPinObject)
        {
            var unblockedPin = unblockedPinObject;

            var unblockedByPin = unblockByPinObject;

            this.navigationService.ShowContentView<UnblockPinView>(new NavigationContext
            {
                ObjectContext = context,
                Params = new Dictionary<string, object>
                            {
                                { "UnblockedPin", unblockedPin },
                                { "UnblockedByPin", unblockedByPin }
                            }
            }, true);
        }

        private void NavigateSamePin(PinInfo pinInfo)
        {
            // Matches the card's PIN view models with == against the given PinInfo instance. If
            // none matches, it throws InvalidOperationException.
            var pin = this.cardContext.Pins.FirstOrDefault(p => p.PinInfo == pinInfo);

            if (pin == null)
            {
                throw new InvalidOperationException("Pin info view model not found");
            }

            this.navigationService.ShowContentView<PinDetailView>(new NavigationContext
            {
                ObjectContext = pin
            }, true);
        }

        /// <summary>
        /// Every property change also re-evaluates commands, so edits to the PIN inputs and to the
        /// state flags keep SetPinCommand's enablement current.
        /// </summary>
        protected override void RaisePropertyChanged(
            [CallerMemberName] string propertyName = null)
        {
            base.RaisePropertyChanged(propertyName);

            RaiseCanExecuteChanged();
        }
    }
}
