/*
 * View model for the startup page. It exposes a title and a refresh command that forwards to the
 * global refresh command. The refresh command is enabled only when the main window context is not
 * busy and the global command can execute. While the page is active, any property change on the
 * main window context triggers re-evaluation of command availability. Activate and Deactivate must
 * be paired, because each call adds or removes one handler subscription.
 */
using System;
using System.ComponentModel;
using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Views;

namespace Welmeno.CardManager.ViewModels
{
    public class StartupContentViewModel : ViewModelBase, IStartupContentViewModel, IActivateAwareViewModel, IWithTitleViewModel
    {
        #region implementace IWithTitle

        /// <inheritdoc />
        public string TitleText
        {
            // TitleText is derived from ViewTitle, which is why the ViewTitle setter also raises
            // TitleText.
            get { return ViewTitle; }
        }

        /// <inheritdoc />
        public string TitleImage
        {
            get { return "GeneralImage"; }
        }
        #endregion

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="mainWindowContext"></param>
        /// <param name="globalCommandHolder"></param>
        public StartupContentViewModel(IMainWindowContext mainWindowContext, IGlobalCommandHolder globalCommandHolder)
        {
            // Both dependencies are checked before they are stored, because IsBusy, CanRefreshTree
            // and RefreshTree use them without null checks.
            Guard.ThrowIfNull(mainWindowContext, nameof(mainWindowContext));
            Guard.ThrowIfNull(globalCommandHolder, nameof(globalCommandHolder));
            this.mainWindowContext = mainWindowContext;
            globalCommandHandler = globalCommandHolder;

            // The title is set before the commands exist. This is harmless because the setter only
            // raises PropertyChanged.
            ViewTitle = "eObčanka - Správce karty";
            InitializeCommands();
        }

        /// <summary>
        /// Re-evaluates commands on any property change of the context, not only IsBusy, since
        /// IsBusy raises no notification of its own here.
        /// </summary>
        private void MainWindowContext_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Inicializace příkazů
        /// </summary>
        private void InitializeCommands()
        {
            // příkaz pro aktualizaci celého stromu
            RefreshCommand = new RelayCommand(RefreshTree, CanRefreshTree);

            // registrace prakazů pro prvky
            RegisterCommand(nameof(RefreshCommand), () => RefreshCommand);
        }

        /// <summary>
        /// Zjišťuje povolení aktualizace celého stromu
        /// </summary>
        /// <returns></returns>
        private bool CanRefreshTree()
        {
            // Both conditions must hold: the context is idle and the global refresh command
            // reports it can execute.
            return IsBusy == false && globalCommandHandler.RefreshCommand.CanExecute;
        }

        /// <summary>
        /// Aktualizace celého stromu
        /// </summary>
        private void RefreshTree()
        {
            // Delegates the work to the global refresh command through TryExecute instead of
            // refreshing anything itself.
            globalCommandHandler.RefreshCommand.TryExecute();
        }

        private readonly IMainWindowContext mainWindowContext;

        private readonly IGlobalCommandHolder globalCommandHandler;

        public bool IsBusy
        {
            // Reads the context's IsBusy on every access and stores nothing, so it reflects the
            // context's current state.
            get { return mainWindowContext.IsBusy; }
        }

        #region implementace IRunnable

        /// <inheritdoc />
        public void Run(NavigationContext args)
        {
        }
        /// <inheritdoc />
        public void Activate()
        {
            // Calling Activate twice subscribes the handler twice; each Deactivate removes only
            // one of those subscriptions.
            this.mainWindowContext.PropertyChanged += MainWindowContext_PropertyChanged;
        }

        /// <inheritdoc />
        public void Deactivate()
        {
            this.mainWindowContext.PropertyChanged -= MainWindowContext_PropertyChanged;
        }

        #endregion

        private string viewTitle;

        #region ViewTitle
        public string ViewTitle
        {
            get
            {

                return viewTitle; 
            }
            set
            {
                if (string.Equals(viewTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                viewTitle = value;
                // TitleText is raised before ViewTitle because it is computed from the new value.
                RaisePropertyChanged(nameof(TitleText));
                RaisePropertyChanged(nameof(ViewTitle));
            }
        }
        #endregion

        private RelayCommand refreshCommand;

        #region RefreshCommand
        public RelayCommand RefreshCommand
        {
            get { return refreshCommand; }
            // The setter is private, and InitializeCommands is the only place that assigns the
            // command.
            private set
            {
                if (object.Equals(refreshCommand, value))
                {
                    return;
                }

                refreshCommand = value;
                RaisePropertyChanged(nameof(RefreshCommand));
            }
        }
        #endregion
    }
}
