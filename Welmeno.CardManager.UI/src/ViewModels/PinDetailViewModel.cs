/*
 * Backs the detail view for one PIN object on a card. Run takes the navigation context, requires a
 * PinInfoViewModel that carries both CardInfo and PinInfo, and stores it as Context. MapProperties
 * then fills the bindable properties: it copies values through the mapping service, gets display
 * strings from the PIN text service, formats localized labels, builds an info paragraph with
 * embedded command links, and sets the command captions. The nine commands are created once in the
 * constructor. Their can-execute checks go to the PIN actions service and are blocked while the
 * main window is busy. Activate and Deactivate subscribe to and unsubscribe from main-window
 * changes, so the enabled state of the commands is re-evaluated when those change.
 */
using System;
using System.Collections.Generic;
using FluentValidation;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Extensions;
using Welmeno.CardManager.Resources;
using Welmeno.CardManager.Services;

namespace Welmeno.CardManager.ViewModels
{
    /// <summary>
    /// Every public property below raises PropertyChanged only when its value actually changes.
    /// Context, and everything derived from it, is empty until Run is called.
    /// </summary>
    public class PinDetailViewModel : ViewModelBase, IPinDetailViewModel, IActivateAwareViewModel, IWithTitleViewModel
    {
        /// <summary>
        /// Injected services, checked for null in the constructor and never reassigned, so every
        /// method may use them without null checks.
        /// </summary>
        private readonly IMainWindowContext mainWindowContext;
        private readonly INavigationService navigationService;
        private readonly IPinActionsService pinActionsService;
        private readonly IObjectMappingService objectMappingService;
        private readonly IDialogBoxService dialogBoxService;
        private readonly IPinTextService pinTextService;
        private readonly ILocalizationService localizationService;


        #region Localized fields
         
        /// <summary>
        /// Label and value pairs for the details grid. MapProperties writes all of them on each
        /// Run; they are not updated anywhere else in this class.
        /// </summary>
        private string _nameTextLabel;
        private string _nameTextValue;
        private string _stateTextLabel;
        private string _stateTextValue;
        private string _lengthTextLabel;
        private string _lengthTextValue;
        /// <summary>
        /// Display strings for the PIN produced by pinTextService. MapProperties reads its Name,
        /// StateLong, PinLength and TryLimitLong, so it must be assigned before those reads.
        /// </summary>
        private PinVisualInfo _pinVisualInfo;
        private string _AttemptsRemainingTextLabel;
        private string _AttemptsRemainingTextValue;

        /// <summary>
        /// Derived from ViewTitle, so the ViewTitle setter also raises the change for TitleText.
        /// </summary>
        public string TitleText => ViewTitle;
        public string TitleImage => "PinObjectImage";

        /// <summary>
        /// Rejects any null service, stores the services, starts with an empty title, and builds
        /// the command objects. No card data is loaded here; that waits for Run.
        /// </summary>
        public PinDetailViewModel(
            IMainWindowContext mainWindowContext,
            INavigationService navigationService,
            IObjectMappingService objectMappingService,
            IPinActionsService pinActionsService,
            IDialogBoxService dialogBoxService,
            IPinTextService pinTextService,
            ILocalizationService localizationService)
        {
            Guard.ThrowIfNull(objectMappingService, nameof(objectMappingService));
            Guard.ThrowIfNull(mainWindowContext, nameof(mainWindowContext));
            Guard.ThrowIfNull(navigationService, nameof(navigationService));
            Guard.ThrowIfNull(pinActionsService, nameof(pinActionsService));
            Guard.ThrowIfNull(dialogBoxService, nameof(dialogBoxService));
            Guard.ThrowIfNull(pinTextService, nameof(pinTextService));
            Guard.ThrowIfNull(localizationService, nameof(localizationService));

            this.mainWindowContext = mainWindowContext;
            this.navigationService = navigationService;
            this.objectMappingService = objectMappingService;
            this.pinActionsService = pinActionsService;
            this.dialogBoxService = dialogBoxService;
            this.pinTextService = pinTextService;
            this.localizationService = localizationService;
            // An empty title, not null, is what bindings see before Run supplies the real one.
            this.ViewTitle = string.Empty;
            // Commands are created last, after every service field is set, because the command
            // delegates call into those services.
            this.InitializeCommands();
        }

        public string NameTextLabel
        {
            get { return _nameTextLabel; }
            set
            {
                // The static string.Equals is null-safe and ordinal, so assigning null over null,
                // or an identical string, raises nothing.
                if (string.Equals(_nameTextLabel, value)) return;
                _nameTextLabel = value;
                RaisePropertyChanged(nameof(NameTextLabel));
            }
        }

        public string NameTextValue
        {
            get { return _nameTextValue; }
            set
            {
                if (string.Equals(_nameTextValue, value)) return;
                _nameTextValue = value;
                RaisePropertyChanged(nameof(NameTextValue));
            }
        }

        public string StateTextLabel
        {
            get { return _stateTextLabel; }
            set
            {
                if (string.Equals(_stateTextLabel, value)) return;
                _stateTextLabel = value;
                RaisePropertyChanged(nameof(StateTextLabel));
            }
        }

        public string StateTextValue
        {
            get { return _stateTextValue; }
            set
            {
                if (string.Equals(_stateTextValue, value)) return;
                _stateTextValue = value;
                RaisePropertyChanged(nameof(StateTextValue));
            }
        }

        public string LengthTextLabel
        {
            get { return _lengthTextLabel; }
            set
            {
                if (string.Equals(_lengthTextLabel, value)) return;
                _lengthTextLabel = value;
                RaisePropertyChanged(nameof(LengthTextLabel));
            }
        }

        public string LengthTextValue
        {
            get { return _lengthTextValue; }
            set
            {
                if (string.Equals(_lengthTextValue, value)) return;
                _lengthTextValue = value;
                RaisePropertyChanged(nameof(LengthTextValue));
            }
        }

        public PinVisualInfo PinVisualInfo
        {
            get { return _pinVisualInfo; }
            set
            {
                // The static object.Equals treats two nulls as equal and otherwise uses
                // PinVisualInfo's own Equals, so a new instance that compares equal raises no
                // notification.
                if (Equals(_pinVisualInfo, value)) return;
                _pinVisualInfo = value;
                RaisePropertyChanged(nameof(PinVisualInfo));
            }
        }

        public string AttemptsRemainingTextLabel
        {
            get { return _AttemptsRemainingTextLabel; }
            set
            {
                if (string.Equals(_AttemptsRemainingTextLabel, value)) return;
                _AttemptsRemainingTextLabel = value;
                RaisePropertyChanged(nameof(AttemptsRemainingTextLabel));
            }
        }

        public string AttemptsRemainingTextValue
        {
            get { return _AttemptsRemainingTextValue; }
            set
            {
                if (string.Equals(_AttemptsRemainingTextValue, value)) return;
                _AttemptsRemainingTextValue = value;
                RaisePropertyChanged(nameof(AttemptsRemainingTextValue));
            }
        }

        #endregion

        /// <summary>
        /// Set only by Run. Every command action and the navigation predicates read Context.Parent
        /// or Context.PinInfo from it.
        /// </summary>
        private PinInfoViewModel _context;
        public PinInfoViewModel Context
        {
            get { return _context; }
            set
            {
                if (Equals(_context, value)) return;
                _context = value;
                RaisePropertyChanged(nameof(Context));
            }
        }

        private string _viewTitle;
        public string ViewTitle
        {
            get { return _viewTitle; }
            set
            {
                if (string.Equals(_viewTitle, value)) return;
                _viewTitle = value;
                // TitleText is raised before ViewTitle, so bindings to either name refresh when
                // the title changes.
                RaisePropertyChanged(nameof(TitleText));
                RaisePropertyChanged(nameof(ViewTitle));
            }
        }

        /// <summary>
        /// The change check compares list references. Replacing the list notifies bindings; adding
        /// to or removing from the existing list does not.
        /// </summary>
        private List<PinInfoText> _infoText;
        public List<PinInfoText> InfoText
        {
            get { return _infoText; }
            set
            {
                if (Equals(_infoText, value)) return;
                _infoText = value;
                RaisePropertyChanged(nameof(InfoText));
            }
        }

        /// <summary>
        /// Within this class, Name, Id, Type and the limits below are never assigned by name. The
        /// only path here that can set them is objectMappingService.Map in MapProperties.
        /// </summary>
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                if (string.Equals(_name, value)) return;
                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        private string _id;
        public string Id
        {
            get { return _id; }
            set
            {
                if (string.Equals(_id, value)) return;
                _id = value;
                RaisePropertyChanged(nameof(Id));
            }
        }

        private string _type;
        public string Type
        {
            get { return _type; }
            set
            {
                if (string.Equals(_type, value)) return;
                _type = value;
                RaisePropertyChanged(nameof(Type));
            }
        }

        private int? _tryLimit;
        public int? TryLimit
        {
            get { return _tryLimit; }
            set
            {
                // Boxed nullable comparison: null equals null, and two ints are equal by value, so
                // re-mapping the same limit raises nothing.
                if (Equals(_tryLimit, value)) return;
                _tryLimit = value;
                RaisePropertyChanged(nameof(TryLimit));
            }
        }

        private int? _maxTryLimit;
        public int? MaxTryLimit
        {
            get { return _maxTryLimit; }
            set
            {
                if (Equals(_maxTryLimit, value)) return;
                _maxTryLimit = value;
                RaisePropertyChanged(nameof(MaxTryLimit));
            }
        }
        private int? _minPinLength;
        public int? MinPinLength
        {
            get { return _minPinLength; }
            set
            {
                if (Equals(_minPinLength, value)) return;
                _minPinLength = value;
                RaisePropertyChanged(nameof(MinPinLength));
            }
        }

        private int? _maxPinLength;
        public int? MaxPinLength
        {
            get { return _maxPinLength; }
            set
            {
                if (Equals(_maxPinLength, value)) return;
                _maxPinLength = value;
                RaisePropertyChanged(nameof(MaxPinLength));
            }
        }

        private bool _isInitialized;
        /// <summary>
        /// Computed from CardInfo in MapProperties; plain bool comparison guards the notification.
        /// </summary>
        public bool IsInitialized
        {
            get { return _isInitialized; }
            set
            {
                if (_isInitialized == value) return;
                _isInitialized = value;
                RaisePropertyChanged(nameof(IsInitialized));
            }
        }

        private bool _isBlocked;
        public bool IsBlocked
        {
            get { return _isBlocked; }
            set
            {
                if (_isBlocked == value) return;
                _isBlocked = value;
                RaisePropertyChanged(nameof(IsBlocked));
            }
        }

        #region Commands text

        /// <summary>
        /// Captions and tooltips for the action buttons, written by SetCommands with the PIN type's
        /// first-form name.
        /// </summary>
        private string _changeCommandText;
        public string ChangeCommandText
        {
            get { return _changeCommandText; }
            set
            {
                if (string.Equals(_changeCommandText, value)) return;
                _changeCommandText = value;
                RaisePropertyChanged(nameof(ChangeCommandText));
            }
        }

        private string _changeCommandToolTip;
        public string ChangeCommandToolTip
        {
            get { return _changeCommandToolTip; }
            set
            {
                if (string.Equals(_changeCommandToolTip, value)) return;
                _changeCommandToolTip = value;
                RaisePropertyChanged(nameof(ChangeCommandToolTip));
            }
        }

        private string _unblockCommandText;
        public string UnblockCommandText
        {
            get { return _unblockCommandText; }
            set
            {
                if (string.Equals(_unblockCommandText, value)) return;
                _unblockCommandText = value;
                RaisePropertyChanged(nameof(UnblockCommandText));
            }
        }

        private string _unblockCommandToolTip;
        public string UnblockCommandToolTip
        {
            get { return _unblockCommandToolTip; }
            set
            {
                if (string.Equals(_unblockCommandToolTip, value)) return;
                _unblockCommandToolTip = value;
                RaisePropertyChanged(nameof(UnblockCommandToolTip));
            }
        }

        private string _initializeCommandText;
        public string InitializeCommandText
        {
            get { return _initializeCommandText; }
            set
            {
                if (string.Equals(_initializeCommandText, value)) return;
                _initializeCommandText = value;
                RaisePropertyChanged(nameof(InitializeCommandText));
            }
        }

        private string _initializeCommandToolTip;
        public string InitializeCommandToolTip
        {
            get { return _initializeCommandToolTip; }
            set
            {
                if (string.Equals(_initializeCommandToolTip, value)) return;
                _initializeCommandToolTip = value;
                RaisePropertyChanged(nameof(InitializeCommandToolTip));
            }
        }

        private string _remoteUnblockCommandText;
        public string RemoteUnblockCommandText
        {
            get { return _remoteUnblockCommandText; }
            set
            {
                if (string.Equals(_remoteUnblockCommandText, value)) return;
                _remoteUnblockCommandText = value;
                RaisePropertyChanged(nameof(RemoteUnblockCommandText));
            }
        }

        private string _remoteUnblockCommandToolTip;
        public string RemoteUnblockCommandToolTip
        {
            get { return _remoteUnblockCommandToolTip; }
            set
            {
                if (string.Equals(_remoteUnblockCommandToolTip, value)) return;
                _remoteUnblockCommandToolTip = value;
                RaisePropertyChanged(nameof(RemoteUnblockCommandToolTip));
            }
        }

        #endregion

        /// <summary>
        /// The Navigate*Command properties move the tree selection to another PIN object of the
        /// same card. The string tokens in GetPinInfoText refer to them by these exact property
        /// names.
        /// </summary>
        private RelayCommand _NavigateIokCommand;
        public RelayCommand NavigateIokCommand
        {
            get { return _NavigateIokCommand; }
            set
            {
                if (Equals(_NavigateIokCommand, value)) return;
                _NavigateIokCommand = value;
                RaisePropertyChanged(nameof(NavigateIokCommand));
            }
        }

        private RelayCommand _NavigateDokCommand;
        public RelayCommand NavigateDokCommand
        {
            get { return _NavigateDokCommand; }
            set
            {
                if (Equals(_NavigateDokCommand, value)) return;
                _NavigateDokCommand = value;
                RaisePropertyChanged(nameof(NavigateDokCommand));
            }
        }

        private RelayCommand _NavigatePukCommand;
        public RelayCommand NavigatePukCommand
        {
            get { return _NavigatePukCommand; }
            set
            {
                if (Equals(_NavigatePukCommand, value)) return;
                _NavigatePukCommand = value;
                RaisePropertyChanged(nameof(NavigatePukCommand));
            }
        }

        private RelayCommand _NavigatePinCommand;
        public RelayCommand NavigatePinCommand
        {
            get { return _NavigatePinCommand; }
            set
            {
                if (Equals(_NavigatePinCommand, value)) return;
                _NavigatePinCommand = value;
                RaisePropertyChanged(nameof(NavigatePinCommand));
            }
        }

        private RelayCommand _NavigateQPinCommand;
        public RelayCommand NavigateQPinCommand
        {
            get { return _NavigateQPinCommand; }
            set
            {
                if (Equals(_NavigateQPinCommand, value)) return;
                _NavigateQPinCommand = value;
                RaisePropertyChanged(nameof(NavigateQPinCommand));
            }
        }

        /// <summary>
        /// Change, Unblock, RemoteUnblock and Initialize open their flows through
        /// navigationService, passing the parent card view model and the current PinInfo.
        /// </summary>
        private RelayCommand _ChangeCommand;
        public RelayCommand ChangeCommand
        {
            get { return _ChangeCommand; }
            set
            {
                if (Equals(_ChangeCommand, value)) return;
                _ChangeCommand = value;
                RaisePropertyChanged(nameof(ChangeCommand));
            }
        }

        private RelayCommand _UnblockCommand;
        public RelayCommand UnblockCommand
        {
            get { return _UnblockCommand; }
            set
            {
                if (Equals(_UnblockCommand, value)) return;
                _UnblockCommand = value;
                RaisePropertyChanged(nameof(UnblockCommand));
            }
        }

        private RelayCommand _RemoteUnblockCommand;
        public RelayCommand RemoteUnblockCommand
        {
            get { return _RemoteUnblockCommand; }
            set
            {
                if (Equals(_RemoteUnblockCommand, value)) return;
                _RemoteUnblockCommand = value;
                RaisePropertyChanged(nameof(RemoteUnblockCommand));
            }
        }

        private RelayCommand _initializeCommand;
        public RelayCommand InitializeCommand
        {
            get { return _initializeCommand; }
            set
            {
                if (Equals(_initializeCommand, value)) return;
                _initializeCommand = value;
                RaisePropertyChanged(nameof(InitializeCommand));
            }
        }

        /// <summary>
        /// Read live from the main window context. No change notification is raised for it here;
        /// command states refresh through MainWindowContext_PropertyChanged instead.
        /// </summary>
        public bool IsBusy => mainWindowContext.IsBusy;

        /// <summary>
        /// Entry point when the view is navigated to. It throws InvalidOperationException unless
        /// ObjectContext is a PinInfoViewModel whose CardInfo and PinInfo are both non-null.
        /// Context is assigned before the two null checks, so a rejected object still stays in
        /// Context after the throw.
        /// </summary>
        public void Run(NavigationContext args)
        {
            Context = args.ObjectContext as PinInfoViewModel ?? throw new InvalidOperationException("Navigation context is null");
            if (Context.CardInfo == null)
                throw new InvalidOperationException("Context.CardInfo is null");
            if (Context.PinInfo == null)
                throw new InvalidOperationException("Context.PinInfo is null");

            // Commands are refreshed after mapping because their predicates depend on the new
            // Context.
            this.MapProperties(Context);
            RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Fills all display state from one PinInfoViewModel. The order matters: PinVisualInfo is
        /// computed before anything reads it, and SetCommands runs last because it reads Context,
        /// which Run has already set.
        /// </summary>
        private void MapProperties(PinInfoViewModel infoViewModel)
        {
            objectMappingService.Map(infoViewModel, this);
            // The commands are passed as getter lambdas rather than instances, so the service
            // reads the current command objects whenever it evaluates them.
            this.PinVisualInfo =
                this.pinTextService.GetPinVisualInfo(
                    infoViewModel,
                    () => ChangeCommand,
                    () => UnblockCommand,
                    () => InitializeCommand,
                    false);

            // The second-form name goes into the state, length and attempts labels through their
            // {0} placeholder. SetCommands uses the first form for the buttons instead.
            string pinName = localizationService.GetPinObjectSecondFormText(infoViewModel.PinInfo.Type);
            // Uppercased, so a visual name of "Pin" yields the title "PIN". A null name leaves the
            // title null through the ?. operator.
            this.ViewTitle = PinVisualInfo.Name?.ToUpper();
            this.NameTextLabel = localizationService.GetLocalizedText("PinDetailViewModel_PinInfo_Name");
            this.NameTextValue = this.PinVisualInfo.Name;

            var pinInfo = infoViewModel.PinInfo;
            // Both flags come from CardInfo and the PinInfo, not from the mapped properties, so
            // they match the card data passed in.
            this.IsInitialized = infoViewModel.CardInfo.GetIsPinInitialized(pinInfo);
            this.IsBlocked = infoViewModel.CardInfo.GetIsPinBlocked(pinInfo);

            this.StateTextLabel = string.Format(
                localizationService.GetLocalizedText("PinDetailViewModel_PinInfo_State"),
                pinName);
            this.StateTextValue = this.PinVisualInfo.StateLong;
            this.LengthTextLabel = string.Format(
                localizationService.GetLocalizedText("PinDetailViewModel_PinInfo_Length"),
                pinName);
            this.LengthTextValue = this.PinVisualInfo.PinLength;
            this.AttemptsRemainingTextLabel = string.Format(
                 localizationService.GetLocalizedText("PinDetailViewModel_PinInfo_RemainingAttempts"),
                 pinName);
            // For an unknown card a fixed "not known" text replaces the try-limit string from
            // PinVisualInfo.
            if (infoViewModel.PinInfo.Card.IsUnknownCard())
            {
                string unknown = localizationService.GetLocalizedText("PinTextService_PinVisualInfo_PinAttempts_Notknown");
                AttemptsRemainingTextValue = unknown;
            }
            else
            {
                this.AttemptsRemainingTextValue = this.PinVisualInfo.TryLimitLong;
            }
            // Must run after Context is set, because the PUK branch of GetPinInfoText reads
            // Context.Parent.
            InfoText = GetPinInfoText(infoViewModel.CardInfo, infoViewModel.PinInfo);
            SetCommands();
        }

        /// <summary>
        /// Builds the explanatory paragraph shown under the details. The result has at most one
        /// entry. It is empty when pinInfo is null, when the card family is NGDI or Turing, or when
        /// the type has no template. Otherwise a resource template chosen by PIN type is filled
        /// with action tokens. Each token names one of the navigation commands that
        /// InitializeCommands registers.
        /// </summary>
        private List<PinInfoText> GetPinInfoText(CardInfo cardInfo, PinInfo pinInfo)
        {
            // Each token carries a command name matching a RegisterCommand key and the link text
            // to show for it.
            const string PinNavigationAction = "{action command=\"NavigatePinCommand\" text=\"PIN\"}";
            const string PukNavigationAction = "{action command=\"NavigatePukCommand\" text=\"PUK\"}";
            const string IokNavigationAction = "{action command=\"NavigateIokCommand\" text=\"IOK\"}";
            const string DokNavigationAction = "{action command=\"NavigateDokCommand\" text=\"DOK\"}";
            const string QPinNavigationAction = "{action command=\"NavigateQPinCommand\" text=\"QPIN\"}";

            var result = new List<PinInfoText>();
            // These checks run before any template is chosen, so the listed families never get
            // explanatory text, whatever the PIN type.
            if (pinInfo == null || 
                cardInfo.Family == CardFamily.NGDI ||
                cardInfo.Family == CardFamily.Turing)
                return result;

            string message;
            switch (pinInfo.Type)
            {
                // DOK links to IOK; IOK links to PUK and DOK.
                case PinType.DOK:
                    message = string.Format(StringResources.PinDetailViewModel_PinInfoText_DOK, IokNavigationAction);
                    break;

                case PinType.IOK:
                    message = string.Format(
                        StringResources.PinDetailViewModel_PinInfoText_IOK,
                        PukNavigationAction,
                        DokNavigationAction);
                    break;

                // When the parent card also has an IOK, the PUK text uses the longer template with
                // PIN, QPIN and IOK links. For example, a PUK on a card without IOK gets only the
                // PIN link.
                case PinType.PUK:
                    message = ExistPin(Context.Parent as CardInfoViewModel, PinType.IOK) ?
                        string.Format(
                            StringResources.PinDetailViewModel_PinInfoText_PUK_EOP,
                            PinNavigationAction,
                            QPinNavigationAction,
                            IokNavigationAction)
                        : string.Format(
                            StringResources.PinDetailViewModel_PinInfoText_PUK,
                            PinNavigationAction);
                    break;

                case PinType.PIN:
                    message = string.Format(StringResources.PinDetailViewModel_PinInfoText_PIN, PukNavigationAction);
                    break;

                case PinType.QPIN:
                    message = string.Format(StringResources.PinDetailViewModel_PinInfoText_QPIN, PukNavigationAction);
                    break;

                // An administrator key links back to the PIN.
                case PinType.Admin:
                    message = string.Format(StringResources.PinDetailViewModel_PinInfoText_AdminKey, PinNavigationAction);
                    break;

                // Any other PIN type falls through to an empty message, which the check below
                // drops.
                default:
                    message = string.Empty;
                    break;
            }

            // Skips messages that are null, empty or only whitespace. A blank resource string
            // therefore yields an empty list rather than an empty entry.
            if (!string.IsNullOrEmpty(message?.Trim()))
                result.Add(
                    new PinInfoText
                    {
                        Text = message
                    });

            return result;
        }

        /// <summary>
        /// Each call adds one handler. Activate and Deactivate are meant to be called in pairs; two
        /// Activate calls would subscribe twice and need two Deactivate calls to remove.
        /// </summary>
        public void Activate()
        {
            mainWindowContext.PropertyChanged += MainWindowContext_PropertyChanged;
        }

        public void Deactivate()
        {
            mainWindowContext.PropertyChanged -= MainWindowContext_PropertyChanged;
        }

        /// <summary>
        /// Reacts to any main-window property, not only IsBusy, by re-evaluating every command's
        /// can-execute state.
        /// </summary>
        private void MainWindowContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Pairs each command with its action and predicate, then registers a getter under the
        /// property name. Those names are the same strings the text tokens in GetPinInfoText use.
        /// </summary>
        private void InitializeCommands()
        {
            NavigateIokCommand = new RelayCommand(NavigateIok, CanNavigateIok);
            NavigateDokCommand = new RelayCommand(NavigateDok, CanNavigateDok);
            NavigatePukCommand = new RelayCommand(NavigatePuk, CanNavigatePuk);
            NavigatePinCommand = new RelayCommand(NavigatePin, CanNavigatePin);
            NavigateQPinCommand = new RelayCommand(NavigateQPin, CanNavigateQPin);
            ChangeCommand = new RelayCommand(Change, CanChange);
            UnblockCommand = new RelayCommand(Unblock, CanUnblock);
            RemoteUnblockCommand = new RelayCommand(RemoteUnblock, CanRemoteUnblock);
            InitializeCommand = new RelayCommand(Initialize, CanInitialize);

            RegisterCommand(nameof(NavigateIokCommand), () => NavigateIokCommand);
            RegisterCommand(nameof(NavigateDokCommand), () => NavigateDokCommand);
            RegisterCommand(nameof(NavigatePukCommand), () => NavigatePukCommand);
            RegisterCommand(nameof(NavigatePinCommand), () => NavigatePinCommand);
            RegisterCommand(nameof(NavigateQPinCommand), () => NavigateQPinCommand);
            RegisterCommand(nameof(ChangeCommand), () => ChangeCommand);
            RegisterCommand(nameof(UnblockCommand), () => UnblockCommand);
            RegisterCommand(nameof(RemoteUnblockCommand), () => RemoteUnblockCommand);
            RegisterCommand(nameof(InitializeCommand), () => InitializeCommand);
        }

        /// <summary>
        /// Needs Context to be set, since it reads Context.PinInfo.Type. Each caption and tooltip
        /// is a localized template with the pin name filled into its placeholder.
        /// </summary>
        private void SetCommands()
        {
            var pinName = localizationService.GetPinObjectFirstFormText(Context.PinInfo.Type);
            ChangeCommandText = string.Format(
                localizationService.GetLocalizedText("PinDetailViewModel_Command_ChangePinObject"),
                pinName);
            ChangeCommandToolTip = string.Format(
                localizationService.GetLocalizedText("PinDetailViewModel_Command_ChangePinObject_Tooltip"),
                pinName);

            UnblockCommandText = string.Format(
                localizationService.GetLocalizedText("PinDetailViewModel_Command_UnblockPinObject"),
                pinName);
            UnblockCommandToolTip = string.Format(
                localizationService.GetLocalizedText("PinDetailViewModel_Command_UnblockPinObject_Tooltip"),
                pinName);

            RemoteUnblockCommandText = string.Format(
                localizationService.GetLocalizedText("PinDetailViewModel_Command_RemoteUnblock"),
                pinName);
            RemoteUnblockCommandToolTip = string.Format(
                localizationService.GetLocalizedText("PinDetailViewModel_Command_RemoteUnblock_Tooltip"),
                pinName);

            // Here the pin name is passed to GetLocalizedText as an argument rather than applied
            // with string.Format in this class.
            InitializeCommandText = localizationService.GetLocalizedText(
                "PinDetailViewModel_Command_InitPinObject",
                pinName);
            InitializeCommandToolTip = localizationService.GetLocalizedText(
                "PinDetailViewModel_Command_InitPinObject_Tooltip",
                pinName);
        }

        /// <summary>
        /// The action predicates use Context?. so that before Run they pass nulls to the service
        /// rather than dereferencing a missing Context.
        /// </summary>
        private bool CanInitialize()
        {
            return CanInitializePin(Context?.CardInfo, Context?.PinInfo);
        }

        private void Initialize()
        {
            // The as cast yields null when Parent is not a CardInfoViewModel, and that null is
            // what navigationService receives.
            navigationService.NavigateInitializePin(Context.Parent as CardInfoViewModel, Context.PinInfo);
        }

        private bool CanChange()
        {
            return CanChangePin(Context?.CardInfo, Context?.PinInfo);
        }

        private void Change()
        {
            navigationService.NavigateChangePin(Context.Parent as CardInfoViewModel, Context.PinInfo);
        }

        private bool CanUnblock()
        {
            return CanUnblockPin(Context?.CardInfo, Context?.PinInfo);
        }

        private void Unblock()
        {
            navigationService.NavigateUnblockPin(Context.Parent as CardInfoViewModel, Context.PinInfo);
        }

        private bool CanRemoteUnblock()
        {
            return CanRemoteUnblockPin(Context?.CardInfo, Context?.PinInfo);
        }

        private void RemoteUnblock()
        {
            navigationService.NavigateRemoteUnblockPinObject(Context.Parent as CardInfoViewModel, Context.PinInfo);
        }

        /// <summary>
        /// The PinType overloads look up the PinInfo through pinActionsService and then defer to
        /// the PinInfo overload, so both overloads apply the same rules.
        /// </summary>
        public bool CanInitializePin(CardInfo cardInfo, PinType pinType)
        {
            var pinInfo = pinActionsService.GetPinObjectInfo(cardInfo, pinType);
            return CanInitializePin(cardInfo, pinInfo);
        }

        public bool CanInitializePin(CardInfo cardInfo, PinInfo pinInfo)
        {
            // The && operator short-circuits, so while the main window is busy the service is not
            // consulted at all.
            return !IsBusy &&
                pinActionsService.CanInitializePinObject(cardInfo, pinInfo);
        }

        public bool CanChangePin(CardInfo cardInfo, PinType pinType)
        {
            var pinInfo = pinActionsService.GetPinObjectInfo(cardInfo, pinType);
            return CanChangePin(cardInfo, pinInfo);
        }

        public bool CanChangePin(CardInfo cardInfo, PinInfo pinInfo)
        {
            return !IsBusy &&
                pinActionsService.CanChangePinObject(cardInfo, pinInfo);
        }

        public bool CanUnblockPin(CardInfo cardInfo, PinType pinType)
        {
            var pinInfo = pinActionsService.GetPinObjectInfo(cardInfo, pinType);
            return CanUnblockPin(cardInfo, pinInfo);
        }

        public bool CanUnblockPin(CardInfo cardInfo, PinInfo pinInfo)
        {
            return !IsBusy &&
                pinActionsService.CanUnblockPinObject(cardInfo, pinInfo);
        }

        /// <summary>
        /// Remote unblock has only the PinInfo form; there is no PinType overload for it.
        /// </summary>
        public bool CanRemoteUnblockPin(CardInfo cardInfo, PinInfo pinInfo)
        {
            return !IsBusy &&
                pinActionsService.CanRemoteUnblockPinObject(cardInfo, pinInfo);
        }

        /// <summary>
        /// True when the service finds a view model for that PIN type under the given card.
        /// </summary>
        private bool ExistPin(CardInfoViewModel cardInfo, PinType pinType)
        {
            var pinInfo = pinActionsService.GetPinObjectInfoViewModel(cardInfo, pinType);
            return pinInfo != null;
        }

        private void NavigatePin(CardInfoViewModel cardInfo, PinType pinType)
        {
            // Selects the other PIN object in the main window tree, looked up under
            // Context.Parent. When the lookup returns null, the selection is set to null.
            mainWindowContext.TreeSelectedItem = pinActionsService.GetPinObjectInfoViewModel(Context.Parent as CardInfoViewModel, pinType);
        }

        /// <summary>
        /// Each navigation link is enabled only when the window is not busy and the target PIN type
        /// exists on the parent card. These predicates read Context.Parent directly, without ?.
        /// </summary>
        private bool CanNavigateIok()
        {
            return !IsBusy && ExistPin(Context.Parent as CardInfoViewModel, PinType.IOK);
        }

        private bool CanNavigateDok()
        {
            return !IsBusy && ExistPin(Context.Parent as CardInfoViewModel, PinType.DOK);
        }

        private bool CanNavigatePuk()
        {
            return !IsBusy && ExistPin(Context.Parent as CardInfoViewModel, PinType.PUK);
        }

        private bool CanNavigatePin()
        {
            return !IsBusy && ExistPin(Context.Parent as CardInfoViewModel, PinType.PIN);
        }

        private bool CanNavigateQPin()
        {
            return !IsBusy && ExistPin(Context.Parent as CardInfoViewModel, PinType.QPIN);
        }

        /// <summary>
        /// Each Navigate* action fixes its target PIN type and goes through the shared NavigatePin
        /// overload.
        /// </summary>
        private void NavigateIok()
        {
            NavigatePin(Context.Parent as CardInfoViewModel, PinType.IOK);
        }

        private void NavigateDok()
        {
            NavigatePin(Context.Parent as CardInfoViewModel, PinType.DOK);
        }

        private void NavigatePuk()
        {
            NavigatePin(Context.Parent as CardInfoViewModel, PinType.PUK);
        }

        private void NavigatePin()
        {
            NavigatePin(Context.Parent as CardInfoViewModel, PinType.PIN);
        }

        private void NavigateQPin()
        {
            NavigatePin(Context.Parent as CardInfoViewModel, PinType.QPIN);
        }
    }
}
