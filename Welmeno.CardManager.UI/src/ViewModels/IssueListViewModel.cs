/*
 * Backs a page that lists problems found with smart cards and offers actions to resolve them. Run
 * takes the unfiltered issues from the navigation context, keeps them as OriginalIssueList and
 * shows the subset that IIssueResolveService.FilterIssues returns for the current view mode. Most
 * commands take a navigation id string and look up the matching tree item through the main window
 * context. They then delegate the work to the shared command in IGlobalCommandHolder or to the
 * navigation service, and some then select that item in the tree. Activate and Deactivate attach
 * and detach a listener on the main window context; that listener refreshes command availability
 * and filters the list again when the view mode changes. The issue service is set only in Run, so
 * the refilter in the listener depends on Run having been called first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Castle.Core.Logging;

using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Configuration;
using Welmeno.CardManager.Features;
using Welmeno.CardManager.Infrastructure;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Services.Issues;
using Welmeno.CardManager.Views;

namespace Welmeno.CardManager.ViewModels
{
    public class IssueListViewModel : ViewModelBase, IIssueListViewModel, IActivateAwareViewModel, IWithTitleViewModel
    {
        private static readonly List<IssueResolveInfo> NotLoadedList = new List<IssueResolveInfo> { IssueResolveService.CardsNotLoaded };

        private readonly IMainWindowContext mainWindowContext;
        private readonly IGlobalCommandHolder globalCommandHolder;
        private readonly INavigationService navigationService;
        private readonly IConfigurationManager configurationManager;
        private readonly ILocalizationService localizationService;
        private readonly IPinActionsService pinActionsService;
        private readonly INavigationIdGeneratorService navigationIdGeneratorService;
        /// <summary>
        /// Not readonly because it is resolved from the service locator on each Run, not injected
        /// through the constructor.
        /// </summary>
        private IIssueResolveService issueResolveService;
        private readonly IFeatureService featureService;
        private string viewTitle;
        private string supportPhone;
        private string supportEmail;
        private string issueListViewHint;
        private RelayCommand refreshTreeCommand;
        private RelayCommand<string> navigatePinCommand;
        private RelayCommand<string> navigateCardCommand;
        private RelayCommand<string> navigateToObjectCommand;
        private RelayCommand<string> initializePinObjectCommand;
        private RelayCommand<string> changePinObjectCommand;
        private RelayCommand<string> unblockPinObjectCommand;
        private RelayCommand<string> remoteUnblockPinCommand;
        private RelayCommand<string> remoteUnblockPukCommand;
        private RelayCommand<string> importCertificateFromWindowsCommand;
        private RelayCommand<string> registerCertificateCommand;
        private RelayCommand showDiagnosticsViewCommand;
        private RelayCommand showSupportFormCommand;
        /// <summary>
        /// The filtered list that the view shows, and the one whose emptiness drives
        /// SupportInformationVisible.
        /// </summary>
        private IEnumerable<IssueResolveInfo> issueList = new List<IssueResolveInfo>();
        /// <summary>
        /// The unfiltered list passed in through Run, kept so that a view-mode change can filter
        /// again from the full set instead of from an already filtered one.
        /// </summary>
        private IEnumerable<IssueResolveInfo> originalIssueList = new List<IssueResolveInfo>();
        private ILogger logger;
        /// <summary>
        /// Starts true, so support details show until Run or a view-mode change finds an issue list
        /// to test.
        /// </summary>
        private bool supportInformationVisible = true;

        /// <summary>
        /// Read straight from the main window context on each access, with no change notification
        /// of its own; the remote-unblock checks use it to disable those commands while the
        /// application is busy.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return mainWindowContext.IsBusy;
            }
        }

        /// <summary> Nadpis stránky. </summary>
        public string ViewTitle
        {
            get
            {
                return viewTitle;
            }
            set
            {
                // Ordinal comparison; assigning an equal string raises no PropertyChanged. The
                // other setters below follow the same skip-if-unchanged pattern.
                if (string.Equals(viewTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                viewTitle = value;
                RaisePropertyChanged(nameof(ViewTitle));
            }
        }

        /// <summary> Ikonka stránky. </summary>
        public string TitleImage
        {
            get
            {
                return "IssueImage";
            }
        }

        /// <summary> Telefon do kontaktní kanceláře. </summary>
        public string SupportPhone
        {
            get
            {
                return supportPhone;
            }
            set
            {
                if (string.Equals(supportPhone, value, StringComparison.Ordinal))
                {
                    return;
                }

                supportPhone = value;
                RaisePropertyChanged(nameof(SupportPhone));
            }
        }

        /// <summary> E-mail do kontaktní kanceláře. </summary>
        public string SupportEmail
        {
            get
            {
                return supportEmail;
            }
            set
            {
                if (string.Equals(supportEmail, value, StringComparison.Ordinal))
                {
                    return;
                }

                supportEmail = value;
                RaisePropertyChanged(nameof(SupportEmail));
            }
        }

        /// <summary> Nápověda uživateli. </summary>
        public string IssueListView_Hint
        {
            get
            {
                return issueListViewHint;
            }
            set
            {
                if (string.Equals(issueListViewHint, value, StringComparison.Ordinal))
                {
                    return;
                }

                issueListViewHint = value;
                RaisePropertyChanged(nameof(IssueListView_Hint));
            }
        }

        /// <summary> Příkaz pro obnovení stromu zařízení a karet. </summary>
        public RelayCommand RefreshTreeCommand
        {
            get
            {
                return refreshTreeCommand;
            }
            set
            {
                // Assigning the instance already held raises no notification, so rebinding is not
                // triggered needlessly.
                if (Equals(refreshTreeCommand, value))
                {
                    return;
                }

                refreshTreeCommand = value;
                RaisePropertyChanged(nameof(RefreshTreeCommand));
            }
        }

        /// <summary> Příkaz pro navigaci k PIN objektu. </summary>
        public RelayCommand<string> NavigatePinCommand
        {
            get
            {
                return navigatePinCommand;
            }
            set
            {
                if (Equals(navigatePinCommand, value))
                {
                    return;
                }

                navigatePinCommand = value;
                RaisePropertyChanged(nameof(NavigatePinCommand));
            }
        }

        /// <summary> Příkaz pro navigaci ke kartě. </summary>
        public RelayCommand<string> NavigateCardCommand
        {
            get
            {
                return navigateCardCommand;
            }
            set
            {
                if (Equals(navigateCardCommand, value))
                {
                    return;
                }

                navigateCardCommand = value;
                RaisePropertyChanged(nameof(NavigateCardCommand));
            }
        }

        /// <summary> Příkaz pro navigaci k objektu. </summary>
        public RelayCommand<string> NavigateToObjectCommand
        {
            get
            {
                return navigateToObjectCommand;
            }
            set
            {
                if (Equals(navigateToObjectCommand, value))
                {
                    return;
                }

                navigateToObjectCommand = value;
                RaisePropertyChanged(nameof(NavigateToObjectCommand));
            }
        }

        /// <summary> Příkaz pro inicializaci PIN objektu. </summary>
        public RelayCommand<string> InitializePinObjectCommand
        {
            get
            {
                return initializePinObjectCommand;
            }
            set
            {
                if (Equals(initializePinObjectCommand, value))
                {
                    return;
                }

                initializePinObjectCommand = value;
                RaisePropertyChanged(nameof(InitializePinObjectCommand));
            }
        }

        /// <summary> Příkaz pro změnu PIN objektu. </summary>
        public RelayCommand<string> ChangePinObjectCommand
        {
            get
            {
                return changePinObjectCommand;
            }
            set
            {
                if (Equals(changePinObjectCommand, value))
                {
                    return;
                }

                changePinObjectCommand = value;
                RaisePropertyChanged(nameof(ChangePinObjectCommand));
            }
        }

        /// <summary> Příkaz pro odblokování PIN objektu. </summary>
        public RelayCommand<string> UnblockPinObjectCommand
        {
            get
            {
                return unblockPinObjectCommand;
            }
            set
            {
                if (Equals(unblockPinObjectCommand, value))
                {
                    return;
                }

                unblockPinObjectCommand = value;
                RaisePropertyChanged(nameof(UnblockPinObjectCommand));
            }
        }

        /// <summary> Příkaz pro dálkové odblokování PIN. </summary>
        public RelayCommand<string> RemoteUnblockPinCommand
        {
            get
            {
                return remoteUnblockPinCommand;
            }
            set
            {
                if (Equals(remoteUnblockPinCommand, value))
                {
                    return;
                }

                remoteUnblockPinCommand = value;
                RaisePropertyChanged(nameof(RemoteUnblockPinCommand));
            }
        }

        /// <summary> Příkaz pro dálkové odblokování PUK. </summary>
        public RelayCommand<string> RemoteUnblockPukCommand
        {
            get
            {
                return remoteUnblockPukCommand;
            }
            set
            {
                if (Equals(remoteUnblockPukCommand, value))
                {
                    return;
                }

                remoteUnblockPukCommand = value;
                RaisePropertyChanged(nameof(RemoteUnblockPukCommand));
            }
        }

        /// <summary> Příkaz pro import certifikátu z Windows. </summary>
        public RelayCommand<string> ImportCertificateFromWindowsCommand
        {
            get
            {
                return importCertificateFromWindowsCommand;
            }
            set
            {
                if (Equals(importCertificateFromWindowsCommand, value))
                {
                    return;
                }

                importCertificateFromWindowsCommand = value;
                RaisePropertyChanged(nameof(ImportCertificateFromWindowsCommand));
            }
        }

        /// <summary> Příkaz pro registraci certifikátu. </summary>
        public RelayCommand<string> RegisterCertificateCommand
        {
            get
            {
                return registerCertificateCommand;
            }
            set
            {
                if (Equals(registerCertificateCommand, value))
                {
                    return;
                }

                registerCertificateCommand = value;
                RaisePropertyChanged(nameof(RegisterCertificateCommand));
            }
        }

        /// <summary> Příkaz pro zobrazení diagnostiky. </summary>
        public RelayCommand ShowDiagnosticsViewCommand
        {
            get
            {
                return showDiagnosticsViewCommand;
            }
            set
            {
                if (Equals(showDiagnosticsViewCommand, value))
                {
                    return;
                }

                showDiagnosticsViewCommand = value;
                RaisePropertyChanged(nameof(ShowDiagnosticsViewCommand));
            }
        }

        /// <summary> Příkaz pro zobrazení formuláře podpory. </summary>
        public RelayCommand ShowSupportFormCommand
        {
            get
            {
                return showSupportFormCommand;
            }
            set
            {
                if (Equals(showSupportFormCommand, value))
                {
                    return;
                }

                showSupportFormCommand = value;
                RaisePropertyChanged(nameof(ShowSupportFormCommand));
            }
        }

        /// <summary> Seznam problémů s kartami. </summary>
        public IEnumerable<IssueResolveInfo> IssueList
        {
            get
            {
                return issueList;
            }
            // Private setter, so only Run and the view-mode handler replace the shown list.
            private set
            {
                if (Equals(issueList, value))
                {
                    return;
                }

                issueList = value;
                RaisePropertyChanged(nameof(IssueList));
            }
        }

        /// <summary> Původní seznam problémů. </summary>
        public IEnumerable<IssueResolveInfo> OriginalIssueList
        {
            get
            {
                return originalIssueList;
            }
            // Replaced only by Run; the view-mode handler reads it but never changes it.
            private set
            {
                if (Equals(originalIssueList, value))
                {
                    return;
                }

                originalIssueList = value;
                RaisePropertyChanged(nameof(OriginalIssueList));
            }
        }

        /// <summary> Gets or sets the logger. </summary>
        public ILogger Logger
        {
            get
            {
                return logger;
            }
            // Public setter so a logger can be supplied after construction; until then the
            // NullLogger set in the constructor absorbs calls.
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

        /// <summary>
        /// Bound to the support section of the page; true only while the filtered issue list has at
        /// least one entry.
        /// </summary>
        public bool SupportInformationVisible
        {
            get
            {
                return supportInformationVisible;
            }
            set
            {
                if (supportInformationVisible == value)
                {
                    return;
                }

                supportInformationVisible = value;
                RaisePropertyChanged(nameof(SupportInformationVisible));
            }
        }

        /// <summary>
        /// Every dependency is checked for null before any is stored, so a missing service fails
        /// here and not later inside a command. The title is localized once here and not updated
        /// afterwards.
        /// </summary>
        public IssueListViewModel(
            IMainWindowContext mainWindowContext,
            IGlobalCommandHolder globalCommandHolder,
            INavigationService navigationService,
            IConfigurationManager configurationManager,
            ILocalizationService localizationService,
            IPinActionsService pinActionsService,
            INavigationIdGeneratorService navigationIdGeneratorService,
            IFeatureService featureService)
        {
            Guard.ThrowIfNull(mainWindowContext, nameof(mainWindowContext));
            Guard.ThrowIfNull(globalCommandHolder, nameof(globalCommandHolder));
            Guard.ThrowIfNull(navigationService, nameof(navigationService));
            Guard.ThrowIfNull(configurationManager, nameof(configurationManager));
            Guard.ThrowIfNull(localizationService, nameof(localizationService));
            Guard.ThrowIfNull(pinActionsService, nameof(pinActionsService));
            Guard.ThrowIfNull(navigationIdGeneratorService, nameof(navigationIdGeneratorService));
            Guard.ThrowIfNull(featureService, nameof(featureService));

            this.mainWindowContext = mainWindowContext;
            this.globalCommandHolder = globalCommandHolder;
            this.navigationService = navigationService;
            this.configurationManager = configurationManager;
            this.localizationService = localizationService;
            this.pinActionsService = pinActionsService;
            this.navigationIdGeneratorService = navigationIdGeneratorService;
            this.featureService = featureService;
            // Set before anything can log, so the Warn call in ReadSupportContacts works even when
            // no real logger is assigned.
            this.Logger = NullLogger.Instance;
            this.ViewTitle = localizationService.GetLocalizedText("IssueListViewModel_ViewTitle");
            // Runs last because the command delegates read the fields assigned above.
            InitializeCommands();
        }

        /// <summary>
        /// Creates each command with its execute and can-execute pair, assigns it through the
        /// notifying property, and then passes its property name and a getter to RegisterCommand.
        /// NavigateCertificate has no command of its own; it is called only after the register and
        /// import actions.
        /// </summary>
        private void InitializeCommands()
        {
            RefreshTreeCommand = new RelayCommand(RefreshTree, CanRefreshTree);
            NavigatePinCommand = new RelayCommand<string>(NavigatePinObject, CanNavigatePinObject);
            NavigateCardCommand = new RelayCommand<string>(NavigateCard, CanNavigateCard);
            ChangePinObjectCommand = new RelayCommand<string>(ChangePinObject, CanChangePinObject);
            InitializePinObjectCommand = new RelayCommand<string>(InitializePinObject, CanInitializePinObject);
            UnblockPinObjectCommand = new RelayCommand<string>(UnblockPinObject, CanUnblockPinObject);
            RemoteUnblockPinCommand = new RelayCommand<string>(RemoteUnblockPin, CanRemoteUnblockPin);
            RemoteUnblockPukCommand = new RelayCommand<string>(RemoteUnblockPuk, CanRemoteUnblockPuk);
            // Always enabled; NavigateToObject itself does nothing for ids that match no tree
            // item.
            NavigateToObjectCommand = new RelayCommand<string>(NavigateToObject, navigationId => true);
            ImportCertificateFromWindowsCommand = new RelayCommand<string>(ImportCertificateFromWindows, CanImportCertificateFromWindows);
            RegisterCertificateCommand = new RelayCommand<string>(RegisterCertificate, CanRegisterCertificate);
            ShowDiagnosticsViewCommand = new RelayCommand(ShowDiagnosticsView, CanShowDiagnosticsView);
            ShowSupportFormCommand = new RelayCommand(ShowSupportForm, CanShowSupportForm);
            RegisterCommand(nameof(RefreshTreeCommand), () => RefreshTreeCommand);
            RegisterCommand(nameof(NavigatePinCommand), () => NavigatePinCommand);
            RegisterCommand(nameof(NavigateCardCommand), () => NavigateCardCommand);
            RegisterCommand(nameof(ChangePinObjectCommand), () => ChangePinObjectCommand);
            RegisterCommand(nameof(InitializePinObjectCommand), () => InitializePinObjectCommand);
            RegisterCommand(nameof(UnblockPinObjectCommand), () => UnblockPinObjectCommand);
            RegisterCommand(nameof(RemoteUnblockPinCommand), () => RemoteUnblockPinCommand);
            RegisterCommand(nameof(RemoteUnblockPukCommand), () => RemoteUnblockPukCommand);
            RegisterCommand(nameof(NavigateToObjectCommand), () => NavigateToObjectCommand);
            RegisterCommand(nameof(ImportCertificateFromWindowsCommand), () => ImportCertificateFromWindowsCommand);
            RegisterCommand(nameof(RegisterCertificateCommand), () => RegisterCertificateCommand);
            RegisterCommand(nameof(ShowDiagnosticsViewCommand), () => ShowDiagnosticsViewCommand);
            RegisterCommand(nameof(ShowSupportFormCommand), () => ShowSupportFormCommand);
        }

        private bool CanShowSupportForm()
        {
            return true;
        }

        /// <summary>
        /// Opens the diagnostics report form as a dialog with a fresh, empty navigation context, so
        /// no issue data is handed to it.
        /// </summary>
        private void ShowSupportForm()
        {
            // Zobrazíme formulář pro nahlášení diagnostiky.
            var navigationContext = new NavigationContext();
            navigationService.ShowDialog<ReportDiagnosticsView>(navigationContext, true);
        }

        private bool CanShowDiagnosticsView()
        {
            return true;
        }

        /// <summary>
        /// Unlike the support form, this opens the diagnostic list as a content view, not as a
        /// dialog.
        /// </summary>
        private void ShowDiagnosticsView()
        {
            // Zobrazíme diagnostické view.
            NavigationContext navigationContext = new NavigationContext();
            navigationService.ShowContentView<DiagnosticListView>(navigationContext, true);
        }

        /// <summary>
        /// False for a null or empty id, and false when the id resolves to anything other than a
        /// CertificateInfoViewModel, for example a card or PIN item. Only a certificate item is
        /// handed on to the global command's own CanExecute test.
        /// </summary>
        private bool CanRegisterCertificate(string navigationId)
        {
            if (string.IsNullOrEmpty(navigationId))
            {
                return false;
            }

            CertificateInfoViewModel certificateInfoViewModel = mainWindowContext.FindItemByNavigationId(navigationId) as CertificateInfoViewModel;
            if (certificateInfoViewModel == null)
            {
                return false;
            }

            return globalCommandHolder.RegisterCertificateCommand.CanExecute(certificateInfoViewModel);
        }

        private void RegisterCertificate(string navigationId)
        {
            if (string.IsNullOrEmpty(navigationId))
            {
                return;
            }

            // Certifikát najdeme podle ID.
            CertificateInfoViewModel certificateInfoViewModel = mainWindowContext.FindItemByNavigationId(navigationId) as CertificateInfoViewModel;
            if (certificateInfoViewModel == null)
            {
                return;
            }

            // The result of TryExecute is not checked, so the certificate item is selected
            // afterwards whether or not registration ran.
            globalCommandHolder.RegisterCertificateCommand.TryExecute(certificateInfoViewModel);
            NavigateCertificate(navigationId);
        }

        /// <summary>
        /// Unlike the register check, the looked-up item is not type-tested here; whatever
        /// FindItemByNavigationId returns, null included, goes to the global command's CanExecute
        /// to judge.
        /// </summary>
        private bool CanImportCertificateFromWindows(string navigationId)
        {
            if (string.IsNullOrEmpty(navigationId))
            {
                return false;
            }

            // Objekt najdeme podle ID.
            var navigationTreeViewModel = mainWindowContext.FindItemByNavigationId(navigationId);
            return globalCommandHolder.ImportCertificateFromWindowsCommand.CanExecute(navigationTreeViewModel);
        }

        private void ImportCertificateFromWindows(string navigationId)
        {
            if (string.IsNullOrEmpty(navigationId))
            {
                return;
            }

            // Objekt najdeme podle ID.
            var navigationTreeViewModel = mainWindowContext.FindItemByNavigationId(navigationId);
            // After the import attempt, the same id is selected in the tree so the user sees the
            // affected object.
            globalCommandHolder.ImportCertificateFromWindowsCommand.TryExecute(navigationTreeViewModel);
            NavigateCertificate(navigationId);
        }

        /// <summary>
        /// An empty id disables the command; otherwise the global InitializePinObjectCommand
        /// decides based on the tree item found.
        /// </summary>
        private bool CanInitializePinObject(string navigationId)
        {
            if (string.IsNullOrEmpty(navigationId))
            {
                return false;
            }

            // Objekt najdeme podle ID.
            var navigationTreeViewModel = mainWindowContext.FindItemByNavigationId(navigationId);
            return globalCommandHolder.InitializePinObjectCommand.CanExecute(navigationTreeViewModel);
        }

        /// <summary>
        /// No empty-id test here; the lookup result goes to TryExecute as it is, and nothing is
        /// selected afterwards, unlike the certificate actions.
        /// </summary>
        private void InitializePinObject(string navigationId)
        {
            // Objekt najdeme podle ID.
            var navigationTreeViewModel = mainWindowContext.FindItemByNavigationId(navigationId);
            globalCommandHolder.InitializePinObjectCommand.TryExecute(navigationTreeViewModel);
        }

        /// <summary>
        /// Same pattern as the initialize check: an empty id gives false, and everything else is
        /// left to the global unblock command.
        /// </summary>
        private bool CanUnblockPinObject(string navigationId)
        {
            if (string.IsNullOrEmpty(navigationId))
            {
                return false;
            }

            // Objekt najdeme podle ID.
            INavigationTreeViewModel navigationTreeViewModel = mainWindowContext.FindItemByNavigationId(navigationId);
            return globalCommandHolder.UnblockPinObjectCommand.CanExecute(navigationTreeViewModel);
        }

        /// <summary>
        /// Delegates to the global unblock command with the found item, which may be null if the id
        /// matches nothing.
        /// </summary>
        private void UnblockPinObject(string navigationId)
        {
            // Objekt najdeme podle ID.
            INavigationTreeViewModel navigationTreeViewModel = mainWindowContext.FindItemByNavigationId(navigationId);
            globalCommandHolder.UnblockPinObjectCommand.TryExecute(navigationTreeViewModel);
        }

        /// <summary>
        /// An empty id gives false; otherwise availability is whatever the global
        /// ChangePinObjectCommand reports for the found item.
        /// </summary>
        private bool CanChangePinObject(string navigationId)
        {
            if (string.IsNullOrEmpty(navigationId))
            {
                return false;
            }

            // Objekt najdeme podle ID.
            INavigationTreeViewModel navigationTreeViewModel = mainWindowContext.FindItemByNavigationId(navigationId);
            return globalCommandHolder.ChangePinObjectCommand.CanExecute(navigationTreeViewModel);
        }

        /// <summary>
        /// Like the other PIN actions, this passes the lookup result through without checking it
        /// and leaves the tree selection unchanged.
        /// </summary>
        private void ChangePinObject(string navigationId)
        {
            // Objekt najdeme podle ID.
            INavigationTreeViewModel navigationTreeViewModel = mainWindowContext.FindItemByNavigationId(navigationId);
            globalCommandHolder.ChangePinObjectCommand.TryExecute(navigationTreeViewModel);
        }

        /// <summary>
        /// Always enabled; an unknown id is handled quietly by NavigateToObject.
        /// </summary>
        private bool CanNavigateCard(string navigationId)
        {
            return true;
        }

        /// <summary>
        /// Card, certificate and PIN navigation all end in the same lookup-and-select routine.
        /// </summary>
        private void NavigateCard(string navigationId)
        {
            NavigateToObject(navigationId);
        }

        private bool CanNavigateCertificate(string navigationId)
        {
            return true;
        }

        private void NavigateCertificate(string navigationId)
        {
            NavigateToObject(navigationId);
        }

        private bool CanNavigatePinObject(string navigationId)
        {
            return true;
        }

        private void NavigatePinObject(string navigationId)
        {
            NavigateToObject(navigationId);
        }

        /// <summary>
        /// Finds the tree item for the id and makes it the selected item in two steps: it sets the
        /// main window's TreeSelectedItem and then runs the global SetSelectedItemCommand with the
        /// same item. When no item matches, the selection is left unchanged.
        /// </summary>
        private void NavigateToObject(string navigationId)
        {
            INavigationTreeViewModel navigationTreeViewModel = mainWindowContext.FindItemByNavigationId(navigationId);
            if (navigationTreeViewModel == null)
            {
                return;
            }

            mainWindowContext.TreeSelectedItem = navigationTreeViewModel;
            globalCommandHolder.SetSelectedItemCommand.TryExecute(navigationTreeViewModel);
        }

        /// <summary>
        /// Checks whether the PIN of the card behind this id can be unblocked remotely.
        /// </summary>
        public bool CanRemoteUnblockPin(string navigationId)
        {
            return CanRemoteUnblockPinObject(navigationId, PinType.Pin);
        }

        /// <summary>
        /// Checks the same for the PUK of the card behind this id.
        /// </summary>
        private bool CanRemoteUnblockPuk(string navigationId)
        {
            return CanRemoteUnblockPinObject(navigationId, PinType.Puk);
        }

        /// <summary>
        /// The id must point to a CardInfoViewModel; a certificate or PIN node, an unknown id or a
        /// null id all give false. For a card, the check moves on to the overload that works on
        /// CardInfo.
        /// </summary>
        private bool CanRemoteUnblockPinObject(string navigationId, PinType pinType)
        {
            if (!(mainWindowContext.FindItemByNavigationId(navigationId) is CardInfoViewModel context))
            {
                return false;
            }

            return CanRemoteUnblockPinObject(context.CardInfo, pinType);
        }

        /// <summary>
        /// Gets the PinInfo of the requested type for the card from the PIN actions service, then
        /// applies the busy and service checks to it.
        /// </summary>
        public bool CanRemoteUnblockPinObject(CardInfo cardInfo, PinType pinType)
        {
            PinInfo pinInfo = pinActionsService.GetPinObjectInfo(cardInfo, pinType);
            return CanRemoteUnblockPinObject(cardInfo, pinInfo);
        }

        public bool CanRemoteUnblockPinObject(CardInfo cardInfo, PinInfo pinInfo)
        {
            // IsBusy is tested first, and && short-circuits, so the PIN actions service is not
            // consulted while the main window is busy.
            return !IsBusy && pinActionsService.CanRemoteUnblockPinObject(cardInfo, pinInfo);
        }

        /// <summary>
        /// Starts the remote PIN unblock flow for the card identified by the id.
        /// </summary>
        private void RemoteUnblockPin(string navigationId)
        {
            NavigateRemoteUnblockPinObject(navigationId, PinType.Pin);
        }

        private void RemoteUnblockPuk(string navigationId)
        {
            NavigateRemoteUnblockPinObject(navigationId, PinType.Puk);
        }

        /// <summary>
        /// Ids that do not resolve to a card item are ignored, so nothing is selected and no page
        /// opens.
        /// </summary>
        private void NavigateRemoteUnblockPinObject(string navigationId, PinType pinType)
        {
            // Objekt najdeme podle ID.
            if (!(mainWindowContext.FindItemByNavigationId(navigationId) is CardInfoViewModel context))
            {
                return;
            }

            NavigateRemoteUnblockPinObject(context, pinType);
        }

        /// <summary>
        /// The tree selection is moved to the PIN node before the remote unblock page opens, so
        /// that page and the tree refer to the same object.
        /// </summary>
        private void NavigateRemoteUnblockPinObject(CardInfoViewModel context, PinType pinType)
        {
            SelectPinInfo(context, pinType);
            navigationService.NavigateRemoteUnblockPinObject(context, pinType);
        }

        /// <summary>
        /// Rebuilds the tree id of the card's PIN or PUK node from its PinInfo and CardInfo using
        /// the id generator, then selects it through NavigateToObject. If the generated id matches
        /// no item, the selection is left unchanged.
        /// </summary>
        private void SelectPinInfo(CardInfoViewModel context, PinType pinType)
        {
            var cardInfo = context.CardInfo;
            PinInfo pinInfo = pinActionsService.GetPinObjectInfo(cardInfo, pinType);

            // Najdeme jaký má ID.
            string navigationId = navigationIdGeneratorService.GetPinInfoId(pinInfo, cardInfo);
            NavigateToObject(navigationId);
        }

        private bool CanRefreshTree()
        {
            return true;
        }

        /// <summary>
        /// Refreshing is handed to the application-wide RefreshCommand; this view model keeps no
        /// tree state of its own.
        /// </summary>
        private void RefreshTree()
        {
            globalCommandHolder.RefreshCommand.TryExecute();
        }

        /// <summary>
        /// Entry point when the page is shown. It resolves the issue service, picks the hint text,
        /// reads the support contacts and then loads the issue list from the context.
        /// </summary>
        public void Run(NavigationContext args)
        {
            issueResolveService = ServiceLocator.Instance.Resolve<IIssueResolveService>();

            // Nastavíme text.
            if (featureService.IsEnabled<AllowSendDiagnostics>())
            {
                IssueListView_Hint = localizationService.GetLocalizedText("IssueListView_Hint");
            }
            else
            {
                IssueListView_Hint = localizationService.GetLocalizedText("IssueListView_Hint2");
            }

            // Failures here are logged and do not stop the issue list from loading below.
            ReadSupportContacts();

            // Only a context that is a sequence of IssueResolveInfo replaces the lists; any other
            // object context, or none, keeps the lists and visibility from before.
            if (args.ObjectContext is IEnumerable<IssueResolveInfo> objectContext)
            {
                OriginalIssueList = objectContext;
                // Filtering depends on IsStandardView, so the same original issues can give
                // different shown lists in the two view modes.
                IssueList = issueResolveService.FilterIssues(OriginalIssueList, mainWindowContext.IsStandardView);
                // For example, if FilterIssues returns an empty sequence or null, the support
                // section is hidden; one remaining issue makes it visible.
                SupportInformationVisible = IssueList != null && IssueList.Any();
            }
        }

        /// <summary>
        /// Both contact values are read before either property is assigned, so if reading fails,
        /// the phone and e-mail shown before stay unchanged together and the error is logged only
        /// as a warning.
        /// </summary>
        private void ReadSupportContacts()
        {
            try
            {
                (string supportPhone, string supportEmail) = GetSupportContactInformation();
                SupportPhone = supportPhone;
                SupportEmail = supportEmail;
            }
            catch (Exception exception)
            {
                Logger.Warn("Chyba při čtení kontaktů na podporu z konfigurace: " + exception.Message, exception);
            }
        }

        /// <summary>
        /// Reads both configuration keys and returns them as a tuple; the tuple is ordered phone
        /// first, matching the positional deconstruction in ReadSupportContacts, even though e-mail
        /// is read first.
        /// </summary>
        private (string supportPhone, string supportEmail) GetSupportContactInformation()
        {
            string supportEmail = configurationManager.GetConfiguredValue("SupportEmail");
            string supportPhone = configurationManager.GetConfiguredValue("SupportPhone");
            return (supportPhone, supportEmail);
        }

        /// <summary>
        /// Each Activate adds one more handler by normal C# event rules, so it must be paired with
        /// Deactivate to avoid the handler running more than once per change.
        /// </summary>
        public void Activate()
        {
            mainWindowContext.PropertyChanged += MainWindowContext_PropertyChanged;
        }

        /// <summary>
        /// Detaches the handler so an inactive page no longer reacts to main window changes.
        /// </summary>
        public void Deactivate()
        {
            mainWindowContext.PropertyChanged -= MainWindowContext_PropertyChanged;
        }

        private void MainWindowContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Runs for any property change of the main window context, such as IsBusy, so the
            // command states are checked again whenever that context changes.
            RaiseCanExecuteChanged();

            // Only a view-mode change filters the list again, always from OriginalIssueList, so
            // switching modes back and forth gives each mode's result from the same full set. This
            // needs issueResolveService, which is set in Run.
            if (e.PropertyName.Equals(nameof(mainWindowContext.IsStandardView)))
            {
                IssueList = issueResolveService.FilterIssues(OriginalIssueList, mainWindowContext.IsStandardView);
                SupportInformationVisible = IssueList != null && IssueList.Any();
            }
        }
    }
}
