/*
 * Drives the main window: it holds the navigation tree of readers and their cards, PINs, keys,
 * certificates and CA certificates, shows a detail view for the selected node, and exposes relay
 * commands that hand the work to action services taken from the service locator. The constructor
 * calls Initialize, which builds and registers the commands and then calls RaiseCanExecuteChanged
 * on every property change. RunAsync must run before the refresh or issue commands are used,
 * because it reads the feature flags, resolves the issue service and performs the first refresh.
 * Card operations run inside a busy indicator and end with RefreshTree and a navigation id that
 * reselects the affected node.
 */
using Castle.Facilities.Logging;
using Welmeno.CardManager.Extensions;
using Castle.Core.Logging;
using Welmeno.CardManager.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Welmeno.CardManager.Behaviors;
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Win32;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Features;
using Welmeno.CardManager.Infrastructure;
using Welmeno.CardManager.Resources;
using Welmeno.CardManager.Security.Cryptography.X509Certificates;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Services.Issues;
using Welmeno.CardManager.Views;
using VisibilityType = System.Windows.Visibility;

namespace Welmeno.CardManager.ViewModels
{
    /// <summary>
    /// Viewmodel hlavního okna
    /// </summary>
    public class MainWindowViewModel : ViewModelBase, IMainWindowViewModel, IMainWindowContext, IBusyAware, IGlobalCommandHolder
    {
        /// <summary>
        /// Filled lazily by the ApplicationManager property on first access and cached here, so it
        /// stays null until something asks for the manager.
        /// </summary>
        private IApplicationManager applicationManager;
        /// <summary>
        /// Cached the same way by the NavigationService property; the first access resolves it from
        /// the injected service locator and later reads reuse it.
        /// </summary>
        private INavigationService navigationService;

        /// <summary>
        /// Servisni lokator pro aplikaci - kontejner vsech sluzeb
        /// </summary>
        private readonly IServiceLocator serviceLocator;

        /// <summary>
        /// Lists readers and reads card data for RefreshTree, rereads card properties, and checks
        /// card presence before default-container changes; never null after the constructor's
        /// guard.
        /// </summary>
        private readonly ICardReaderService cardReaderService;
        /// <summary>
        /// Answers the feature-flag queries made by RunAsync, IsAutoReadOnStartupEnabled and
        /// ShowAnswerCalculatorMenuItem.
        /// </summary>
        private readonly IFeatureService featureService;
        /// <summary>
        /// Shows the confirmation, success and error dialogs raised directly by this class, each
        /// owned by MainWindow.
        /// </summary>
        private readonly IDialogBoxService dialogBoxService;
        /// <summary>
        /// Turns card, key, PIN and certificate info into the navigation ids that RefreshTree and
        /// FindItemByNavigationId use to find and reselect a node after the tree is rebuilt.
        /// </summary>
        private readonly INavigationIdGeneratorService navigationIdGeneratorService;
        /// <summary>
        /// Supplies localized dialog texts and busy-indicator messages by resource key.
        /// </summary>
        private readonly ILocalizationService localizationService;

        /// <summary>
        /// Sluzba pro vyhledani problemu a jejich reseni
        /// </summary>
        private IIssueResolveService IssueResolveService;

        /// <summary>
        /// Vybrana polozka ve stromu
        /// </summary>
        private INavigationTreeViewModel treeSelectedItem;

        /// <summary>
        /// Resolved from the static ServiceLocator.Instance on every read, not from the injected
        /// locator; handlers copy it into a local so one operation and its error handling use the
        /// same resolved reference.
        /// </summary>
        private ICardActionsService CardActionsService => ServiceLocator.Instance.Resolve<ICardActionsService>();

        /// <summary>
        /// Resolved on every read like CardActionsService; backs the certificate and CA certificate
        /// commands and their error reporting.
        /// </summary>
        private ICertificateActionsService CertificateActionsService => ServiceLocator.Instance.Resolve<ICertificateActionsService>();

        /// <summary>
        /// Resolved on every read; backs key test, delete, public-key export and the
        /// default-container changes, including their PIN prompts.
        /// </summary>
        private IKeyActionsService KeyActionsService => ServiceLocator.Instance.Resolve<IKeyActionsService>();

        /// <summary>
        /// Resolved on every read; used for PIN lookups by type and for the change, unblock,
        /// initialize and remote-unblock permission checks.
        /// </summary>
        private IPinActionsService PinActionsService => ServiceLocator.Instance.Resolve<IPinActionsService>();

        /// <summary>
        /// Resolved on every read; reads and exports the diagnostics text and reports diagnostics
        /// errors.
        /// </summary>
        private IDiagnosticsService DiagnosticsService => ServiceLocator.Instance.Resolve<IDiagnosticsService>();

        /// <summary>
        /// Inicializuje instanci s danymi zavislostmi
        /// </summary>
        public MainWindowViewModel(IServiceLocator serviceLocator,
            ICardReaderService cardReaderService,
            IFeatureService featureService,
            IDialogBoxService dialogBoxService,
            INavigationIdGeneratorService navigationIdGeneratorService,
            ILocalizationService localizationService)
        {
            // Fail fast on a missing dependency so the rest of the class can use these fields
            // without null checks.
            Guard.ThrowIfNull(serviceLocator, nameof(serviceLocator));
            Guard.ThrowIfNull(cardReaderService, nameof(cardReaderService));
            Guard.ThrowIfNull(featureService, nameof(featureService));
            Guard.ThrowIfNull(dialogBoxService, nameof(dialogBoxService));
            Guard.ThrowIfNull(navigationIdGeneratorService, nameof(navigationIdGeneratorService));
            Guard.ThrowIfNull(localizationService, nameof(localizationService));

            this.serviceLocator = serviceLocator;
            this.cardReaderService = cardReaderService;
            this.featureService = featureService;
            this.dialogBoxService = dialogBoxService;
            this.navigationIdGeneratorService = navigationIdGeneratorService;
            this.localizationService = localizationService;
            // Starts as a no-op logger so logging in the handlers works before a real logger is
            // assigned through the public setter.
            Logger = NullLogger.Instance;
            // Runs last because it reads localizationService and builds commands whose delegates
            // use the fields assigned above.
            Initialize();
        }

        /// <summary>
        /// Titulek okna
        /// </summary>
        public string WindowTitle
        {
            get;
            set
            {
                // Ordinal comparison: a title that differs only in letter case still counts as a
                // change and is announced.
                if (string.Equals(field, value, StringComparison.Ordinal))
                {
                    return;
                }
                field = value;
                // Each notification also triggers RaiseCanExecuteChanged through the
                // PropertyChanged handler attached in Initialize, so the equality check above
                // spares a re-query of every command.
                RaisePropertyChanged(nameof(WindowTitle));
            }
        }

        /// <summary>
        /// Zpoždění pro zobrazení Busy indicatoru
        /// </summary>
        public TimeSpan BusyIndicatorDelay
        {
            get;
            set
            {
                // Equal durations are ignored, so assigning the same delay again raises no
                // notification.
                if (TimeSpan.Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(BusyIndicatorDelay));
            }
        }

        /// <summary>
        /// Nadpis vedle prubehu indikace
        /// </summary>
        public string BusyTitle
        {
            get;
            set
            {
                // Initialize seeds this with the localized default progress message; an equal
                // string is not announced again.
                if (string.Equals(field, value, StringComparison.Ordinal))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(BusyTitle));
            }
        }

        /// <summary>
        /// Viditelnost buttonu storna
        /// </summary>
        public bool IsBusyCancelButtonVisible
        {
            get;
            set
            {
                // Doubles as the can-execute of CancelBusyOperationCommand, so the cancel command
                // is enabled exactly while this flag is true.
                if (field == value)
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(IsBusyCancelButtonVisible));
            }
        }

        /// <summary>
        /// Control token pro zruseni asynchronni operace
        /// </summary>
        public CancellationTokenSource CancellationTokenSource
        {
            get;
            set
            {
                // May be null; CancelBusyOperationCommand and WaitForDialogClose both treat null
                // as nothing to cancel. Comparison is by reference to the source object.
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(CancellationTokenSource));
            }
        }

        /// <summary>
        /// Logovani aplikace
        /// </summary>
        public ILogger Logger
        {
            get => field;
            set
            {
                // Reference comparison, so assigning the same logger again raises nothing.
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(Logger));
            }
        }

        /// <summary>
        /// Zhasinač stavu obnovy stromu
        /// </summary>
        public TreeRefreshState TreeRefreshState
        {
            get;

            private set
            {
                // Only RefreshTree changes this; it starts as Refreshing, so until the first
                // refresh finishes the tree is reported as still loading.
                if (field == value)
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(TreeRefreshState));
            }
        } = TreeRefreshState.Refreshing;

        /// <summary>
        /// Nastavi obsah hlavni obrazovky
        /// </summary>
        /// <param name="control"></param>
        public void ShowContent(UserControl control)
        {
            // Replaces the right-hand content; passing the control that is already shown is
            // ignored by the ContentView setter.
            ContentView = control;
        }

        /// <summary>
        /// Obsah zobrazeny v pravé casti okna
        /// </summary>
        public UserControl ContentView
        {
            get;
            private set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(ContentView));
            }
        }

        /// <summary>
        /// Nactene ctecky a pripadne karty v nich
        /// </summary>
        public IEnumerable<ReaderInfoViewModel> CardReaders
        {
            get;
            private set
            {
                // Replaced as a whole by RefreshTree and set to null after a failed refresh, so
                // readers such as CanUseCards and FindItemByNavigationId must cope with null.
                // Comparison is by reference, so each new array notifies even when it lists the
                // same readers.
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(CardReaders));
            }
        }

        /// <summary>
        /// Vybrana polozka ve stromu
        /// </summary>
        public INavigationTreeViewModel TreeSelectedItem
        {
            get => treeSelectedItem;
            set
            {
                // Reference check on the backing field: choosing the node that is already selected
                // does nothing here; SetSelectedItemCommand is what redisplays it.
                if (Equals(treeSelectedItem, value))
                {
                    return;
                }
                treeSelectedItem = value;
                RaisePropertyChanged(nameof(TreeSelectedItem));

                // Navigation is dispatched after the field and notification are updated and reads
                // the field, not the argument. Initialize assigns null while the field is already
                // null, so the early return keeps null from reaching NavigateToSelectedItem, which
                // rejects it.
                GetDispatcher().TryInvoke(() => NavigateToSelectedItem(treeSelectedItem));
            }
        }

        /// <summary>
        /// Vrací instanci aplikačniho manageru
        /// </summary>
        public IApplicationManager ApplicationManager => applicationManager ?? (applicationManager = serviceLocator.Resolve<IApplicationManager>());

        /// <summary>
        /// Navigacni sluzba aplikace
        /// </summary>
        public INavigationService NavigationService => navigationService ?? (navigationService = serviceLocator.Resolve<INavigationService>());

        /// <summary>
        /// Handle hlavniho okna
        /// </summary>
        public IntPtr MainWindowHandle
        {
            get
            {
                // Stays IntPtr.Zero unless the dispatcher actually runs the delegate below.
                var windowHandle = IntPtr.Zero;
                // Taken through the dispatcher so the process window handle is read on the UI
                // thread even when this getter is called from another thread.
                GetDispatcher().TryInvoke(() => windowHandle = Process.GetCurrentProcess().MainWindowHandle);
                return windowHandle;
            }
        }

        /// <summary>
        /// Hlavní okno aplikace
        /// </summary>
        public Window MainWindow
        {
            get
            {
                Window window = null;
                // Application.Current.MainWindow is read on the UI thread; the local stays null if
                // the delegate does not run. The dialogs in this class pass this value as their
                // owner.
                GetDispatcher().TryInvoke(() => window = Application.Current.MainWindow);
                return window;
            }
        }

        /// <summary>
        /// Eventy pro nastaveni a signalizaci udalosti
        /// </summary>
        public IWaitEvent DialogWaitEvent
        {
            get;
            set
            {
                // Reference comparison; null is allowed and makes WaitForDialogClose return at
                // once.
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(DialogWaitEvent));
            }
        }

        /// <summary>
        /// Waits on DialogWaitEvent, passing the token of the current CancellationTokenSource so a
        /// cancel from the busy indicator can end the wait.
        /// </summary>
        public void WaitForDialogClose()
        {
            // Without a token source the wait gets CancellationToken.None and cannot be ended by
            // the cancel command.
            var token = CancellationTokenSource?.Token ?? CancellationToken.None;
            // With no wait event set, the call is skipped and the method returns immediately.
            DialogWaitEvent?.Wait(token);
        }

        /// <summary>
        /// Melo by implementovat vazbu potomek/rodič pro nalezeni dalsi urovne ve struktuře objektu z XAML
        /// </summary>
        public static TreeViewSelectionBehavior.IsChildOfPredicate IsTreeItemChildOf = IsTreeItemChildOfDelegate;
        /// <summary>
        /// Tells the tree selection behavior whether one node sits directly under another: both
        /// arguments must be navigation nodes, otherwise the answer is false. The test is reference
        /// equality between the child's Parent and the given parent, so a grandparent does not
        /// count.
        /// </summary>
        private static bool IsTreeItemChildOfDelegate(object child, object parent)
        {
            if (!(child is INavigationTreeViewModel treeChild) || !(parent is INavigationTreeViewModel treeParent))
            {
                return false;
            }

            return treeChild.Parent == parent;
        }

        /// <summary>
        /// Priznak zda se ma zobrazit prace s root certifikatem
        /// </summary>
        public bool IsRootCertificateSupported
        {
            get;
            private set
            {
                // Set once from the RootCertificatesSupported feature in RunAsync; the CA
                // certificate import, export and delete checks all require it.
                if (field == value)
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(IsRootCertificateSupported));
            }
        }

        /// <summary>
        /// Priznak zda se ma zobrazit prace s admin klicem
        /// </summary>
        public bool IsAdminKeySupported
        {
            get;
            private set
            {
                // Set from the AllowAdminKey feature in RunAsync and exposed for binding.
                if (field == value)
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(IsAdminKeySupported));
            }
        }

        /// <summary>
        /// Priznak zda se ma zobrazit Default container
        /// </summary>
        public bool IsDefaultContainerSupported
        {
            get;
            private set
            {
                // Set from DefaultContainerActions in RunAsync; both default-container commands
                // require it in addition to the extended view.
                if (field == value)
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(IsDefaultContainerSupported));
            }
        }

        /// <summary>
        /// Priznak, zda je zprovoznen odesilaci panel diagnostiky
        /// </summary>
        public bool IsSendDiagnosticsSupported
        {
            get;
            private set
            {
                // Set from AllowSendDiagnostics in RunAsync and exposed for binding.
                if (field == value)
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(IsSendDiagnosticsSupported));
            }
        }

        /// <summary>
        /// Priznak, zda je zobrazeno menu pro troubleshooting
        /// </summary>
        public bool IsTroubleshootingSupported
        {
            get;
            private set
            {
                // Set from AllowTroubleshooting in RunAsync; RunAsync and PerformIssueResolve show
                // the issue list only while it is true.
                if (field == value)
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(IsTroubleshootingSupported));
            }
        }

        /// <summary>
        /// Standardni pracovni rezim aplikace
        /// </summary>
        public bool IsStandardView
        {
            get;
            set
            {
                // Public setter: the two switch commands toggle it, Initialize sets it true and
                // RunAsync may set it false. Many key, certificate and CA commands require false,
                // PerformIssueResolve filters issues by it, and every change re-queries all
                // commands.
                if (field == value)
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(IsStandardView));
            }
        }

        /// <summary>
        /// Aplikace je v rezimu zpracovani operace ?
        /// </summary>
        public bool IsBusy
        {
            get;
            set
            {
                // Most can-execute predicates start with !IsBusy, and the PropertyChanged handler
                // re-queries them whenever this flips, so buttons disable and re-enable with the
                // busy state.
                if (field == value)
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Priznak, zda je strom navigace povolen
        /// </summary>
        public bool IsTreeViewEnabled
        {
            get;
            set
            {
                // Initialize enables it; exposed for binding to the navigation tree.
                if (field == value)
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(IsTreeViewEnabled));
            }
        }

        #region Commands

        /// <summary>
        /// Command volane akci v UI - Exit
        /// </summary>
        public RelayCommand ExitAppCommand
        {
            get;
            set
            {
                // Commands are created once in Initialize and its Create helpers; the notifying
                // setter lets a replacement reach bindings, and the registered getter lambdas
                // return whatever instance is current.
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(ExitAppCommand));
            }
        }

        /// <summary>
        /// Command provedeni stornovani
        /// </summary>
        public RelayCommand CancelBusyOperationCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                // Bound to the busy indicator's cancel button; its handler cancels whichever
                // CancellationTokenSource is current at the moment of the click.
                field = value;
                RaisePropertyChanged(nameof(CancelBusyOperationCommand));
            }
        }

        /// <summary>
        /// Command provedeni znovunacteni ctecek a karet
        /// </summary>
        public RelayCommand RefreshCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                // Runs RefreshReadersCards, which rereads readers and cards with cancelling
                // allowed and then performs issue resolution.
                field = value;
                RaisePropertyChanged(nameof(RefreshCommand));
            }
        }

        /// <summary>
        /// Command pro standardni zobrazeni informaci v GUI
        /// </summary>
        public RelayCommand SwitchToStandardViewCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                // The two view-switch commands exclude each other: each is enabled only while
                // IsStandardView holds the opposite value, and never while busy.
                field = value;
                RaisePropertyChanged(nameof(SwitchToStandardViewCommand));
            }
        }

        /// <summary>
        /// Command pro rozsireny rezim informaci v GUI
        /// </summary>
        public RelayCommand SwitchToExtendedViewCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(SwitchToExtendedViewCommand));
            }
        }

        /// <summary>
        /// Command o aplikaci
        /// </summary>
        public RelayCommand AboutCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(AboutCommand));
            }
        }

        /// <summary>
        /// Otevření uživatelské příručky
        /// </summary>
        public RelayCommand UserGuideCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(UserGuideCommand));
            }
        }

        /// <summary>
        /// Command na zmenu vybrane polozky stromu
        /// </summary>
        public RelayCommand<INavigationTreeViewModel> SetSelectedItemCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                // Takes the clicked node and redisplays it only if it is already the selected
                // item; the handler is built in Initialize.
                field = value;
                RaisePropertyChanged(nameof(SetSelectedItemCommand));
            }
        }

        /// <summary>
        /// Command na zobrazení diagnostiky
        /// </summary>
        public RelayCommand DiagnosticListCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                // Refreshes the tree first when no reader shows any card child, then opens the
                // diagnostics list.
                field = value;
                RaisePropertyChanged(nameof(DiagnosticListCommand));
            }
        }

        /// <summary>
        /// Command na uložení diagnostiky
        /// </summary>
        public RelayCommand SaveDiagnosticCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(SaveDiagnosticCommand));
            }
        }

        /// <summary>
        /// Command na zobrazení List problemů a jejich řešení
        /// </summary>

        public RelayCommand IssueListCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                // Forces the issue list even when no issues are found, provided troubleshooting is
                // supported.
                field = value;
                RaisePropertyChanged(nameof(IssueListCommand));
            }
        }

        /// <summary>
        /// Command na zobrazení Uživatelského nastavení
        /// </summary>

        public RelayCommand ShowUserPreferencesCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(ShowUserPreferencesCommand));
            }
        }

        /// <summary>
        /// Command na zobrazení kalkulačky pro výpočet odpovědí na výzvu
        /// </summary>
        public RelayCommand ShowAnswerCalculatorCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                // The visibility of its menu item comes from ShowAnswerCalculatorMenuItem, not
                // from this command's can-execute.
                field = value;
                RaisePropertyChanged(nameof(ShowAnswerCalculatorCommand));
            }
        }

        /// <summary>
        /// Command na zobrazení Informace k dané položce v GUI
        /// </summary>
        public RelayCommand<object> ShowInformationCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(ShowInformationCommand));
            }
        }

        /// <summary>
        /// Command pro změnu PIN
        /// </summary>
        public RelayCommand<CardInfoViewModel> ChangePinCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                // Card-level PIN commands take the card node; each handler fixes the PIN type,
                // selects the matching PIN node in the tree and then starts the navigation flow.
                field = value;
                RaisePropertyChanged(nameof(ChangePinCommand));
            }
        }

        /// <summary>
        /// Command pro změnu QPIN
        /// </summary>
        public RelayCommand<CardInfoViewModel> ChangeQPinCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(ChangeQPinCommand));
            }
        }

        /// <summary>
        /// Command pro změnu PUK
        /// </summary>
        public RelayCommand<CardInfoViewModel> ChangePukCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(ChangePukCommand));
            }
        }

        /// <summary>
        /// Command pro změnu DOK
        /// </summary>
        public RelayCommand<CardInfoViewModel> ChangeDokCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(ChangeDokCommand));
            }
        }

        /// <summary>
        /// Command pro změnu IOK
        /// </summary>
        public RelayCommand<CardInfoViewModel> ChangeIokCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(ChangeIokCommand));
            }
        }

        /// <summary>
        /// Command pro změnu AdminKey
        /// </summary>
        public RelayCommand<CardInfoViewModel> ChangeAdminKeyCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                // Handled as another PIN type: its check goes through CanChangePin with
                // PinType.AdminKey.
                field = value;
                RaisePropertyChanged(nameof(ChangeAdminKeyCommand));
            }
        }

        /// <summary>
        /// Command pro odblokování PIN
        /// </summary>
        public RelayCommand<CardInfoViewModel> UnblockPinCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(UnblockPinCommand));
            }
        }

        /// <summary>
        /// Command pro odblokování QPIN
        /// </summary>
        public RelayCommand<CardInfoViewModel> UnblockQPinCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(UnblockQPinCommand));
            }
        }

        /// <summary>
        /// Command pro odblokování IOK
        /// </summary>
        public RelayCommand<CardInfoViewModel> UnblockIokCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(UnblockIokCommand));
            }
        }

        /// <summary>
        /// Command pro odblokování PUK
        /// </summary>
        public RelayCommand<CardInfoViewModel> UnblockPukCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(UnblockPukCommand));
            }
        }

        /// <summary>
        /// Command pro inicializaci PIN
        /// </summary>
        public RelayCommand<CardInfoViewModel> InitializePinCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(InitializePinCommand));
            }
        }

        /// <summary>
        /// Command pro inicializaci PUK
        /// </summary>
        public RelayCommand<CardInfoViewModel> InitializePukCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(InitializePukCommand));
            }
        }

        /// <summary>
        /// Command pro inicializaci QPIN
        /// </summary>
        public RelayCommand<CardInfoViewModel> InitializeQPinCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(InitializeQPinCommand));
            }
        }

        /// <summary>
        /// Command pro odblokování PIN na dalkovou vzdálenost
        /// </summary>
        public RelayCommand<CardInfoViewModel> RemoteUnblockPinCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                // Card-level form of remote unblock; RemoteUnblockPinObjectCommand is the variant
                // bound to a PIN node itself.
                field = value;
                RaisePropertyChanged(nameof(RemoteUnblockPinCommand));
            }
        }

        /// <summary>
        /// Command pro odblokování PUK na dalkovou vzdálenost
        /// </summary>
        public RelayCommand<CardInfoViewModel> RemoteUnblockPukCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(RemoteUnblockPukCommand));
            }
        }

        /// <summary>
        /// Command pro odblokování PIN na dalkovou vzdálenost
        /// </summary>
        public RelayCommand<INavigationTreeViewModel> RemoteUnblockPinObjectCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                // Receives any tree node; only PinInfoViewModel nodes enable or run it.
                field = value;
                RaisePropertyChanged(nameof(RemoteUnblockPinObjectCommand));
            }
        }

        /// <summary>
        /// Command pro import klice ze souboru
        /// </summary>
        public RelayCommand<CardInfoViewModel> ImportKeyFromFileCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                // Declared for card nodes, but its handlers take INavigationTreeViewModel and cast
                // back, so any other argument disables it.
                field = value;
                RaisePropertyChanged(nameof(ImportKeyFromFileCommand));
            }
        }

        /// <summary>
        /// Command pro import CA certifikatu ze souboru
        /// </summary>
        public RelayCommand<CardInfoViewModel> ImportCaCertificateFromFileCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                // Enabled only for a card node in the extended view with root certificate support
                // turned on.
                field = value;
                RaisePropertyChanged(nameof(ImportCaCertificateFromFileCommand));
            }
        }

        /// <summary>
        /// Command pro smazani CA certifikatu
        /// </summary>
        public RelayCommand<INavigationTreeViewModel> DeleteCaCertificateCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                // Enabled only on CA certificate nodes, with the same feature and view conditions
                // as the CA import.
                field = value;
                RaisePropertyChanged(nameof(DeleteCaCertificateCommand));
            }
        }

        /// <summary>
        /// Command pro export CA certifikatu
        /// </summary>
        public RelayCommand<INavigationTreeViewModel> ExportCaCertificateCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(ExportCaCertificateCommand));
            }
        }

        /// <summary>
        /// Command pro změnu PIN z navigace
        /// </summary>
        public RelayCommand<INavigationTreeViewModel> ChangePinObjectCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                // Node-level PIN commands take the PinInfoViewModel from the tree and pass its own
                // PinInfo on, so no lookup by PIN type is needed.
                field = value;
                RaisePropertyChanged(nameof(ChangePinObjectCommand));
            }
        }

        /// <summary>
        /// Command pro odblokování PIN
        /// </summary>
        public RelayCommand<INavigationTreeViewModel> UnblockPinObjectCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(UnblockPinObjectCommand));
            }
        }

        /// <summary>
        /// Command pro inicializaci PIN
        /// </summary>
        public RelayCommand<INavigationTreeViewModel> InitializePinObjectCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(InitializePinObjectCommand));
            }
        }

        /// <summary>
        /// Command pro otestování klíče v navigaci
        /// </summary>
        public RelayCommand<INavigationTreeViewModel> TestKeyCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                // Key commands are bound to KeyInfoViewModel nodes; any other node type disables
                // them.
                field = value;
                RaisePropertyChanged(nameof(TestKeyCommand));
            }
        }


        /// <summary>
        /// Command pro import certifikátu ze souboru
        /// </summary>
        public RelayCommand<INavigationTreeViewModel> ImportCertificateFromFileCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(ImportCertificateFromFileCommand));
            }
        }

        /// <summary>
        /// Command pro smazání klíče včetně certifikátu
        /// </summary>
        public RelayCommand<INavigationTreeViewModel> DeleteKeyCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                // Extended view only; the handler asks for confirmation before deleting and then
                // selects the card node.
                field = value;
                RaisePropertyChanged(nameof(DeleteKeyCommand));
            }
        }

        /// <summary>
        /// Command pro export veřejného klíče
        /// </summary>
        public RelayCommand<INavigationTreeViewModel> ExportPublicKeyToFileCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(ExportPublicKeyToFileCommand));
            }
        }

        /// <summary>
        /// Command pro zobrazení certifikátu
        /// </summary>
        public RelayCommand<INavigationTreeViewModel> ShowCertificateFromKeyCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(ShowCertificateFromKeyCommand));
            }
        }

        /// <summary>
        /// Command pro import certifikátu z Windows
        /// </summary>
        public RelayCommand<INavigationTreeViewModel> ImportCertificateFromWindowsCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(ImportCertificateFromWindowsCommand));
            }
        }

        /// <summary>
        /// Command pro nastavení default containeru
        /// </summary>
        public RelayCommand<INavigationTreeViewModel> SetDefaultContainerCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                // Needs the DefaultContainerActions feature and the extended view; the handler
                // checks card presence before writing to the card.
                field = value;
                RaisePropertyChanged(nameof(SetDefaultContainerCommand));
            }
        }

        /// <summary>
        /// Command pro zrušení nastavení default containeru
        /// </summary>
        public RelayCommand<INavigationTreeViewModel> UnsetDefaultContainerCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(UnsetDefaultContainerCommand));
            }
        }

        ///<summary>
        /// Command pro zobrazení certifikátu
        /// </summary>
        public RelayCommand<CertificateInfoViewModel> ShowCertificateCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                // Unlike the other certificate commands, its can-execute does not consult IsBusy.
                field = value;
                RaisePropertyChanged(nameof(ShowCertificateCommand));
            }
        }

        ///<summary>
        /// Command pro registraci certifikátu
        /// </summary>
        public RelayCommand<CertificateInfoViewModel> RegisterCertificateCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                // Enabled in both views; unregister and delete also require the extended view.
                field = value;
                RaisePropertyChanged(nameof(RegisterCertificateCommand));
            }
        }

        ///<summary>
        /// Command pro zrušení registrace certifikátu
        /// </summary>
        public RelayCommand<CertificateInfoViewModel> UnregisterCertificateCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(UnregisterCertificateCommand));
            }
        }

        /// <summary>
        /// Command pro export certifikátu
        /// </summary>
        public RelayCommand<CertificateInfoViewModel> ExportCertificateToFileCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged(nameof(ExportCertificateToFileCommand));
            }
        }

        /// <summary>
        /// Command pro smazání certifikátu
        /// </summary>
        public RelayCommand<CertificateInfoViewModel> DeleteCertificateCommand
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                // Asks for confirmation, then refreshes the tree even when the delete fails, and
                // confirms success only for a completed delete.
                field = value;
                RaisePropertyChanged(nameof(DeleteCertificateCommand));
            }
        }

        #endregion

        /// <summary>
        /// Zobrazí busy indikátor
        /// </summary>
        /// <param name="message">Zpráva</param>
        /// <param name="isCancellable">Zda je operace stornovatelná</param>
        /// <returns>Nový instance BusyIndicator</returns>
        public IBusyIndicator ShowBusyIndicator(string message = null, bool isCancellable = false)
        {
            // Returns a disposable indicator that callers wrap in using, so its lifetime spans
            // exactly the awaited work; this instance is handed to it as its IBusyAware owner.
            var busy = new BusyIndicator(this);
            // A null or blank message leaves the indicator's own default text in place.
            if (!string.IsNullOrWhiteSpace(message))
            {
                busy.Message = message;
            }
            // Only ever switches cancellation on; a non-cancellable request leaves the indicator's
            // default setting untouched.
            if (isCancellable)
            {
                busy.IsCancellable = true;
            }
            return busy;
        }

        /// <summary>
        /// Provede cinnost okna Okamzite po zobrazeni 
        /// </summary>
        public async Task RunAsync()
        {
            // Resolved here, not in the constructor; PerformIssueResolve dereferences it, so
            // RunAsync has to run before RefreshCommand or IssueListCommand can reach issue
            // resolution.
            IssueResolveService = ServiceLocator.Instance.Resolve<IIssueResolveService>();

            // Feature flags are read before the first refresh so the can-execute checks and the
            // issue-list decision below see the configured values.
            SetStandardOrExtendedView();
            SetRootCertificatesSupport();
            SetAdminKeySupport();
            SetDefaultContainerActionsSupport();
            SetSendDiagnosticSupport();
            SetTroubleshootingSupport();

            // With troubleshooting supported, the issue list is shown at once while the tree is
            // still loading.
            if (IsTroubleshootingSupported)
            {
                NavigationService.ShowContentView<IssueListView>(new NavigationContext(), true);
            }

            // Nacteni informaci o kartach pri startu dle konfigurace aplikace
            var isAutoReadEnabled = IsAutoReadOnStartupEnabled();
            // One flag decides both card reading and cancelling. Example: with auto-read off, only
            // readers are listed, the state stays Refreshing unless a reader carries a
            // ReadCardException (then CompletedWithErrors), and the user cannot cancel.
            await RefreshTree(isAutoReadEnabled, null, isAutoReadEnabled).ConfigureAwait(true);
            // Runs after the tree exists because, when no issue list is shown, it selects the
            // first supported card from CardReaders.
            await PerformIssueResolve().ConfigureAwait(true);
        }

        private void SetStandardOrExtendedView()
        {
            // Nastaveni dle konfigurace aplikace
            var isExtendedAsDefault = featureService.IsEnabled<ExtendedViewAsDefault>();
            // Initialize has already chosen the standard view; this switches to extended when that
            // is configured as the default.
            IsStandardView = !isExtendedAsDefault;
        }

        private void SetRootCertificatesSupport()
        {
            IsRootCertificateSupported = featureService.IsEnabled<RootCertificatesSupported>();
        }

        private void SetAdminKeySupport()
        {
            IsAdminKeySupported = featureService.IsEnabled<AllowAdminKey>();
        }

        private void SetDefaultContainerActionsSupport()
        {
            IsDefaultContainerSupported = featureService.IsEnabled<DefaultContainerActions>();
        }

        private void SetSendDiagnosticSupport()
        {
            IsSendDiagnosticsSupported = featureService.IsEnabled<AllowSendDiagnostics>();
        }

        private void SetTroubleshootingSupport()
        {
            // Must be set before RunAsync tests IsTroubleshootingSupported right after these
            // calls.
            IsTroubleshootingSupported = featureService.IsEnabled<AllowTroubleshooting>();
        }

        /// <summary>
        /// Metoda provede refresh stromu ci uloziste.
        /// </summary>
        /// <param name="readCardInfo">
        /// If true, ctecky a informace o kartach jsou nacteny z PC/SC
        /// </param>
        /// <param name="navigationId">Navigační ID pro kterou se má znovu načítat informace z karty</param>
        /// <param name="isCancellable">
        /// Zda může uživatel přerušit operaci pro obnovu (true) nebo ne
        /// </param>
        public async Task RefreshTree(bool readCardInfo, string navigationId = null, bool isCancellable = false)
        {
            // The whole refresh runs under one busy indicator; using disposes it on every path,
            // including after the catches below absorb an exception. Only failures inside the try
            // are caught, so a throw while building the indicator reaches the caller.
            using (var busy = ShowBusyIndicator(localizationService.GetLocalizedText("ProgressIndicator_ReadingCardInfo"), isCancellable))
            {
                try
                {
                    // Marked as refreshing at the start of each pass, so the state describes the
                    // current attempt rather than the previous one.
                    TreeRefreshState = TreeRefreshState.Refreshing;

                    // When the indicator exposes no token source, reading cannot be interrupted.
                    var token = busy.CancellationTokenSource?.Token ?? CancellationToken.None;
                    // Copied to an array once; the same reader view model instances are filled
                    // with card data below and then published as CardReaders.
                    var readers = (await GetReaderInfoAsync(token).ConfigureAwait(true)).ToArray();

                    // With readCardInfo false only the readers are listed and no card is read; the
                    // state then stays Refreshing unless a reader already carries an error.
                    if (readCardInfo)
                    {

                        // All readers are read concurrently and the await waits for all of them;
                        // if a read fails or is cancelled, its exception surfaces here and the
                        // catches below run before the new readers are published.
                        await Task.WhenAll(readers.Select(reader => RefreshCardInfoAsync(reader, token))).ConfigureAwait(true);

                        // Completed is set only after every card read has finished without an
                        // exception.
                        TreeRefreshState = TreeRefreshState.Completed;
                    }

                    // Published after the reads so bindings receive the filled tree in a single
                    // change.
                    CardReaders = readers;

                    // Overrides Completed when at least one reader failed. Example: three readers,
                    // one with a ReadCardException, gives CompletedWithErrors while the other two
                    // still show their cards.
                    if (readers.Any(r => r.ReadCardException != null))
                    {
                        TreeRefreshState = TreeRefreshState.CompletedWithErrors;
                    }

                    // Nastaveni na dany element stromu
                    if (!string.IsNullOrEmpty(navigationId))
                    {
                        // Searches the freshly read readers; an id that no longer matches any
                        // node, such as a deleted object, leaves the current selection as it is.
                        var navigationItem = FindItemByNavigationId(readers, navigationId);
                        if (navigationItem != null)
                        {
                            // Setting the property also dispatches navigation to the node's detail
                            // view.
                            TreeSelectedItem = navigationItem;
                        }
                    }
                }
                catch (TaskCanceledException ex)
                {
                    // A cancelled read keeps whatever CardReaders held before, since the new
                    // readers were not published yet.
                    TreeRefreshState = TreeRefreshState.Canceled;
                    RaiseCanExecuteChanged();
                    var message = $"Stornování operace: {ex.Message}";
                    Logger.Debug(message, ex);
                }
                catch (OperationCanceledException ex)
                {
                    // TaskCanceledException derives from OperationCanceledException, so it has to
                    // be caught first; both cases are handled the same way.
                    TreeRefreshState = TreeRefreshState.Canceled;
                    RaiseCanExecuteChanged();
                    var message = $"Stornování operace: {ex.Message}";
                    Logger.Debug(message, ex);
                }
                catch (Win32ExceptionEx ex)
                {
                    // A PC/SC failure empties the tree and marks a critical error; the exception
                    // is logged, not rethrown, so callers learn the outcome only through
                    // TreeRefreshState and CardReaders.
                    CardReaders = null;

                    TreeRefreshState = TreeRefreshState.CriticalError;
                    RaiseCanExecuteChanged();
                    var messageException = $"Načtení karet skončilo chybou v systému PC/SC: {ex.Message}";
                    Logger.Error(messageException, ex);
                }
                catch (Exception ex)
                {
                    // Any other failure gets the same treatment as the PC/SC case, with a general
                    // message in the log.
                    CardReaders = null;

                    TreeRefreshState = TreeRefreshState.CriticalError;
                    RaiseCanExecuteChanged();
                    var messageException = $"Načtení karet skončilo obecnou chybou: {ex.Message}";
                    Logger.Error(messageException, ex);
                }
            }
        }

        /// <summary>
        /// Refreshes with card reading on and without cancelling, then reselects the given card by
        /// its navigation id.
        /// </summary>
        private async Task RefreshTree(CardInfoViewModel card)
        {
            // vyhledam kartu a nastavim ji jako aktualni v navigaci
            var navigationId = navigationIdGeneratorService.GetCardInfoId(card.CardInfo);
            await RefreshTree(readCardInfo: true, navigationId: navigationId).ConfigureAwait(true);
        }

        /// <summary>
        /// Metoda provede obnovu vlastnosti karty.
        /// </summary>
        public async Task RefreshProperties(CardInfoViewModel viewModel)
        {
            // The service call is synchronous, so it runs on the thread pool; ConfigureAwait(true)
            // brings the continuation back to the UI context.
            await Task.Run(() => cardReaderService.RefreshProperties(viewModel)).ConfigureAwait(true);
        }

        /// <summary>
        /// Metoda provede inicializaci komponent a nastaveni commandu.
        /// </summary>
        private void Initialize()
        {
            // BusyIndicator delay
            BusyIndicatorDelay = TimeSpan.FromMilliseconds(Constants.DefaultBusyIndicatorDelayMilliseconds);
            // The busy title and window title come from the localization service, which is why the
            // constructor assigns it before calling Initialize.
            BusyTitle = localizationService.GetLocalizedText("ProgressIndicator_DefaultMessage");
            // The title comes from the skin's resource dictionary (Application_Title).
            WindowTitle = localizationService.GetLocalizedText("Application_Title");

            // Zakladni commandy
            ExitAppCommand = new RelayCommand(() =>
            {
                // QueryCloseApp decides whether to close and CloseApp runs only on its consent;
                // the command is disabled while an operation is busy.
                if (ApplicationManager.QueryCloseApp())
                {
                    ApplicationManager.CloseApp(true);
                }
            }, () => !IsBusy);

            CancelBusyOperationCommand = new RelayCommand(() =>
             {
                // Cancelling signals the token handed to the running operation; with no source set
                // this does nothing.
                CancellationTokenSource?.Cancel();
             },
            () => IsBusyCancelButtonVisible);
            // Most menu commands here share the rule of being enabled only when not busy; the
            // view-switch pair also checks the current view.
            RefreshCommand = new RelayCommand(RefreshReadersCards, CanRefreshReadersCards);
            AboutCommand = new RelayCommand(ShowAboutApplicationView, CanShowAboutApplicationView);
            UserGuideCommand = new RelayCommand(OpenUserGuide, CanOpenUserGuide);
            SwitchToStandardViewCommand = new RelayCommand(SwitchToStandardView, CanSwitchToStandardView);
            SwitchToExtendedViewCommand = new RelayCommand(SwitchToExtendedView, CanSwitchToExtendedView);
            DiagnosticListCommand = new RelayCommand(ShowDiagnosticListView, CanShowDiagnosticListView);
            SaveDiagnosticCommand = new RelayCommand(SaveDiagnostics, CanSaveDiagnostics);
            IssueListCommand = new RelayCommand(ShowIssueListView, CanShowIssueListView);
            ShowUserPreferencesCommand = new RelayCommand(ShowUserPreferences, CanShowUserPreferences);
            ShowAnswerCalculatorCommand = new RelayCommand(ShowAnswerCalculator, CanShowAnswerCalculator);

            // Its predicate always returns true, so this command stays enabled even while busy.
            ShowInformationCommand = new RelayCommand<object>(
                // Commands to be executed
                (args) =>
                {
                    dialogBoxService.Show(MainWindow, "Test only - to be implemented ASAP... :)", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                },
                // Predicate to check whether the commands can be executed
                (args) => true
            );

            // Executes only for the node that is already selected, which redisplays its detail
            // view; the TreeSelectedItem setter alone would ignore a repeated click on the same
            // node.
            SetSelectedItemCommand = new RelayCommand<INavigationTreeViewModel>(
                // Commands to be executed
                (item) =>
                {
                    // A null argument is ignored; the predicate also disables the command for
                    // null.
                    if (item == null)
                    {
                        return;
                    }
                    // Navigace se provede jen pro aktualne vybranou polozku stromu
                    if (treeSelectedItem != item)
                    {
                        return;
                    }
                    treeSelectedItem = item;
                    // Calls navigation directly, bypassing the setter's equality check that would
                    // otherwise suppress it.
                    NavigateToSelectedItem(item);
                },
                // Predicate to check whether the commands can be executed
                (item) => !IsBusy && item != null);

            // Regitrace commandu
            RegisterCommand("ExitAppCommand", () => ExitAppCommand);
            // Each registration stores a getter rather than the instance, so a lookup by name
            // returns the command currently held by the property; names match the property names.
            RegisterCommand("CancelBusyOperationCommand", () => CancelBusyOperationCommand);
            RegisterCommand("RefreshCommand", () => RefreshCommand);
            RegisterCommand("AboutCommand", () => AboutCommand);
            RegisterCommand("UserGuideCommand", () => UserGuideCommand);
            RegisterCommand("SwitchToStandardViewCommand", () => SwitchToStandardViewCommand);
            RegisterCommand("SwitchToExtendedViewCommand", () => SwitchToExtendedViewCommand);
            RegisterCommand("DiagnosticListCommand", () => DiagnosticListCommand);
            RegisterCommand("SaveDiagnosticCommand", () => SaveDiagnosticCommand);
            RegisterCommand("IssueListCommand", () => IssueListCommand);
            RegisterCommand("ShowUserPreferencesCommand", () => ShowUserPreferencesCommand);
            RegisterCommand("ShowAnswerCalculatorCommand", () => ShowAnswerCalculatorCommand);
            RegisterCommand("ShowInformationCommand", () => ShowInformationCommand);
            RegisterCommand("SetSelectedItemCommand", () => SetSelectedItemCommand);

            // Karta
            CreateCardCommands();

            // PIN Objekty
            CreatePinObjectCommands();

            // Klice
            CreateKeyCommands();

            // Certifikaty
            CreateCertificateCommands();

            // Root certifikaty
            CreateCaCertificateCommands();

            // The field is still null here, so the setter returns early and no navigation is
            // attempted.
            TreeSelectedItem = null;
            // Starts in standard view; RunAsync switches to extended when that feature is
            // configured as the default.
            IsStandardView = true;
            // These assignments come before the PropertyChanged subscription below, so none of the
            // constructor's property changes triggers a can-execute re-query.
            IsTreeViewEnabled = true;

            // Notify commands that their status has changed
            PropertyChanged += (o, e) =>
                RaiseCanExecuteChanged();
        }

        private bool CanOpenUserGuide()
        {
            // Disabled while busy, like most menu commands.
            return !IsBusy;
        }

        /// <summary>
        /// Metoda zobrazí aplikaci pro prohlížení dokumentů v PDF 
        /// </summary>
        private void OpenUserGuide()
        {
            // aktualne zvoleny jazyk v OS
            var language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

            // cesta k pdf dokumentu podle aktualně zvoleného jazyka v OS
            var pdfPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $@"UserGuides\Card-Manager-User-Guide_{language.ToUpper()}.pdf");
            // Example: with an English UI culture the path is
            // UserGuides\Card-Manager-User-Guide_EN.pdf under the application base directory; no
            // other language is tried as a fallback.
            try
            {
                // zkontroluje, že soubor existuje 
                if (!File.Exists(pdfPath))
                {
                    // A missing file is logged and reported together with its path, then the
                    // method returns without launching anything.
                    Logger.Error("User guide document not found at: " + pdfPath);
                    dialogBoxService.ShowError(this.MainWindow, string.Format(localizationService.GetLocalizedText("Messages_Error_UserGuideNotFound"), pdfPath));
                    return;
                }

                // zobrazí PDF soubor v aplikaci, která se normálně používá pro prohlížení souborů tohoto typu
                Process.Start(new ProcessStartInfo(pdfPath)
                {
                    UseShellExecute = true
                });

                // Reached once the shell has been asked to open the file; the viewer itself runs
                // outside this process.
                Logger.Info($@"Zobrazení uživatelské příručky ze souboru {pdfPath} úspěšně dokončeno");
            }
            catch (Exception ex)
            {
                // Any failure to launch the viewer is logged and reported in a dialog instead of
                // escaping the command.
                Logger.Error("Chyba při zobrazení souboru " + (pdfPath ?? String.Empty) + ": " + ex.Message, ex);
                dialogBoxService.ShowError(this.MainWindow, string.Format(localizationService.GetLocalizedText("MainWindowView_OpenUserGuideError", pdfPath ?? String.Empty, ex.Message)));
            }
        }

        private bool CanSaveDiagnostics()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Command handler declared async void: an exception escaping it would be rethrown on the
        /// UI synchronization context, so the outer catch logs whatever the inner steps let
        /// through.
        /// </summary>
        private async void SaveDiagnostics()
        {
            try
            {
                // The indicator covers both reading and saving and is not cancellable; the read
                // receives CancellationToken.None.
                using (ShowBusyIndicator(localizationService.GetLocalizedText("ProgressIndicator_CollectingDiagnosticInfo")))
                {
                    var textContent = await DiagnosticsService.ReadDiagnosticsTextAsync(CancellationToken.None)
                        .ConfigureAwait(true);
                    await SaveDiagnosticTextToFileAsync(textContent).ConfigureAwait(true);
                }
                           
            }
            catch (Exception ex)
            {
                Logger.Error("SaveDiagnostics() error !", ex);
            }
        }

        private async Task SaveDiagnosticTextToFileAsync(string textContent)
        {
            try
            {
                // Returns the path of the written file, which is placed into the confirmation
                // message.
                var file = await DiagnosticsService.ExportToTextFileAsync(textContent, Constants.DefaultUiExportDiagnosticFileName)
                    .ConfigureAwait(true);

                var message = string.Format(localizationService.GetLocalizedText("Messages_Info_DiagnosticsSaved"), file);
                Logger.Debug(message);
                dialogBoxService.Show(MainWindow, message, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (UserCancelledOperationException ex)
            {
                // A cancelled save arrives either as UserCancelledOperationException or as a
                // CardException with reason UserCanceled; both end quietly.
                Logger.Debug("Uživatel stornoval uložení diagnostických dat do souboru.", ex);
            }
            catch (CardException ex) when (ex.Reason == CardExceptionReason.UserCanceled)
            {
                // user likely cancel saving to file: NOOP
            }
            catch (CardException ex)
            {
                // The exception filter above passes CardExceptions with other reasons down to this
                // catch, which reports them with the localized failure text.
                DiagnosticsService.HandleException(MainWindow, localizationService.GetLocalizedText("Messages_Error_DiagnosticsSaveFailed"), ex, MessageBoxImage.Error);
            }
            catch (Win32Exception ex)
            {
                DiagnosticsService.HandleException(MainWindow, localizationService.GetLocalizedText("Messages_Error_DiagnosticsSaveFailed"), ex, MessageBoxImage.Error);
            }
            catch (ApplicationException ex)
            {
                // ApplicationException is reported with its own message and no localized prefix.
                DiagnosticsService.HandleException(MainWindow, ex, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                // Anything else is reported with the localized failure text and the service's
                // default icon.
                DiagnosticsService.HandleException(MainWindow, localizationService.GetLocalizedText("Messages_Error_DiagnosticsSaveFailed"), ex);                
            }
        }

        private bool CanUseCards()
        {
            // Null CardReaders, as after a failed refresh, counts as no usable cards.
            if (CardReaders == null)
            {
                return false;
            }

            foreach (var reader in CardReaders)
            {
                // True as soon as any reader has at least one child node. Example: two readers
                // with empty child lists give false.
                if (reader.Children != null && reader.Children.Any())
                {
                    return true;
                }
            }
            return false;
        }

        private bool CanShowDiagnosticListView()
        {
            return !IsBusy;
        }

        private async void ShowDiagnosticListView()
        {
            try
            {
                // Without any card in the tree, a refresh with card reading runs first so the
                // diagnostics list has card data; the list opens afterwards even if that refresh
                // failed, since RefreshTree does not rethrow.
                if (!CanUseCards())
                {
                    await RefreshTree(true).ConfigureAwait(true);
                }
                NavigationService.ShowContentView<DiagnosticListView>(new NavigationContext(), true);
            }
            catch (Exception ex)
            {
                Logger.Warn("ShowDiagnosticListView error!", ex);
            }
        }

        private bool CanShowIssueListView()
        {
            return !IsBusy;
        }

        private async void ShowIssueListView()
        {
            try
            {
                // forceShow makes PerformIssueResolve display the list even with no issues, though
                // still only while troubleshooting is supported; otherwise it selects the first
                // supported card.
                await PerformIssueResolve(forceShow: true).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                Logger.Warn("ShowIssueListView error!", ex);
            }
        }

        private bool CanShowUserPreferences()
        {
            return !IsBusy;
        }

        private bool CanShowAnswerCalculator()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Zobrazi <see cref="UserPreferencesView" />
        /// </summary>
        private void ShowUserPreferences()
        {
            // Opened as a dialog, unlike the detail and list views that replace the content area.
            NavigationService.ShowDialog<UserPreferencesView>(new NavigationContext(), true);
        }

        /// <summary>
        /// Zobrazi <see cref="AnswerCalculatorView" />
        /// </summary>
        private void ShowAnswerCalculator()
        {
            // Also opened as a dialog through the navigation service.
            NavigationService.ShowDialog<AnswerCalculatorView>(new NavigationContext(), true);
        }
        #region Commandy karty

        /// <summary>
        /// Creates the card-level commands, each pairing a handler that fixes one PinType with its
        /// matching check, then registers them under their property names.
        /// </summary>
        private void CreateCardCommands()
        {
            // Pro command handler
            ChangePinCommand = new RelayCommand<CardInfoViewModel>(ChangePin, CanChangePin);
            ChangeQPinCommand = new RelayCommand<CardInfoViewModel>(ChangeQPin, CanChangeQPin);
            ChangePukCommand = new RelayCommand<CardInfoViewModel>(ChangePuk, CanChangePuk);
            ChangeIokCommand = new RelayCommand<CardInfoViewModel>(ChangeIok, CanChangeIok);
            ChangeDokCommand = new RelayCommand<CardInfoViewModel>(ChangeDok, CanChangeDok);
            ChangeAdminKeyCommand = new RelayCommand<CardInfoViewModel>(ChangeAdminKey, CanChangeAdminKey);
            UnblockPinCommand = new RelayCommand<CardInfoViewModel>(UnblockPin, CanUnblockPin);
            UnblockQPinCommand = new RelayCommand<CardInfoViewModel>(UnblockQPin, CanUnblockQPin);
            UnblockIokCommand = new RelayCommand<CardInfoViewModel>(UnblockIok, CanUnblockIok);
            UnblockPukCommand = new RelayCommand<CardInfoViewModel>(UnblockPuk, CanUnblockPuk);
            InitializePinCommand = new RelayCommand<CardInfoViewModel>(InitializePin, CanInitializePin);
            InitializePukCommand = new RelayCommand<CardInfoViewModel>(InitializePuk, CanInitializePuk);
            InitializeQPinCommand = new RelayCommand<CardInfoViewModel>(InitializeQPin, CanInitializeQPin);
            RemoteUnblockPinCommand = new RelayCommand<CardInfoViewModel>(RemoteUnblockPin, CanRemoteUnblockPin);
            RemoteUnblockPukCommand = new RelayCommand<CardInfoViewModel>(RemoteUnblockPuk, CanRemoteUnblockPuk);
            // The import handlers take INavigationTreeViewModel; delegate contravariance lets them
            // serve a CardInfoViewModel parameter, and they cast back to CardInfoViewModel inside.
            ImportKeyFromFileCommand = new RelayCommand<CardInfoViewModel>(ImportKeyFromFile, CanImportKeyFromFile);

            RegisterCommand("ChangePinCommand", () => ChangePinCommand);
            RegisterCommand("ChangeQPinCommand", () => ChangeQPinCommand);
            RegisterCommand("ChangePukCommand", () => ChangePukCommand);
            RegisterCommand("ChangeIokCommand", () => ChangeIokCommand);
            RegisterCommand("ChangeDokCommand", () => ChangeDokCommand);
            RegisterCommand("ChangeAdminKeyCommand", () => ChangeAdminKeyCommand);
            RegisterCommand("UnblockPinCommand", () => UnblockPinCommand);
            RegisterCommand("UnblockQPinCommand", () => UnblockQPinCommand);
            RegisterCommand("UnblockIokCommand", () => UnblockIokCommand);
            RegisterCommand("UnblockPukCommand", () => UnblockPukCommand);
            RegisterCommand("InitializePinCommand", () => InitializePinCommand);
            RegisterCommand("InitializePukCommand", () => InitializePukCommand);
            RegisterCommand("InitializeQPinCommand", () => InitializeQPinCommand);
            RegisterCommand("RemoteUnblockPinCommand", () => RemoteUnblockPinCommand);
            RegisterCommand("RemoteUnblockPukCommand", () => RemoteUnblockPukCommand);
            RegisterCommand("ImportKeyFromFileCommand", () => ImportKeyFromFileCommand);
        }

        private bool CanRemoteUnblockPinObject(INavigationTreeViewModel args)
        {
            // Only PIN nodes qualify; the node's own PinInfo is used, so no lookup by PinType is
            // needed.
            var viewModel = args as PinInfoViewModel;
            if (viewModel == null)
            {
                return false;
            }
            return CanRemoteUnblockPinObject(viewModel.CardInfo, viewModel.PinInfo);
        }

        public bool CanRemoteUnblockPinObject(CardInfo cardInfo, PinType pinType)
        {
            // A null card gives false before any PIN lookup is attempted.
            if (cardInfo == null)
            {
                return false;
            }
            // Finds the card's PIN object of this type and defers to the PinInfo overload.
            var pinInfo = PinActionsService.GetPinObjectInfo(cardInfo, pinType);
            return CanRemoteUnblockPinObject(cardInfo, pinInfo);
        }

        public bool CanRemoteUnblockPinObject(CardInfo cardInfo, PinInfo pinInfo)
        {
            if (cardInfo == null)
            {
                return false;
            }
            // Requires the idle state and the consent of PinActionsService for this card and PIN.
            return !IsBusy && PinActionsService.CanRemoteUnblockPinObject(cardInfo, pinInfo);
        }

        private void RemoteUnblockPinObject(INavigationTreeViewModel args)
        {
            // A node of any other type is ignored without a message.
            var viewModel = args as PinInfoViewModel;
            if (viewModel == null)
            {
                return;
            }
            var cardInfoViewModel = viewModel.Card;
            var pinInfo = viewModel.PinInfo;
            // Hands the owning card view model and the node's PinInfo to the navigation service,
            // which runs the remote-unblock flow.
            NavigationService.NavigateRemoteUnblockPinObject(cardInfoViewModel, pinInfo);
        }

        /// <summary>
        /// Vraci zda se ma zpristupnit ikona pro import klice
        /// U UI part, kde je card atribut k dispozici a muzeme se dotazat
        /// </summary>
        private bool CanImportKeyFromFile(INavigationTreeViewModel args)
        {
            var cardInfoViewModel = args as CardInfoViewModel;
            if (cardInfoViewModel == null)
            {
                return false;
            }

            // Enabled when idle and when the card actions service allows a key import for this
            // reader and card.
            return !IsBusy && CardActionsService.CanImportKey(cardInfoViewModel.ReaderInfo, cardInfoViewModel.CardInfo);
        }

        /// <summary>
        /// Pokusi se provest import klice ze souboru .pfx
        /// </summary>
        private async void ImportKeyFromFile(INavigationTreeViewModel args)
        {
            var cardInfoViewModel = args as CardInfoViewModel;
            if (cardInfoViewModel == null)
            {
                return;
            }
            var card = cardInfoViewModel.CardInfo;
            var readerInfo = cardInfoViewModel.ReaderInfo;

            var cardActionsService = CardActionsService;

            // Initialised so the name is defined even if choosing the file throws.
            var fileName = string.Empty;

            try
            {
                // A cancelled file choice is expected as UserCancelledOperationException, which
                // the first catch logs at debug level only.
                fileName = cardActionsService.SelectFileNameForKeyImport();

                // DoImportKeyFromFile handles its own import errors; the catches here deal with
                // the file selection and anything that still escapes.
                await DoImportKeyFromFile(readerInfo, card, fileName).ConfigureAwait(true);
            }
            catch (UserCancelledOperationException ex)
            {
                Logger.Debug("Uživatel stornoval výběr souboru pro import klíče", ex);
            }
            catch (IOException ex)
            {
                // IOException means the chosen file could not be read; the localized message is
                // logged and shown.
                var message = localizationService.GetLocalizedText("Messages_Error_KeyImportReadFailed");
                Logger.Error(message, ex);
                dialogBoxService.ShowError(MainWindow, message);
            }
            catch (Exception ex)
            {
                var message = localizationService.GetLocalizedText("Messages_Error_KeyImportFailed");
                cardActionsService.HandleException(message, ex);
            }
        }

        private async Task DoImportCaCertificateFromFile(ReaderInfo readerInfo, CardInfo cardInfo, string fileName)
        {
            var cardActionsService = CardActionsService;
            // First throws when the card has no PIN of type Pin; this line is outside the try, so
            // that exception reaches the caller's catch-all.
            var pinInfo = cardInfo.Pins.First(p => p.Type == PinType.Pin);
            try
            {
                // Loads the certificate from the chosen file; a file that cannot be read as a
                // certificate throws here and ends in one of the catches below.
                var certificate = new X509Certificate2(fileName);
                // A certificate that is not self-signed needs explicit consent; the question
                // defaults to No.
                if (!certificate.IsSelfSigned())
                {
                    var answer = dialogBoxService.Show(MainWindow, localizationService.GetLocalizedText("MainWindowView_ImportCert_NotSelfSigned"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                    if (answer == MessageBoxResult.No)
                    {
                        // Declining becomes the cancellation exception, which the first catch only
                        // logs.
                        throw new UserCancelledOperationException("Uživatel stornoval import kořenového certifikátu, který nemá příznaky kořenového certifikátu");
                    }
                }

                // dle podpory pinpadu
                var isPinpadSupported = cardInfo.IsPinpadSupported ?? false;
                // Stays null when a pinpad collects the PIN; a null IsPinpadSupported counts as no
                // pinpad.
                SecureString pinPassword = null;
                if (!isPinpadSupported)
                {
                    // The PIN is prompted for before the busy indicator appears.
                    pinPassword = cardActionsService.GetPinPassword(pinInfo);
                }

                using (ShowBusyIndicator(StringResources.ProgressIndicator_KeyImport))
                {
                    // The import returns the stored CA certificate info, from which the navigation
                    // id for reselecting it is built.
                    var importedCertificateInfo = await cardActionsService.ImportCaCertificateFromFileAsync(readerInfo, cardInfo, fileName, pinPassword).ConfigureAwait(true);
                    var certId = navigationIdGeneratorService.GetCaCertificateId(importedCertificateInfo, cardInfo);
                    // Rereads the cards so the new certificate appears and then selects it, still
                    // under the busy indicator.
                    await RefreshTree(true, certId).ConfigureAwait(true);
                }

                // The success dialog appears after the indicator has been disposed.
                var message = localizationService.GetLocalizedText("Messages_Info_CertificateImportSuccess");
                Logger.Debug(message);
                dialogBoxService.Show(MainWindow, message, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (UserCancelledOperationException ex)
            {
                Logger.Debug(ex.Message);
            }
            catch (IOException ioException)
            {
                var message = localizationService.GetLocalizedText("Messages_Error_CertificateImport_InvalidFormat");
                Logger.Error(message, ioException);
                dialogBoxService.ShowError(MainWindow, message);
            }
            catch (CardException cardEx)
            {
                // A card-level cancellation ends quietly; other reasons get the localized import
                // failure message.
                if (cardEx.Reason == CardExceptionReason.UserCanceled)
                {
                    Logger.Debug("Uživatel stornoval import kořenového certifikátu");
                    return;
                }
                cardActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateImportFailed"), cardEx, MessageBoxImage.Error);
            }
            catch (Win32Exception w32Exception)
            {
                // Win32 failures go to the service's key-import error handler.
                cardActionsService.HandleImportKeyFromFileException(w32Exception);
            }
            catch (ApplicationException ex)
            {
                cardActionsService.HandleException(ex, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                var message = localizationService.GetLocalizedText("Messages_Error_CertificateImportFailed");
                cardActionsService.HandleException(message, ex);
            }
        }

        private async Task DoDeleteCaCertificate(ReaderInfo readerInfo, CardInfo cardInfo, CaCertificateInfo certificateInfo)
        {
            var cardActionsService = CardActionsService;
            var certificateActionService = CertificateActionsService;

            // First requires a PIN of type Pin on the card; this runs before the try, so a card
            // without one throws to the caller.
            var pinInfo = cardInfo.Pins.First(p => p.Type == PinType.Pin);

            try
            {

                // dle podpory pinpadu
                var isPinpadSupported = cardInfo.IsPinpadSupported ?? false;
                SecureString pinPassword = null;

                // As in the import, no password is asked when a pinpad is present.
                if (!isPinpadSupported)
                {
                    pinPassword = cardActionsService.GetPinPassword(pinInfo);
                }

                using (ShowBusyIndicator(StringResources.ProgressIndicator_CertificateDelete))
                {
                    // Deletes, then refreshes with the id of the removed certificate; when that
                    // node no longer exists after the refresh, the current selection stays.
                    await certificateActionService.DeleteCaCertificateAsync(readerInfo, certificateInfo, pinInfo, pinPassword).ConfigureAwait(true);
                    var certId = navigationIdGeneratorService.GetCaCertificateId(certificateInfo, cardInfo);
                    await RefreshTree(true, certId).ConfigureAwait(true);
                }
                string message = localizationService.GetLocalizedText("Messages_Info_CertificateDelete");
                Logger.Debug(message);
                dialogBoxService.Show(MainWindow, message, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (UserCancelledOperationException ex)
            {
                Logger.Debug(ex.Message);
            }
            catch (IOException ioException)
            {
                var message = localizationService.GetLocalizedText("Messages_Error_CertificateDelete");
                Logger.Error(message, ioException);
                dialogBoxService.ShowError(MainWindow, message);
            }
            catch (CardException cardEx)
            {
                // A card-level cancellation ends quietly; other card errors get the localized
                // delete failure text.
                if (cardEx.Reason == CardExceptionReason.UserCanceled)
                {
                    Logger.Debug("Uživatel stornoval import kořenového certifikátu");
                    return;
                }
                cardActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateDelete"), cardEx, MessageBoxImage.Error);
            }
            catch (Win32Exception w32Exception)
            {
                cardActionsService.HandleException("CA Certificate Delete", w32Exception, MessageBoxImage.Error);
            }
            catch (ApplicationException ex)
            {
                cardActionsService.HandleException(ex, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                string message = localizationService.GetLocalizedText("Messages_Error_CertificateImportFailed");
                cardActionsService.HandleException(message, ex);
            }
        }

        private async Task DoImportKeyFromFile(ReaderInfo readerInfo, CardInfo cardInfo, string fileName)
        {
            var cardActionsService = CardActionsService;
            try
            {
                // Asked before the busy indicator appears; a null password is passed on unchanged.
                var pfxPassword = cardActionsService.GetPfxPassword(); // Muze byt null
                using (ShowBusyIndicator(StringResources.ProgressIndicator_KeyImport))
                {
                    // Returns the key info of the imported key, used to build its navigation id
                    // for reselection.
                    var importedKeyInfo = await cardActionsService.ImportKeyFromFile(readerInfo, cardInfo, fileName, pfxPassword).ConfigureAwait(true);
                    var keyId = navigationIdGeneratorService.GetKeyInfoId(importedKeyInfo, cardInfo);
                    await RefreshTree(true, keyId).ConfigureAwait(true);
                }

                var message = localizationService.GetLocalizedText("Messages_Info_KeyImportSuccess");
                Logger.Debug(message);
                dialogBoxService.Show(MainWindow, message, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (UserCancelledOperationException ex)
            {
                Logger.Debug(ex.Message);
            }
            catch (IOException ex)
            {
                var message = localizationService.GetLocalizedText("Messages_Error_KeyImportReadFailed");
                Logger.Error(message, ex);
                dialogBoxService.ShowError(MainWindow, message);
            }
            catch (CardException ex)
            {
                if (ex.Reason == CardExceptionReason.UserCanceled)
                {
                    Logger.Debug("Uživatel stornoval import klíče");
                    return;
                }

                // Wrong password: the user may retry, default Yes, and Yes calls this method again
                // so the password is asked anew. Example: two wrong attempts and a correct one
                // nest three calls; the innermost shows the success message and the outer two
                // return.
                if (ex.Reason == CardExceptionReason.KeyImportInvalidPassword)
                {
                    var message = localizationService.GetLocalizedText("Messages_Question_KeyImport_InvalidPassword");
                    var answer = dialogBoxService.Show(MainWindow, message, MessageBoxButton.YesNo, MessageBoxImage.Error, MessageBoxResult.Yes);
                    if (answer == MessageBoxResult.Yes)
                    {
                        await DoImportKeyFromFile(readerInfo, cardInfo, fileName).ConfigureAwait(true);
                    }
                    return;
                }
                
                // Unusable key data is reported with the invalid-format message.
                if (ex.Reason == CardExceptionReason.KeyImportInvalidData)
                {
                    cardActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateImport_InvalidFormat"), ex, MessageBoxImage.Error);
                    return;
                }

                // Any other card reason uses the general key import failure text.
                cardActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_KeyImportFailed"), ex, MessageBoxImage.Error);
            }
            catch (Win32Exception w32Exception)
            {
                cardActionsService.HandleImportKeyFromFileException(w32Exception);
            }
            catch (ApplicationException ex)
            {
                cardActionsService.HandleException(ex, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                var message = localizationService.GetLocalizedText("Messages_Error_KeyImportFailed");
                cardActionsService.HandleException(message, ex);
            }
        }

        // Lze zmenit PIN?
        private bool CanChangePin(CardInfoViewModel context)
        {
            // Card-level checks pass the card of the context; a null context passes a null card,
            // and the outcome is then decided by PinActionsService.
            return CanChangePin(context?.CardInfo, PinType.Pin);
        }

        // Lze zmenit QPIN?
        private bool CanChangeQPin(CardInfoViewModel context)
        {
            return CanChangePin(context?.CardInfo, PinType.QPin);
        }

        // Lze zmenit PUK?
        private bool CanChangePuk(CardInfoViewModel context)
        {
            return CanChangePin(context?.CardInfo, PinType.Puk);
        }

        // Lze zmenit DOK?
        private bool CanChangeDok(CardInfoViewModel context)
        {
            return CanChangePin(context?.CardInfo, PinType.Dok);
        }

        // Lze zmenit IOK?
        private bool CanChangeIok(CardInfoViewModel context)
        {
            return CanChangePin(context?.CardInfo, PinType.Iok);
        }

        // Lze zmenit AdminKey?
        private bool CanChangeAdminKey(CardInfoViewModel context)
        {
            return CanChangePin(context?.CardInfo, PinType.AdminKey);
        }

        // Pokusi se zmenit PIN
        private void ChangePin(CardInfoViewModel context)
        {
            // The change handlers differ only in the PinType they hand to NavigateChangePinObject.
            NavigateChangePinObject(context, PinType.Pin);
        }

        // Pokusi se zmenit QPIN
        private void ChangeQPin(CardInfoViewModel context)
        {
            NavigateChangePinObject(context, PinType.QPin);
        }

        // Pokusi se zmenit PUK
        private void ChangePuk(CardInfoViewModel context)
        {
            NavigateChangePinObject(context, PinType.Puk);
        }

        // Pokusi se zmenit DOK
        private void ChangeDok(CardInfoViewModel context)
        {
            NavigateChangePinObject(context, PinType.Dok);
        }

        // Pokusi se zmenit IOK
        private void ChangeIok(CardInfoViewModel context)
        {
            NavigateChangePinObject(context, PinType.Iok);
        }

        // Pokusi se zmenit AdminKey
        private void ChangeAdminKey(CardInfoViewModel context)
        {
            NavigateChangePinObject(context, PinType.AdminKey);
        }

        /// <summary>
        /// Selects the PIN node first so the tree shows the object being changed, then starts the
        /// change flow for the card and PIN type.
        /// </summary>
        private void NavigateChangePinObject(CardInfoViewModel context, PinType pinType)
        {
            SelectPinInfo(context, pinType);
            NavigationService.NavigateChangePin(context, pinType);
        }

        // Najde a nastavi PinInfo pro kterou se ma provest operace unblock, change PIN ...
        private void SelectPinInfo(CardInfoViewModel context, PinType pinType)
        {
            // Precondition: context is not null, since it is dereferenced directly.
            var cardInfo = context.CardInfo;
            var pinInfo = PinActionsService.GetPinObjectInfo(cardInfo, pinType);
            // The PIN object found by type is turned into its tree id by the generator.
            var navigationId = navigationIdGeneratorService.GetPinInfoId(pinInfo, cardInfo);
            // Without an id there is nothing to select, so the tree selection is left alone.
            if (string.IsNullOrEmpty(navigationId))
            {
                return;
            }

            // Searches the published CardReaders; a node that is not found leaves the selection
            // unchanged.
            var item = FindItemByNavigationId(navigationId);
            if (item != null)
            {
                // Assigning the property also dispatches the PIN detail view.
                TreeSelectedItem = item;
            }
        }

        private bool CanInitializePinObject(CardInfo cardInfo, PinType pinType)
        {
            // Looks up the PIN object by type and defers to the PinInfo overload.
            var pinInfo = PinActionsService.GetPinObjectInfo(cardInfo, pinType);
            return CanInitializePinObject(cardInfo, pinInfo);
        }

        private bool CanInitializePinObject(CardInfo cardInfo, PinInfo pinInfo)
        {
            // Idle state plus the consent of PinActionsService for this card and PIN.
            return !IsBusy && PinActionsService.CanInitializePinObject(cardInfo, pinInfo);
        }

        /// <summary>
        /// Resolves the PIN object by type before asking the PinInfo overload.
        /// </summary>
        public bool CanChangePin(CardInfo cardInfo, PinType pinType)
        {
            var pinInfo = PinActionsService.GetPinObjectInfo(cardInfo, pinType);
            return CanChangePin(cardInfo, pinInfo);
        }

        public bool CanChangePin(CardInfo cardInfo, PinInfo pinInfo)
        {
            // Same rule as the other PIN checks: not busy and allowed by PinActionsService.
            return !IsBusy && PinActionsService.CanChangePinObject(cardInfo, pinInfo);
        }

        private bool CanUnblockPin(CardInfoViewModel context)
        {
            // The unblock checks follow the pattern of the change checks, each with its own
            // PinType.
            return CanUnblockPin(context?.CardInfo, PinType.Pin);
        }

        private bool CanUnblockQPin(CardInfoViewModel context)
        {
            return CanUnblockPin(context?.CardInfo, PinType.QPin);
        }

        private bool CanUnblockIok(CardInfoViewModel context)
        {
            return CanUnblockPin(context?.CardInfo, PinType.Iok);
        }

        private bool CanUnblockPuk(CardInfoViewModel context)
        {
            return CanUnblockPin(context?.CardInfo, PinType.Puk);
        }

        private bool CanInitializePin(CardInfoViewModel context)
        {
            // Initialize checks exist for PIN, PUK and QPIN only.
            return CanInitializePinObject(context?.CardInfo, PinType.Pin);
        }

        private bool CanInitializePuk(CardInfoViewModel context)
        {
            return CanInitializePinObject(context?.CardInfo, PinType.Puk);
        }

        private bool CanInitializeQPin(CardInfoViewModel context)
        {
            return CanInitializePinObject(context?.CardInfo, PinType.QPin);
        }

        public bool CanUnblockPin(CardInfo cardInfo, PinType pinType)
        {
            // Resolves the PIN object by type before asking the PinInfo overload.
            var pinInfo = PinActionsService.GetPinObjectInfo(cardInfo, pinType);
            return CanUnblockPin(cardInfo, pinInfo);
        }

        public bool CanUnblockPin(CardInfo cardInfo, PinInfo pinInfo)
        {
            return !IsBusy && PinActionsService.CanUnblockPinObject(cardInfo, pinInfo);
        }

        // Lze odblokovat PIN na dalkovou vzdalenost?
        public bool CanRemoteUnblockPin(CardInfoViewModel context)
        {
            // Remote unblock is offered for PIN and PUK; both use the PinType overload, which
            // returns false for a null card.
            return CanRemoteUnblockPinObject(context?.CardInfo, PinType.Pin);
        }

        // Lze odblokovat PUK na dalkovou vzdalenost?
        public bool CanRemoteUnblockPuk(CardInfoViewModel context)
        {
            return CanRemoteUnblockPinObject(context?.CardInfo, PinType.Puk);
        }

        private void NavigateUnblockPinObject(CardInfoViewModel context, PinType pinType)
        {
            // Same order as the change flow: select the PIN node, then start the unblock flow.
            SelectPinInfo(context, pinType);
            NavigationService.NavigateUnblockPin(context, pinType);
        }

        // Pokusi se odblokovat PIN
        private void UnblockPin(CardInfoViewModel context)
        {
            NavigateUnblockPinObject(context, PinType.Pin);
        }

        // Pokusi se odblokovat QPIN
        private void UnblockQPin(CardInfoViewModel context)
        {
            NavigateUnblockPinObject(context, PinType.QPin);
        }

        // Pokusi se odblokovat IOK
        private void UnblockIok(CardInfoViewModel context)
        {
            NavigateUnblockPinObject(context, PinType.Iok);
        }

        // Pokusi se odblokovat PUK
        private void UnblockPuk(CardInfoViewModel context)
        {
            NavigateUnblockPinObject(context, PinType.Puk);
        }

        private void InitializePin(CardInfoViewModel context)
        {
            NavigateInitializePinObject(context, PinType.Pin);
        }

        private void InitializePuk(CardInfoViewModel context)
        {
            NavigateInitializePinObject(context, PinType.Puk);
        }

        private void InitializeQPin(CardInfoViewModel context)
        {
            NavigateInitializePinObject(context, PinType.QPin);
        }

        // Pokusi se odblokovat PIN na dalkovou vzdalenost
        private void RemoteUnblockPin(CardInfoViewModel context)
        {
            NavigateRemoteUnblockPinObject(context, PinType.Pin);
        }

        // Pokusi se odblokovat PUK na dalkovou vzdalenost
        private void RemoteUnblockPuk(CardInfoViewModel context)
        {
            NavigateRemoteUnblockPinObject(context, PinType.Puk);
        }

        private void NavigateInitializePinObject(CardInfoViewModel context, PinType pinType)
        {
            // Select-then-navigate, like the change and unblock helpers.
            SelectPinInfo(context, pinType);
            NavigationService.NavigateInitializePin(context, pinType);
        }

        private void NavigateRemoteUnblockPinObject(CardInfoViewModel context, PinType pinType)
        {
            SelectPinInfo(context, pinType);
            // Calls the PinType overload of NavigateRemoteUnblockPinObject, while the node-level
            // handler uses the PinInfo overload.
            NavigationService.NavigateRemoteUnblockPinObject(context, pinType);
        }

        #endregion Commandy karty

        #region Commandy PIN

        private void CreatePinObjectCommands()
        {
            // Node-level PIN commands; each handler and check expects a PinInfoViewModel and works
            // with its own card and PinInfo.
            ChangePinObjectCommand = new RelayCommand<INavigationTreeViewModel>(ChangePinObject, CanChangePinObject);
            UnblockPinObjectCommand = new RelayCommand<INavigationTreeViewModel>(UnblockPinObject, CanUnblockPinObject);
            // The delegate type picks the CanInitializePinObject overload that takes a tree node;
            // the same selection happens for CanRemoteUnblockPinObject below.
            InitializePinObjectCommand = new RelayCommand<INavigationTreeViewModel>(InitializePinObject, CanInitializePinObject);
            RemoteUnblockPinObjectCommand = new RelayCommand<INavigationTreeViewModel>(RemoteUnblockPinObject, CanRemoteUnblockPinObject);

            RegisterCommand("ChangePinObjectCommand", () => ChangePinObjectCommand);
            RegisterCommand("UnblockPinObjectCommand", () => UnblockPinObjectCommand);
            RegisterCommand("InitializePinObjectCommand", () => InitializePinObjectCommand);
            RegisterCommand("RemoteUnblockPinObjectCommand", () => RemoteUnblockPinObjectCommand);
        }

        private bool CanInitializePinObject(INavigationTreeViewModel args)
        {
            var viewModel = args as PinInfoViewModel;
            if (viewModel == null)
            {
                return false;
            }

            var cardInfo = viewModel.CardInfo;
            var pinInfo = viewModel.PinInfo;
            // The same rule as the PinInfo overload of CanInitializePinObject, applied to the
            // node's own card and PIN.
            return !IsBusy && PinActionsService.CanInitializePinObject(cardInfo, pinInfo);
        }

        private void InitializePinObject(INavigationTreeViewModel args)
        {
            var viewModel = args as PinInfoViewModel;
            if (viewModel == null)
            {
                return;
            }
            var cardInfoViewModel = viewModel.Card;
            var pinInfo = viewModel.PinInfo;
            // Hands the node's card view model and PinInfo to the initialize flow.
            NavigationService.NavigateInitializePin(cardInfoViewModel, pinInfo);
        }


        private bool CanUnblockPinObject(INavigationTreeViewModel args)
        {
            var viewModel = args as PinInfoViewModel;
            if (viewModel == null)
            {
                return false;
            }
            var cardInfo = viewModel.CardInfo;
            var pinInfo = viewModel.PinInfo;
            // Idle state plus the service's consent to unblock this PIN object.
            return !IsBusy && PinActionsService.CanUnblockPinObject(cardInfo, pinInfo);
        }

        private void UnblockPinObject(INavigationTreeViewModel args)
        {
            var viewModel = args as PinInfoViewModel;
            if (viewModel == null)
            {
                return;
            }
            var cardInfoViewModel = viewModel.Card;
            var pinInfo = viewModel.PinInfo;
            NavigationService.NavigateUnblockPin(cardInfoViewModel, pinInfo);
        }

        private bool CanChangePinObject(INavigationTreeViewModel args)
        {
            var viewModel = args as PinInfoViewModel;
            if (viewModel == null)
            {
                return false;
            }
            var cardInfo = viewModel.CardInfo;
            var pinInfo = viewModel.PinInfo;
            // Goes through CanChangePin, which adds the IsBusy check.
            return CanChangePin(cardInfo, pinInfo);
        }

        private void ChangePinObject(INavigationTreeViewModel args)
        {
            var viewModel = args as PinInfoViewModel;
            if (viewModel == null)
            {
                return;
            }
            var cardInfoViewModel = viewModel.Card;
            var pinInfo = viewModel.PinInfo;
            NavigationService.NavigateChangePin(cardInfoViewModel, pinInfo);
        }
        #endregion Commandy PIN

        #region Command Klicu

        private void CreateKeyCommands()
        {
            // Key commands bound to KeyInfoViewModel nodes; each check returns false for other
            // node types.
            TestKeyCommand = new RelayCommand<INavigationTreeViewModel>(TestKey, CanTestKey);
            ImportCertificateFromFileCommand = new RelayCommand<INavigationTreeViewModel>(ImportCertificateFromFile, CanImportCertificateFromFile);
            DeleteKeyCommand = new RelayCommand<INavigationTreeViewModel>(DeleteKey, CanDeleteKey);
            ExportPublicKeyToFileCommand = new RelayCommand<INavigationTreeViewModel>(ExportPublicKeyToFile, CanExportPublicKeyToFile);
            ShowCertificateFromKeyCommand = new RelayCommand<INavigationTreeViewModel>(ShowCertificateFromKey, CanShowCertificateFromKey);
            ImportCertificateFromWindowsCommand = new RelayCommand<INavigationTreeViewModel>(ImportCertificateFromWindows, CanImportCertificateFromWindows);
            SetDefaultContainerCommand = new RelayCommand<INavigationTreeViewModel>(SetDefaultContainer, CanSetDefaultContainer);
            UnsetDefaultContainerCommand = new RelayCommand<INavigationTreeViewModel>(UnsetDefaultContainer, CanUnsetDefaultContainer);

            RegisterCommand("TestKeyCommand", () => TestKeyCommand);
            RegisterCommand("ImportCertificateFromFileCommand", () => ImportCertificateFromFileCommand);
            RegisterCommand("DeleteKeyCommand", () => DeleteKeyCommand);
            RegisterCommand("ExportPublicKeyToFileCommand", () => ExportPublicKeyToFileCommand);
            RegisterCommand("ShowCertificateFromKeyCommand", () => ShowCertificateFromKeyCommand);
            RegisterCommand("ImportCertificateFromWindowsCommand", () => ImportCertificateFromWindowsCommand);
            RegisterCommand("SetDefaultContainerCommand", () => SetDefaultContainerCommand);
            RegisterCommand("UnsetDefaultContainerCommand", () => UnsetDefaultContainerCommand);
        }

        private bool CanTestKey(INavigationTreeViewModel args)
        {
            var keyInfoViewModel = args as KeyInfoViewModel;
            if (keyInfoViewModel == null)
            {
                return false;
            }

            var keyInfo = keyInfoViewModel.KeyInfo;
            // Idle state plus the key actions service's consent to test this key.
            return !IsBusy && KeyActionsService.CanTestKey(keyInfo);
        }

        private async void TestKey(INavigationTreeViewModel args)
        {
            var keyInfoViewModel = args as KeyInfoViewModel;
            if (keyInfoViewModel == null)
            {
                return;
            }

            var readerInfo = keyInfoViewModel.ReaderInfo;
            var cardInfo = keyInfoViewModel.CardInfo;
            var keyInfo = keyInfoViewModel.KeyInfo;

            var keyActionsService = KeyActionsService;
            try
            {
                // The test runs under a busy indicator that cannot be cancelled.
                using (ShowBusyIndicator(localizationService.GetLocalizedText("ProgressIndicator_KeyTest")))
                {
                    // Perform test operation
                    await keyActionsService.TestKeyAsync(readerInfo, keyInfo).ConfigureAwait(true);
                }

                // A null key info yields an empty name in the message.
                var message = string.Format(localizationService.GetLocalizedText("Messages_Info_KeyTestSuccess"), keyInfo?.Name);
                Logger.Debug(message);
                dialogBoxService.Show(MainWindow, message, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (UserCancelledOperationException ex)
            {
                Logger.Debug(ex.Message);
            }
            catch (CardException ex)
            {
                // A card-level cancellation ends quietly; other reasons are reported with the key
                // name.
                if (ex.Reason == CardExceptionReason.UserCanceled)
                {
                    Logger.Debug("Uživatel stornoval test klíče");
                    return;
                }
                keyActionsService.HandleException(MainWindow, string.Format(localizationService.GetLocalizedText("Messages_Error_KeyTestFailed"), keyInfo?.Name), ex, MessageBoxImage.Error);
            }
            catch (Win32Exception w32Exception)
            {
                // A Win32 failure is reported, then the cards are reread and the key reselected so
                // its updated state shows; the ApplicationException path below does not refresh,
                // while the catch-all does.
                keyActionsService.HandleException(MainWindow, string.Format(localizationService.GetLocalizedText("Messages_Error_KeyTestFailed"), keyInfo?.Name), w32Exception, MessageBoxImage.Error);

                // Aktualizuju key info ;)
                var keyId = navigationIdGeneratorService.GetKeyInfoId(keyInfo, cardInfo);
                // Awaiting inside a catch block requires C# 6 or later.
                await RefreshTree(true, keyId).ConfigureAwait(true);
            }
            catch (ApplicationException ex)
            {
                keyActionsService.HandleException(MainWindow, ex, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                keyActionsService.HandleException(MainWindow, string.Format(localizationService.GetLocalizedText("Messages_Error_KeyTestFailed"), keyInfo?.Name), ex);
                // Aktualizuju key info ;)
                var keyId = navigationIdGeneratorService.GetKeyInfoId(keyInfo, cardInfo);
                await RefreshTree(true, keyId).ConfigureAwait(true);
            }
        }

        private bool CanImportCertificateFromFile(INavigationTreeViewModel args)
        {
            var keyInfoViewModel = args as KeyInfoViewModel;
            if (keyInfoViewModel == null)
            {
                return false;
            }

            var readerInfo = keyInfoViewModel.ReaderInfo;
            var keyInfo = keyInfoViewModel.KeyInfo;

            // Idle state plus the certificate service's consent for this reader and key.
            return !IsBusy && CertificateActionsService.CanImportCertificateFromFile(readerInfo, keyInfo);
        }

        private async void ImportCertificateFromFile(INavigationTreeViewModel args)
        {
            var keyInfoViewModel = args as KeyInfoViewModel;
            if (keyInfoViewModel == null)
            {
                return;
            }

            var readerInfo = keyInfoViewModel.ReaderInfo;
            var keyInfo = keyInfoViewModel.KeyInfo;
            var cardInfo = keyInfoViewModel.CardInfo;

            var certificateActionsService = CertificateActionsService;
            try
            {
                // The file is chosen before the busy indicator appears, so the file dialog is not
                // covered by it.
                var fileName = certificateActionsService.SelectFileNameForCertificateImport();

                // Nastane "dlouhá doba pro dokončení operace" .... informujme o ní uživatele
                using (ShowBusyIndicator(localizationService.GetLocalizedText("ProgressIndicator_CertificateImport")))
                {
                    await certificateActionsService.ImportCertificateFromFileAsync(readerInfo, keyInfo, fileName).ConfigureAwait(true);

                    // Certifikat, navigace na vytvoreny certifikat, jinak navigace na container 
                    if (keyInfo?.Certificate != null)
                    {
                        var id = navigationIdGeneratorService.GetCertificateInfoId(keyInfo.Certificate, keyInfo, cardInfo);
                        await RefreshTree(true, id).ConfigureAwait(true);
                    }
                    else
                    {
                        var id = navigationIdGeneratorService.GetKeyInfoId(keyInfo, cardInfo);
                        await RefreshTree(true, id).ConfigureAwait(true);
                    }
                }

                var message = localizationService.GetLocalizedText("Messages_Info_CertificateImportSuccess");
                Logger.Debug(message);
                dialogBoxService.Show(MainWindow, message, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (UserCancelledOperationException ex)
            {
                Logger.Debug("Uživatel stornoval výběr souboru pro import", ex);
            }
            catch (CardException cardException)
            {
                // Card and Win32 errors go to the service's import-specific handlers.
                certificateActionsService.HandleImportCertificateFromFileException(cardException);
            }
            catch (Win32Exception win32Exception)
            {
                certificateActionsService.HandleImportCertificateFromFileException(win32Exception);
            }
            catch (ApplicationException ex)
            {
                certificateActionsService.HandleException(ex, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                var message = localizationService.GetLocalizedText("Messages_Error_CertificateImportFailed");
                certificateActionsService.HandleException(message, ex);
            }
        }

        private bool CanDeleteKey(INavigationTreeViewModel args)
        {
            var keyInfoViewModel = args as KeyInfoViewModel;
            if (keyInfoViewModel == null)
            {
                return false;
            }

            var keyInfo = keyInfoViewModel.KeyInfo;
            // Deleting a key is allowed only in the extended view.
            return !IsBusy && !IsStandardView && KeyActionsService.CanDeleteKey(keyInfo);
        }

        private async void DeleteKey(INavigationTreeViewModel args)

        {
            var keyInfoViewModel = args as KeyInfoViewModel;
            if (keyInfoViewModel == null)
            {
                return;
            }

            var readerInfo = keyInfoViewModel.ReaderInfo;
            var cardInfo = keyInfoViewModel.CardInfo;
            var keyInfo = keyInfoViewModel.KeyInfo;

            var keyActionsService = KeyActionsService;

            try
            {
                // Question
                var answer = dialogBoxService.Show(MainWindow, localizationService.GetLocalizedText("Messages_Question_KeyDelete"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                // Anything other than an explicit Yes aborts without touching the card.
                if (answer != MessageBoxResult.Yes)
                {
                    return;
                }

                // The inner try handles errors of the delete itself; the outer catch covers the
                // question dialog and anything thrown by the inner handlers.
                try
                {
                    using (ShowBusyIndicator(localizationService.GetLocalizedText("ProgressIndicator_KeyDelete")))
                    {
                        await keyActionsService.DeleteKeyAsync(readerInfo, keyInfo).ConfigureAwait(true);
                        // Refreshes without a target id because the deleted key has no node any
                        // more.
                        await RefreshTree(true).ConfigureAwait(true);
                    }

                    // Navigace - musime navigovat na ulozenou info karty
                    NavigateToCard(cardInfo);
                }
                catch (UserCancelledOperationException ex)
                {
                    Logger.Debug(ex.Message);
                }
                catch (CardException ex)
                {
                    if (ex.Reason == CardExceptionReason.UserCanceled)
                    {
                        Logger.Debug("Uživatel stornoval smazání klíče");
                        return;
                    }
                    keyActionsService.HandleException(MainWindow, localizationService.GetLocalizedText("Messages_Error_KeyDeleteFailed"), ex, MessageBoxImage.Error);
                }
                catch (Win32Exception w32Exception)
                {
                    keyActionsService.HandleException(MainWindow, localizationService.GetLocalizedText("Messages_Error_KeyDeleteFailed"), w32Exception, MessageBoxImage.Error);
                }
                catch (Exception ex)
                {
                    keyActionsService.HandleException(MainWindow, localizationService.GetLocalizedText("Messages_Error_KeyDeleteFailed"), ex);
                }
            }
            catch (Exception ex)
            {
                keyActionsService.HandleException(MainWindow, localizationService.GetLocalizedText("Messages_Error_KeyDeleteGeneralError"), ex);
            }
        }

        /// <summary>
        /// Selects the card node after a refresh; when the card is not found, the selection stays
        /// unchanged.
        /// </summary>
        private void NavigateToCard(CardInfo cardInfo)
        {
            var navigationId = navigationIdGeneratorService.GetCardInfoId(cardInfo);
            var item = FindItemByNavigationId(navigationId);
            if (item != null)
            {
                TreeSelectedItem = item;
            }
        }

        private bool CanExportPublicKeyToFile(INavigationTreeViewModel args)
        {
            var keyInfoViewModel = args as KeyInfoViewModel;
            if (keyInfoViewModel == null)
            {
                return false;
            }

            var keyInfo = keyInfoViewModel.KeyInfo;
            // Exporting a public key is allowed only in the extended view.
            return !IsBusy && !IsStandardView && KeyActionsService.CanExportPublicKeyToFile(keyInfo);
        }

        private async void ExportPublicKeyToFile(INavigationTreeViewModel args)
        {
            var keyInfoViewModel = args as KeyInfoViewModel;
            if (keyInfoViewModel == null)
            {
                return;
            }

            var readerInfo = keyInfoViewModel.ReaderInfo;
            var keyInfo = keyInfoViewModel.KeyInfo;

            // Unlike most actions here, the export runs without a busy indicator.
            var keyActionsService = KeyActionsService;
            try
            {
                // Uložení klíče probíhá asynchronně, GUI zde nechceme zamykat :)
                var fileName = await KeyActionsService.ExportPublicKeyToFileAsync(readerInfo, keyInfo).ConfigureAwait(true);
                var message = string.Format(localizationService.GetLocalizedText("Messages_Info_PublicKeySaved"), fileName);
                Logger.Debug(message);
                dialogBoxService.Show(MainWindow, message, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (UserCancelledOperationException ex)
            {
                Logger.Debug("Uživatel stornoval uložení veřejného klíče do souboru", ex);
            }
            catch (CardException cardException)
            {
                // A cancellation via CardException returns quietly; other card errors are logged
                // and shown with the generic export failure message.
                if (cardException.Reason == CardExceptionReason.UserCanceled)
                {
                    return;
                }
                Logger.Error($"Chyba při exportu veřejného klíče: {cardException.Message}", cardException);
                dialogBoxService.ShowError(MainWindow, localizationService.GetLocalizedText("Messages_Error_PublicKeyExportFailed"));
            }
            catch (Win32Exception win32Exception)
            {
                Logger.Error($"Chyba při exportu veřejného klíče: {win32Exception.Message}", win32Exception);
                dialogBoxService.ShowError(MainWindow, localizationService.GetLocalizedText("Messages_Error_PublicKeyExportFailed"));
            }
            catch (ApplicationException ex)
            {
                // ApplicationException is reported through the key actions service with its own
                // message.
                keyActionsService.HandleException(MainWindow, ex, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                Logger.Error($"Chyba při exportu veřejného klíče: {ex.Message}", ex);
                dialogBoxService.ShowError(MainWindow, localizationService.GetLocalizedText("Messages_Error_PublicKeyExportFailed"));
            }
        }

        private bool CanShowCertificateFromKey(INavigationTreeViewModel args)
        {
            var keyInfoViewModel = args as KeyInfoViewModel;
            if (keyInfoViewModel == null)
            {
                return false;
            }

            // Only the first certificate of the key is considered; it is null when the key has
            // none, and the service decides what null means.
            var certificateInfo = keyInfoViewModel.Certificates?.FirstOrDefault()?.CertificateInfo;
            return !IsBusy && CertificateActionsService.CanShowCertificate(certificateInfo);
        }

        private void ShowCertificateFromKey(INavigationTreeViewModel args)
        {
            var keyInfoViewModel = args as KeyInfoViewModel;
            if (keyInfoViewModel == null)
            {
                return;
            }

            var certificateInfo = keyInfoViewModel.Certificates?.FirstOrDefault()?.CertificateInfo;
            // Shows the same first certificate that the check above examined.
            CertificateActionsService.ShowCertificate(certificateInfo);
        }

        private bool CanImportCertificateFromWindows(INavigationTreeViewModel args)
        {
            var keyInfoViewModel = args as KeyInfoViewModel;
            if (keyInfoViewModel == null)
            {
                return false;
            }

            var readerInfo = keyInfoViewModel.ReaderInfo;
            var certificateInfo = keyInfoViewModel.Certificates?.FirstOrDefault()?.CertificateInfo;

            // Idle state plus the service's consent for this reader and the key's first
            // certificate.
            return !IsBusy && CertificateActionsService.CanImportCertificateFromWindows(readerInfo, certificateInfo);
        }

        private async void ImportCertificateFromWindows(INavigationTreeViewModel args)
        {
            var keyInfoViewModel = args as KeyInfoViewModel;
            if (keyInfoViewModel == null)
            {
                return;
            }

            var readerInfo = keyInfoViewModel.ReaderInfo;
            var keyInfo = keyInfoViewModel.KeyInfo;
            var cardInfo = keyInfoViewModel.CardInfo;
            // The certificate to import is the key node's first certificate.
            var certificateInfo = keyInfoViewModel.Certificates?.FirstOrDefault()?.CertificateInfo;

            var certificateActionsService = CertificateActionsService;
            try
            {
                // Nastane "dlouhá doba pro dokončení operace" .... informujme o ní uživatele
                using (ShowBusyIndicator(localizationService.GetLocalizedText("ProgressIndicator_CertificateImport")))
                {
                    // Imports, then refreshes and selects the certificate node, all while the
                    // indicator is shown.
                    await certificateActionsService.ImportCertificateFromWindowsAsync(readerInfo, certificateInfo).ConfigureAwait(true);
                    var id = navigationIdGeneratorService.GetCertificateInfoId(certificateInfo, keyInfo, cardInfo);
                    await RefreshTree(true, id).ConfigureAwait(true);
                }

                // The success dialog follows after the indicator has been disposed.
                ShowSuccess(localizationService.GetLocalizedText("Messages_Info_CertificateImportSuccess"));
            }
            catch (CardException ex)
            {
                if (ex.Reason == CardExceptionReason.UserCanceled)
                {
                    return;
                }
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateImportFailed"), ex, MessageBoxImage.Error);
            }
            catch (Win32Exception ex)
            {
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateImportFailed"), ex, MessageBoxImage.Error);
            }
            catch (ApplicationException ex)
            {
                certificateActionsService.HandleException(ex, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateImportFailed"), ex);
            }
        }

        private bool CanSetDefaultContainer(INavigationTreeViewModel args)
        {
            var keyInfoViewModel = args as KeyInfoViewModel;
            if (keyInfoViewModel == null)
            {
                return false;
            }

            var keyInfo = keyInfoViewModel.KeyInfo;
            // Four conditions: not busy, extended view, the DefaultContainerActions feature and
            // the key actions service's consent.
            return !IsBusy && !IsStandardView && IsDefaultContainerSupported && KeyActionsService.CanSetDefaultContainer(keyInfo);
        }

        private async void SetDefaultContainer(INavigationTreeViewModel args)
        {
            var keyInfoViewModel = args as KeyInfoViewModel;
            if (keyInfoViewModel == null)
            {
                return;
            }

            var readerInfo = keyInfoViewModel.ReaderInfo;
            var keyInfo = keyInfoViewModel.KeyInfo;
            var cardInfo = keyInfoViewModel.CardInfo;

            // FirstOrDefault, so a card without a PIN of type Pin gives null here, and that null
            // is passed on to the prompt and the operation.
            var pinInfo = cardInfo.Pins.FirstOrDefault(p => p.Type == PinType.Pin); //PIN 

            var keyActionsService = KeyActionsService;
            try
            {
                // Pokud je podporován pinpad, tak heslo PIN se nevyžaduje
                var isPinpadSupported = cardInfo.IsPinpadSupported ?? false;
                SecureString pinPassword = null;

                // With a pinpad the PIN is entered on the device and no password is asked here.
                if (!isPinpadSupported)
                {
                    // Asked before the busy indicator and before card presence is checked.
                    pinPassword = KeyActionsService.GetPinPassword(pinInfo);
                }

                // Nastane "dlouhá doba pro dokončení operace" .... informujme o ní uživatele
                using (ShowBusyIndicator(localizationService.GetLocalizedText("ProgressIndicator_SetKeyDefault")))
                {
                    //Před vlastní operací ještě ověříme stav karty
                    var isCardPresent = await cardReaderService
                       .GetIsCardPresentAsync(cardInfo, CancellationToken.None).ConfigureAwait(true);

                    // Card presence is checked first so a removed card gets its own message rather
                    // than a generic operation failure.
                    if (!isCardPresent)
                    {
                        // Carries the card's serial number; caught below, where the tree is
                        // reread.
                        throw new CardNotPresentException(cardInfo?.SerialNumber);
                    }

                    // Receives the PinInfo and the password, which is null when a pinpad is used.
                    await keyActionsService.SetDefaultContainerAsync(readerInfo, keyInfo, pinInfo, pinPassword).ConfigureAwait(true);

                    var id = navigationIdGeneratorService.GetKeyInfoId(keyInfo, cardInfo);
                    // Reselects the key so its changed default state is visible.
                    await RefreshTree(true, id).ConfigureAwait(true);
                }

                // The success message names the key and appears after the indicator has been
                // disposed.
                dialogBoxService.Show(MainWindow, string.Format(localizationService.GetLocalizedText("Messages_Info_SetKeyDefaultSuccess"), keyInfo.Name), MessageBoxButton.OK, MessageBoxImage.Information);
                pinPassword = null;

            }
            catch (UserCancelledOperationException ex)
            {
                Logger.Debug(ex.Message);
            }
            catch (CardNotPresentException ex)
            {
                // After the error, RefreshReadersCards rereads the tree; it is async void, so this
                // handler does not wait for it.
                keyActionsService.HandleException(MainWindow, localizationService.GetLocalizedText("Messages_Error_SetKeyDefaultFailed_CardNotPresent"), ex, MessageBoxImage.Error);
                // obnovime strom
                RefreshReadersCards();
            }
            catch (PinNotVerifiedException ex)
            {
                // A blocked PIN with a known associated PIN leads to that PIN node so the user can
                // deal with it there; any other verification failure leads back to the key node.
                if (ex.VerifyPinResult?.Status == CardAuthStatus.Blocked && keyInfo?.AssociatedPin != null)
                {
                    // zablokován PIN
                    keyActionsService.HandleException(MainWindow, string.Format(localizationService.GetLocalizedText("Messages_Error_SetKeyDefaultFailed_PinBlocked", ex?.VerifyPinResult?.PinType)), ex, MessageBoxImage.Error);
                    //pro přesměrování na PIN
                    var navigationIdPin = navigationIdGeneratorService.GetPinInfoId(keyInfo.AssociatedPin, cardInfo);
                    await RefreshTree(true, navigationIdPin).ConfigureAwait(true);
                    return;
                }

                keyActionsService.HandleException(MainWindow, string.Format(localizationService.GetLocalizedText("Messages_Error_SetKeyDefaultFailed_PinNotValid", ex?.VerifyPinResult?.PinType)), ex, MessageBoxImage.Error);
                //pro přesměrování na key
                var navigationIdKey = navigationIdGeneratorService.GetKeyInfoId(keyInfo, cardInfo);
                await RefreshTree(true, navigationIdKey).ConfigureAwait(true);                
            }
            catch (CardException ex)
            {
               if (ex.Reason == CardExceptionReason.UserCanceled)
                {
                    Logger.Debug("Uživatel stornoval nastavení výchozího klíče");
                    return;
                }

               // Failure message with a localized suffix; a user cancellation above ends quietly
               // instead.
               keyActionsService.HandleException(MainWindow, localizationService.GetLocalizedText("Messages_Error_SetKeyDefaultFailed"), localizationService.GetLocalizedText("Messages_Error_SetKeyDefaultFailed_Suffix"), ex, MessageBoxImage.Error);
            }
            catch (Win32Exception ex)
            {
                keyActionsService.HandleException(MainWindow, localizationService.GetLocalizedText("Messages_Error_SetKeyDefaultFailed"), localizationService.GetLocalizedText("Messages_Error_SetKeyDefaultFailed_Suffix"), ex, MessageBoxImage.Error);
            }
            catch (ApplicationException ex)
            {
                keyActionsService.HandleException(MainWindow, localizationService.GetLocalizedText("Messages_Error_SetKeyDefaultFailed"), localizationService.GetLocalizedText("Messages_Error_SetKeyDefaultFailed_Suffix"), ex);
            }
            catch (Exception ex)
            {
                keyActionsService.HandleException(MainWindow, localizationService.GetLocalizedText("Messages_Error_SetKeyDefaultFailed"), localizationService.GetLocalizedText("Messages_Error_SetKeyDefaultFailed_Suffix"), ex);
            }
        }

        private bool CanUnsetDefaultContainer(INavigationTreeViewModel args)
        {
            var keyInfoViewModel = args as KeyInfoViewModel;
            if (keyInfoViewModel == null)
            {
                return false;
            }

            var keyInfo = keyInfoViewModel.KeyInfo;
            // Same four conditions as setting the default container.
            return !IsBusy && !IsStandardView && IsDefaultContainerSupported && KeyActionsService.CanUnsetDefaultContainer(keyInfo);
        }

        private async void UnsetDefaultContainer(INavigationTreeViewModel args)
        {
            var keyInfoViewModel = args as KeyInfoViewModel;
            if (keyInfoViewModel == null)
            {
                return;
            }

            var readerInfo = keyInfoViewModel.ReaderInfo;
            var keyInfo = keyInfoViewModel.KeyInfo;
            var cardInfo = keyInfoViewModel.CardInfo;

            // As in SetDefaultContainer, null when the card has no PIN of type Pin.
            var pinInfo = cardInfo.Pins.FirstOrDefault(p => p.Type == PinType.Pin); //PIN 

            var keyActionsService = KeyActionsService;
            try
            {
                // Pokud je podporován pinpad, tak heslo PIN se nevyžaduje
                var isPinpadSupported = cardInfo.IsPinpadSupported ?? false;
                SecureString pinPassword = null;

                if (!isPinpadSupported)
                {
                    pinPassword = KeyActionsService.GetPinPassword(pinInfo);
                }

                // Nastane "dlouhá doba pro dokončení operace" .... informujme o ní uživatele
                using (ShowBusyIndicator(localizationService.GetLocalizedText("ProgressIndicator_UnsetKeyDefault")))
                {
                    //Před vlastní operací ještě ověříme stav karty
                    var isCardPresent = await cardReaderService
                       .GetIsCardPresentAsync(cardInfo, CancellationToken.None).ConfigureAwait(true);

                    // Card presence is checked inside the indicator before the change is written.
                    if (!isCardPresent)
                    {
                        throw new CardNotPresentException(cardInfo?.SerialNumber);
                    }

                    await keyActionsService.UnsetDefaultContainerAsync(readerInfo, keyInfo, pinInfo, pinPassword).ConfigureAwait(true);
                    var id = navigationIdGeneratorService.GetKeyInfoId(keyInfo, cardInfo);
                    await RefreshTree(true, id).ConfigureAwait(true);
                }

                // The success message names the card's serial number rather than the key.
                dialogBoxService.Show(MainWindow, string.Format(localizationService.GetLocalizedText("Messages_Info_UnsetKeyDefaultSuccess"), cardInfo.SerialNumber), MessageBoxButton.OK, MessageBoxImage.Information);
                pinPassword = null;
            }
            catch (UserCancelledOperationException ex)
            {
                Logger.Debug(ex.Message);
            }
            catch (CardNotPresentException ex)
            {
                // Same recovery as SetDefaultContainer: report, then reread the tree without
                // waiting.
                keyActionsService.HandleException(MainWindow, localizationService.GetLocalizedText("Messages_Error_UnsetKeyDefaultFailed_CardNotPresent"), ex, MessageBoxImage.Error);
                // obnovime strom
                RefreshReadersCards();
            }
            catch (PinNotVerifiedException ex)
            {
                // A blocked PIN leads to the PIN node, other verification failures back to the key
                // node.
                if (ex.VerifyPinResult?.Status == CardAuthStatus.Blocked && keyInfo?.AssociatedPin != null)
                {
                    // zablokován PIN
                    keyActionsService.HandleException(MainWindow, string.Format(localizationService.GetLocalizedText("Messages_Error_UnsetKeyDefaultFailed_PinBlocked", ex?.VerifyPinResult?.PinType)), ex, MessageBoxImage.Error);

                    //pro přesměrování na PIN
                    var navigationIdPin = navigationIdGeneratorService.GetPinInfoId(keyInfo.AssociatedPin, cardInfo);
                    await RefreshTree(true, navigationIdPin).ConfigureAwait(true);
                    return;
                }

                keyActionsService.HandleException(MainWindow, string.Format(localizationService.GetLocalizedText("Messages_Error_UnsetKeyDefaultFailed_PinNotValid", ex?.VerifyPinResult?.PinType)), ex, MessageBoxImage.Error);
                // pro přesměrování na key
                var navigationIdKey = navigationIdGeneratorService.GetKeyInfoId(keyInfo, cardInfo);
                await RefreshTree(true, navigationIdKey).ConfigureAwait(true);               
            }
            catch (CardException ex)
            {
                if (ex.Reason == CardExceptionReason.UserCanceled)
                {
                    Logger.Debug("Uživatel stornoval zrušení nastavení výchozího klíče");
                    return;
                }

                keyActionsService.HandleException(MainWindow, localizationService.GetLocalizedText("Messages_Error_UnsetKeyDefaultFailed"), localizationService.GetLocalizedText("Messages_Error_UnsetKeyDefaultFailed_Suffix"), ex, MessageBoxImage.Error);
            }
            catch (Win32Exception ex)
            {
                keyActionsService.HandleException(MainWindow, localizationService.GetLocalizedText("Messages_Error_UnsetKeyDefaultFailed"), localizationService.GetLocalizedText("Messages_Error_UnsetKeyDefaultFailed_Suffix"), ex, MessageBoxImage.Error);
            }
            catch (ApplicationException ex)
            {
                keyActionsService.HandleException(MainWindow, localizationService.GetLocalizedText("Messages_Error_UnsetKeyDefaultFailed"), localizationService.GetLocalizedText("Messages_Error_UnsetKeyDefaultFailed_Suffix"), ex);
            }
            catch (Exception ex)
            {
                keyActionsService.HandleException(MainWindow, localizationService.GetLocalizedText("Messages_Error_UnsetKeyDefaultFailed"), localizationService.GetLocalizedText("Messages_Error_UnsetKeyDefaultFailed_Suffix"), ex);
            }
        }

        #endregion

        #region Command Certifikaty

        private void CreateCertificateCommands()
        {
            // The can-execute side tolerates a null argument; this command does not consult
            // IsBusy.
            ShowCertificateCommand = new RelayCommand<CertificateInfoViewModel>(args => CertificateActionsService.ShowCertificate(args.CertificateInfo), args => CertificateActionsService.CanShowCertificate(args?.CertificateInfo));
            // The async lambdas become fire-and-forget actions; each awaited method handles its
            // own errors, and ConfigureAwait(true) keeps continuations on the UI thread.
            RegisterCertificateCommand = new RelayCommand<CertificateInfoViewModel>(async args => await RegisterCertificate(args).ConfigureAwait(true), CanRegisterCertificate);
            UnregisterCertificateCommand = new RelayCommand<CertificateInfoViewModel>(async args => await UnregisterCertificate(args).ConfigureAwait(true), CanUnregisterCertificate);
            ExportCertificateToFileCommand = new RelayCommand<CertificateInfoViewModel>(async args => await ExportCertificateToFile(args).ConfigureAwait(true), CanExportCertificateToFile);
            DeleteCertificateCommand = new RelayCommand<CertificateInfoViewModel>(async args => await DeleteCertificate(args).ConfigureAwait(true), CanDeleteCertificate);

            RegisterCommand("ShowCertificateCommand", () => ShowCertificateCommand);
            RegisterCommand("RegisterCertificateCommand", () => RegisterCertificateCommand);
            RegisterCommand("UnregisterCertificateCommand", () => UnregisterCertificateCommand);
            RegisterCommand("ExportCertificateToFileCommand", () => ExportCertificateToFileCommand);
            RegisterCommand("DeleteCertificateCommand", () => DeleteCertificateCommand);
        }

        private void CreateCaCertificateCommands()
        {
            // CA certificate delete and export take tree nodes and need a
            // CaCertificateInfoViewModel; import takes the card node.
            DeleteCaCertificateCommand = new RelayCommand<INavigationTreeViewModel>(DeleteCaCertificate, CanDeleteCaCertificate);
            ExportCaCertificateCommand = new RelayCommand<INavigationTreeViewModel>(ExportCaCertificate, CanExportCaCertificate);
            ImportCaCertificateFromFileCommand = new RelayCommand<CardInfoViewModel>(ImportCaCertificateFromFile, CanImportCaCertificateFromFile);

            RegisterCommand("DeleteCaCertificateCommand", () => DeleteCaCertificateCommand);
            RegisterCommand("ExportCaCertificateCommand", () => ExportCaCertificateCommand);
            RegisterCommand("ImportCaCertificateFromFileCommand", () => ImportCaCertificateFromFileCommand);
        }

        private bool CanImportCaCertificateFromFile(CardInfoViewModel viewModel)
        {
            // Four conditions: a card node, not busy, root certificate support and the extended
            // view.
            return viewModel != null && !IsBusy && IsRootCertificateSupported && !IsStandardView;            
        }

        private async void ImportCaCertificateFromFile(CardInfoViewModel viewModel)
        {
            // Precondition: viewModel is not null, which the can-execute check ensures.
            var cardInfo = viewModel.CardInfo;
            var readerInfo = viewModel.ReaderInfo;

            var cardActionsService = CardActionsService;

            // Initialised so the name is defined even if choosing the file throws.
            var fileName = string.Empty;

            try
            {
                // Uses the card actions service's certificate file chooser; cancelling it is
                // expected as UserCancelledOperationException.
                fileName = cardActionsService.SelectFileNameForCertificateImport();

                // DoImportCaCertificateFromFile handles most errors itself; exceptions thrown
                // before its try, such as a card without a PIN entry, land in the catch-all here.
                await DoImportCaCertificateFromFile(readerInfo, cardInfo, fileName).ConfigureAwait(true);
            }
            catch (UserCancelledOperationException ex)
            {
                Logger.Debug("Uživatel stornoval výběr souboru pro import kořenového certifikátu", ex);
            }
            catch (IOException ex)
            {
                var message = localizationService.GetLocalizedText("Messages_Error_CertificateImport_InvalidFormat");
                Logger.Error(message, ex);
                dialogBoxService.ShowError(MainWindow, message);
            }
            catch (Exception ex)
            {
                var message = localizationService.GetLocalizedText("Messages_Error_CertificateImportFailed");
                cardActionsService.HandleException(message, ex);
            }
        }

        private bool CanExportCaCertificate(INavigationTreeViewModel viewModel)
        {
            // The type test also excludes null; the rest matches the CA import check.
            return viewModel != null && viewModel is CaCertificateInfoViewModel && !IsBusy && IsRootCertificateSupported && !IsStandardView;
        }

        /// <summary>
        /// Metoda pro provedení uložení certifikátu do souboru
        /// </summary>
        /// <param name="navigationViewModel">control</param>
        private async void ExportCaCertificate(INavigationTreeViewModel navigationViewModel)
        {
            // The can-execute check guarantees a CaCertificateInfoViewModel here.
            var certInfoViewModel = navigationViewModel as CaCertificateInfoViewModel;
            var readerInfo = certInfoViewModel.ReaderInfo;
            var certInfo = certInfoViewModel.CaCertificateInfo;

            var certificateActionsService = CertificateActionsService;
            try
            {
                // Uložení probíhá asynchronně
                var file = await certificateActionsService.ExportCaCertificateToFileAsync(readerInfo, certInfo).ConfigureAwait(true);

                // The saved file's path is put into the confirmation message.
                var message = string.Format(localizationService.GetLocalizedText("Messages_Info_CertificateSaved"), file);
                Logger.Debug(message);
                dialogBoxService.Show(MainWindow, message, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (UserCancelledOperationException ex)
            {
                Logger.Debug("Uživatel stornoval uložení certifikátu do souboru", ex);
            }
            catch (CardException cardException)
            {
                if (cardException.Reason == CardExceptionReason.UserCanceled)
                {
                    return;
                }
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateSaveFailed"), cardException, MessageBoxImage.Error);
            }
            catch (Win32Exception win32Exception)
            {
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateSaveFailed"), win32Exception, MessageBoxImage.Error);
            }
            catch (ApplicationException ex)
            {
                certificateActionsService.HandleException(ex, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                var message = localizationService.GetLocalizedText("Messages_Error_CertificateSaveFailed");
                certificateActionsService.HandleException(message, ex);
            }
        }

        private bool CanDeleteCaCertificate(INavigationTreeViewModel viewModel)
        {
            // Same conditions as the CA export check.
            return viewModel != null && viewModel is CaCertificateInfoViewModel && !IsBusy &&  IsRootCertificateSupported && !IsStandardView;
        }

        private async void DeleteCaCertificate(INavigationTreeViewModel navigationViewModel)
        {
            // As in export, the can-execute check guarantees the node type.
            var certInfoViewModel = navigationViewModel as CaCertificateInfoViewModel;
            var cardInfo = certInfoViewModel.CardInfo;
            var readerInfo = certInfoViewModel.ReaderInfo;

            var certificateActionsService = CertificateActionsService;
            try
            {
                // The delete helper prompts for the PIN, deletes and refreshes; only errors it
                // does not catch itself reach the catches here.
                await DoDeleteCaCertificate(readerInfo, cardInfo, certInfoViewModel.CaCertificateInfo).ConfigureAwait(true);
            }
            catch (UserCancelledOperationException ex)
            {
                Logger.Debug("Uživatel stornoval výběr souboru pro import kořenového certifikátu", ex);
            }
            catch (IOException ex)
            {
                var message = localizationService.GetLocalizedText("Messages_Error_CertificateImport_InvalidFormat");
                Logger.Error(message, ex);
                dialogBoxService.ShowError(MainWindow, message);
            }
            catch (Exception ex)
            {
                var message = localizationService.GetLocalizedText("Messages_Error_CertificateImportFailed");
                certificateActionsService.HandleException(message, ex);
            }
        }

        private bool CanDeleteCertificate(CertificateInfoViewModel args)
        {
            var readerInfo = args?.ReaderInfo;
            var cerInfo = args?.CertificateInfo;
            // Extended view only, and the service must allow deleting this certificate on this
            // reader.
            return !IsBusy && !IsStandardView && CertificateActionsService.CanDeleteCertificate(readerInfo, cerInfo);
        }

        private async Task DeleteCertificate(CertificateInfoViewModel args)
        {
            // Confirmation comes first, before the arguments are read; only an explicit Yes
            // continues.
            var answer = dialogBoxService.Show(MainWindow, localizationService.GetLocalizedText("Messages_Question_CertificateDelete"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (answer != MessageBoxResult.Yes)
            {
                return;
            }

            var readerInfo = args?.ReaderInfo;
            var certificateInfo = args?.CertificateInfo;
            // Pro navigaci
            var cardInfo = args?.CardInfo;
            var keyInfo = args?.KeyInfo;
            // Tracks whether the delete succeeded, because the refresh below runs either way.
            var isDeleted = false;

            var certificateActionsService = CertificateActionsService;
            try
            {
                // Nastane "dlouhá doba pro dokončení operace" .... informujme o ní uživatele
                using (ShowBusyIndicator(localizationService.GetLocalizedText("ProgressIndicator_CertificateDelete")))
                {
                    // The inner try reports a failed delete but lets the method continue to the
                    // refresh; only a user cancellation returns early, and using still disposes
                    // the indicator.
                    try
                    {
                        await certificateActionsService.DeleteCertificateAsync(readerInfo, certificateInfo)
                        .ConfigureAwait(true);
                        // Set only after the delete call has returned.
                        isDeleted = true;
                    }
                    catch (CardException cardException)
                    {
                        if (cardException.Reason == CardExceptionReason.UserCanceled)
                        {
                            return;
                        }
                        certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateDelete"), cardException, MessageBoxImage.Error);
                    }
                    catch (Win32Exception win32Exception)
                    {
                        certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateDelete"), win32Exception, MessageBoxImage.Error);
                    }
                    catch (Exception ex)
                    {
                        certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateDelete"), ex);
                    }

                    // Certifikat, navigace na container

                    var id = navigationIdGeneratorService.GetKeyInfoId(keyInfo, cardInfo);

                    // Refreshes and selects the parent key container, since the certificate node
                    // may be gone. Example: a failed delete still refreshes and selects the key,
                    // but shows no success message.
                    await RefreshTree(true, id).ConfigureAwait(true);
                }

                // The success message is shown only when the delete itself completed.
                if (isDeleted)
                {
                    ShowSuccess(localizationService.GetLocalizedText("Messages_Info_CertificateDelete"));
                }

            }
            catch (Exception ex)
            {
                // Catches anything thrown outside the inner try, such as a failure of the refresh
                // setup.
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateDelete"), ex);
            }
        }

        private MessageBoxResult ShowSuccess(string message)
        {
            // Returns the dialog result; the callers here ignore it.
            return dialogBoxService.Show(MainWindow, message, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private bool CanExportCertificateToFile(CertificateInfoViewModel args)
        {
            var readerInfo = args?.ReaderInfo;
            var cerInfo = args?.CertificateInfo;
            // Available in both views, unlike delete and unregister.
            return !IsBusy && CertificateActionsService.CanExportCertificateToFile(readerInfo, cerInfo);
        }

        /// <summary>
        /// Metoda pro provedení uložení certifikátu do souboru
        /// </summary>
        /// <param name="args">control</param>
        private async Task ExportCertificateToFile(CertificateInfoViewModel args)
        {
            // Both values may be null here; the service call receives them as they are.
            var readerInfo = args?.ReaderInfo;
            var cerInfo = args?.CertificateInfo;

            var certificateActionsService = CertificateActionsService;
            try
            {
                // Uložení probíhá asynchronně
                var file = await certificateActionsService.ExportCertificateToFileAsync(readerInfo, cerInfo).ConfigureAwait(true);

                var message = string.Format(localizationService.GetLocalizedText("Messages_Info_CertificateSaved"), file);
                this.Logger.Debug(message);
                dialogBoxService.Show(MainWindow, message, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (UserCancelledOperationException ex)
            {
                Logger.Debug("Uživatel stornoval uložení certifikátu do souboru", ex);
            }
            catch (CardException cardException)
            {
                if (cardException.Reason == CardExceptionReason.UserCanceled)
                {
                    return;
                }
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateSaveFailed"), cardException, MessageBoxImage.Error);
            }
            catch (Win32Exception win32Exception)
            {
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateSaveFailed"), win32Exception, MessageBoxImage.Error);
            }
            catch (ApplicationException ex)
            {
                certificateActionsService.HandleException(ex, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                var message = localizationService.GetLocalizedText("Messages_Error_CertificateSaveFailed");
                certificateActionsService.HandleException(message, ex);
            }
        }



        private bool CanUnregisterCertificate(CertificateInfoViewModel args)
        {
            var readerInfo = args?.ReaderInfo;
            var certInfo = args?.CertificateInfo;
            // Unregistering is allowed only in the extended view.
            return !IsBusy && !IsStandardView && CertificateActionsService.CanUnregisterCertificate(readerInfo, certInfo);
        }

        private async Task UnregisterCertificate(CertificateInfoViewModel args)
        {
            // Precondition: args is not null, since it is dereferenced directly.
            var readerInfo = args.ReaderInfo;
            var certInfo = args.CertificateInfo;

            var certificateActionsService = CertificateActionsService;
            try
            {
                // No busy indicator and no tree refresh: after unregistering, only the card's
                // properties are reread on a worker thread.
                await certificateActionsService.UnregisterCertificateAsync(readerInfo, certInfo).ConfigureAwait(true);
                await RefreshProperties(args.Card).ConfigureAwait(true);
                ShowSuccess(localizationService.GetLocalizedText("Messages_Info_CertificateUnregister"));
            }
            catch (CardException cardException)
            {
                if (cardException.Reason == CardExceptionReason.UserCanceled)
                {
                    return;
                }
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateUnregisterFailed"), cardException, MessageBoxImage.Error);
            }
            catch (Win32Exception win32Exception)
            {
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateUnregisterFailed"), win32Exception, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateUnregisterFailed"), ex);
            }
        }

        private bool CanRegisterCertificate(CertificateInfoViewModel args)
        {
            var readerInfo = args?.ReaderInfo;
            var certInfo = args?.CertificateInfo;
            // Available in both views; the service decides for the reader and certificate.
            return !IsBusy && CertificateActionsService.CanRegisterCertificate(readerInfo, certInfo);
        }

        private async Task RegisterCertificate(CertificateInfoViewModel args)
        {
            var readerInfo = args.ReaderInfo;
            var certInfo = args.CertificateInfo;

            var certificateActionsService = CertificateActionsService;
            try
            {
                // Mirrors UnregisterCertificate: register, reread the card's properties, confirm.
                await certificateActionsService.RegisterCertificateAsync(readerInfo, certInfo).ConfigureAwait(true);
                await RefreshProperties(args.Card).ConfigureAwait(true);
                ShowSuccess(localizationService.GetLocalizedText("Messages_Info_CertificateRegistration"));
            }
            catch (CardException cardException)
            {
                if (cardException.Reason == CardExceptionReason.UserCanceled)
                {
                    return;
                }
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateRegistrationFailed"), cardException, MessageBoxImage.Error);
            }
            catch (Win32Exception win32Exception)
            {
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateRegistrationFailed"), win32Exception, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateRegistrationFailed"), ex);
            }
        }

        #endregion

        /// <summary>
        /// Najde polozku v hierarchii CardReaders a vraci ji
        /// </summary>
        /// <param name="navigationId">Navigační ID</param>
        public INavigationTreeViewModel FindItemByNavigationId(string navigationId)
        {
            // Blank ids, including whitespace-only ones, find nothing; otherwise the published
            // CardReaders are searched.
            if (string.IsNullOrWhiteSpace(navigationId))
            {
                return null;
            }
            return FindItemByNavigationId(CardReaders, navigationId);
        }

        /// <summary>
        /// Depth-first search in tree order: each node is compared before its children and the
        /// first match wins. Every node's NavigationId must be non-null because Equals is called on
        /// it; the comparison is ordinal and case-sensitive.
        /// </summary>
        private INavigationTreeViewModel FindItemByNavigationId(IEnumerable<INavigationTreeViewModel> list, string navigationId)
        {
            if (string.IsNullOrEmpty(navigationId))
            {
                return null;
            }
            if (list == null)
            {
                return null;
            }

            foreach (var item in list)
            {
                if (item.NavigationId.Equals(navigationId))
                {
                    return item;
                }
                // Nodes without children are skipped; a subtree without a match lets the loop
                // continue with the next sibling.
                if (item.Children != null)
                {
                    var found = FindItemByNavigationId(item.Children, navigationId);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Searches a single subtree by wrapping its root in a one-element array.
        /// </summary>
        private INavigationTreeViewModel FindItemByNavigationId(INavigationTreeViewModel root, string navigationId)
        {
            if (string.IsNullOrEmpty(navigationId))
            {
                return null;
            }
            if (root == null)
            {
                return null;
            }
            return FindItemByNavigationId(new[] { root }, navigationId);
        }

        /// <summary>
        /// Nastaveni zobrazeni v pravem panelu, kdyz je vybrana nektera z polozek v leve casti okna
        /// </summary>
        private void NavigateToSelectedItem(INavigationTreeViewModel value)
        {
            // Null is rejected; each known node type gets its own detail view, with the node
            // passed as ObjectContext.
            Guard.ThrowIfNull(value, nameof(value));
            switch (value)
            {
                case ReaderInfoViewModel readerViewModel:
                    NavigationService.ShowContentView<ReaderDetailView>(new NavigationContext() { ObjectContext = readerViewModel }, true);
                    break;
                case CardInfoViewModel cardViewModel:
                    NavigationService.ShowContentView<CardDetailView>(new NavigationContext() { ObjectContext = cardViewModel }, true);
                    break;
                case KeyInfoViewModel keyViewModel:
                    NavigationService.ShowContentView<KeyDetailView>(new NavigationContext() { ObjectContext = keyViewModel }, true);
                    break;
                case CertificateInfoViewModel certInfoViewModel:
                    NavigationService.ShowContentView<CertificateDetailView>(new NavigationContext() { ObjectContext = certInfoViewModel }, true);
                    break;
                case PinInfoViewModel pinInfoViewModel:
                    NavigationService.ShowContentView<PinDetailView>(new NavigationContext() { ObjectContext = pinInfoViewModel }, true);
                    break;
                case CaCertificateInfoViewModel caCertificateInfoViewModel:
                    NavigationService.ShowContentView<CaCertificateDetailView>(new NavigationContext() { ObjectContext = caCertificateInfoViewModel }, true);
                    break;
                default:
                    // Any other node type is treated as an error rather than ignored.
                    throw new InvalidOperationException($"Neznámý typ objektu - {value.GetType()}");
            }
        }

        /// <summary>
        /// Je mozne aktualizovat/obnovit card readers a jejich cards ?
        /// </summary>            
        private bool CanRefreshReadersCards()
        {
            // Refreshing is blocked only while busy.
            return !IsBusy;
        }

        /// <summary>
        /// Vyvola obnoveni stromu
        /// </summary>
        private async void RefreshReadersCards()
        {
            try
            {
                // Like the startup refresh, but it always reads cards and always allows
                // cancelling; issue resolution follows and may switch to the issue list.
                await RefreshTree(true, null, true).ConfigureAwait(true);
                await PerformIssueResolve().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // Async void: anything escaping is logged here instead of reaching the dispatcher.
                Logger.Warn("RefreshReadersCards error!", ex);
            }
        }

        /// <summary>
        /// Je mozne zobrazit <see cref="AboutApplicationView" /> ?
        /// </summary>
        /// <returns></returns>
        private bool CanShowAboutApplicationView()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Je mozne prepnout na standardni zobrazeni ?
        /// </summary>
        /// <returns></returns>
        private bool CanSwitchToStandardView()
        {
            // Enabled only from the extended view; the IsStandardView change then re-queries both
            // switch commands, so exactly one of them is enabled while idle.
            return !IsBusy && !IsStandardView;
        }

        /// <summary>
        /// Provede zmenu rozsireneho zobrazeni na standardni
        /// </summary>
        private void SwitchToStandardView()
        {
            IsStandardView = true;
        }

        /// <summary>
        /// Je mozne prepnout na rozsirene zobrazeni ?
        /// </summary>
        /// <returns></returns>
        private bool CanSwitchToExtendedView()
        {
            return !IsBusy && IsStandardView;
        }

        /// <summary>
        /// Provede zmenu standardniho zobrazeni na rozsirene
        /// </summary>
        private void SwitchToExtendedView()
        {
            IsStandardView = false;
        }

        /// <summary>
        /// Zobrazi <see cref="AboutApplicationView" />
        /// </summary>
        private void ShowAboutApplicationView()
        {
            // Replaces the content area with the about view.
            NavigationService.ShowContentView<AboutApplicationView>(new NavigationContext(), true);
        }

        /// <summary>
        /// Return true if reader and cards should automatically, at the start of app, at reding the CardInfo from the cards in the devices
        /// </summary>            
        private bool IsAutoReadOnStartupEnabled()
        {
            // Decides at startup whether RunAsync reads card info and allows cancelling.
            return featureService.IsEnabled<AutoReadCardsOnApplicationStartup>();
        }

        private async Task RefreshCardInfoAsync(ReaderInfoViewModel reader, CancellationToken cancellationToken)
        {
            // Readers that already failed are skipped, so one broken reader does not stop the
            // reads of the others.
            if (reader.ReadCardException != null)
            {
                Logger.Info($"Indikována chybně načtená čtečka {reader?.Name}, čtení informací o kartě nebude provedeno.");
                return;
            }

            // Asynchronní načtení informací o kartě ve čtečce
            await cardReaderService.ReadCardInfo(reader, cancellationToken).ConfigureAwait(true);
        }

        /// <summary>
        /// Asynchronne se vraci ReaderInfo struktura, ale bez informaci o kartach v ctecce
        /// </summary>
        /// <returns>Nactene <see cref="ReaderInfo" /> objekty ve vlastni posloupnosti</returns>
        private async Task<IEnumerable<ReaderInfoViewModel>> GetReaderInfoAsync(CancellationToken cancellationToken)
        {
            // Returns readers without card data; RefreshTree fills them afterwards.
            return (await cardReaderService.GetReaderOnlyInfo(cancellationToken).ConfigureAwait(true)).ToList();
        }

        private async Task PerformIssueResolve(bool forceShow = false)
        {
            // A null result from the service leaves issues null; the token is None, so this step
            // cannot be cancelled.
            var issues = (await IssueResolveService.GetIssueResolveAsync(CancellationToken.None).ConfigureAwait(true))?.ToList();

            // filtrace pro mod
            var filteredIssues = IssueResolveService.FilterIssues(issues, isStandardView: IsStandardView)?.ToList();

            // navigate to issue list if have issues
            if (((filteredIssues != null && filteredIssues.Any()) || forceShow)
                && IsTroubleshootingSupported)
            {
                // The decision uses the issues filtered for the current view, while the view
                // receives the full list as its context.
                NavigationService.ShowContentView<IssueListView>(new NavigationContext() { ObjectContext = issues }, true);
            }
            else
            {
                // vyhledam a nastavim kartu
                var card = TryFindFirstSupportedCard();
                // With no issue list shown, the first supported card, if any, is selected, which
                // also shows its detail view. Example: standard view, two issues both filtered
                // out, forceShow false: the first supported card gets selected.
                if (card != null)
                {
                    TreeSelectedItem = card;
                }
            }
        }

        private ReaderInfoViewModel TryFindFirstReaderWithSupportedCard()
        {
            // A reader qualifies only with a card present, the card supported and a non-empty card
            // list; null CardReaders gives null.
            return CardReaders?.FirstOrDefault(c => c.ReaderInfo != null && c.ReaderInfo.IsCardPresent && c.ReaderInfo.IsCardSupported && c.Cards != null && c.Cards.Any());
        }

        private CardInfoViewModel TryFindFirstSupportedCard()
        {
            // The first card of that reader, or null when no reader qualifies.
            return TryFindFirstReaderWithSupportedCard()?.Cards?.FirstOrDefault();
        }

        public VisibilityType ShowAnswerCalculatorMenuItem
        {
            get 
            {
                // Evaluated on every read and raises no change notification, so a binding sees a
                // changed feature only when it reads the property again.
                if (featureService.IsEnabled<AllowAnswerCalculator>())
                {
                    return VisibilityType.Visible;
                }
                return VisibilityType.Collapsed;
            }
        }
    }
}
