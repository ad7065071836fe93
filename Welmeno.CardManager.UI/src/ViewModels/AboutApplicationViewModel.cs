/*
 * Backs the About dialog. On Run it fills in the application version and the header image URI, and
 * it uses a fixed fallback text when the provider returns no version. It also exposes commands
 * that refresh the main tree, open files from the system file store, open the culture-specific
 * license page and open URLs through the shell. All collaborators come in through the constructor
 * and are checked for null there. The busy state comes from the main window context: while the
 * view model is activated, it listens to that context's PropertyChanged and re-evaluates command
 * availability, so Activate and Deactivate must be called in pairs.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;

using Castle.Core.Logging;

using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Infrastructure;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Views;

namespace Welmeno.CardManager.ViewModels
{
    public class AboutApplicationViewModel
         : ViewModelBase, IAboutApplicationViewModel, IActivateAwareViewModel, IWithTitleViewModel
    {
        #region Fields

        /// <summary>
        /// Supplies the busy flag, the main window used as dialog owner and the tree refresh; it is
        /// also the event source subscribed in Activate.
        /// </summary>
        private readonly IMainWindowContext mainWindowContext;
        private readonly IAppVersionProvider appVersionProvider;
        /// <summary>
        /// Provides the system store whose directory is the root for every file name the file
        /// commands accept.
        /// </summary>
        private readonly IFileStoreProvider fileStoreProvider;
        private readonly IDialogBoxService dialogBoxService;
        private readonly ILocalizationService localizationService;

        #endregion

        #region Constructor

        public AboutApplicationViewModel(
            IMainWindowContext mainWindowContext,
            IAppVersionProvider appVersionProvider,
            IFileStoreProvider fileStoreProvider,
            IDialogBoxService dialogBoxService,
            ILocalizationService localizationService)
        {
            Guard.ThrowIfNull(mainWindowContext, nameof(mainWindowContext));
            Guard.ThrowIfNull(appVersionProvider, nameof(appVersionProvider));
            Guard.ThrowIfNull(fileStoreProvider, nameof(fileStoreProvider));
            Guard.ThrowIfNull(dialogBoxService, nameof(dialogBoxService));
            Guard.ThrowIfNull(localizationService, nameof(localizationService));

            this.mainWindowContext = mainWindowContext;
            this.appVersionProvider = appVersionProvider;
            this.fileStoreProvider = fileStoreProvider;
            this.dialogBoxService = dialogBoxService;
            this.localizationService = localizationService;

            // Starts with the no-op logger so the Info, Debug and Error calls below work before a
            // real logger is assigned.
            this.Logger = NullLogger.Instance; // Set logger default value
            // The title is resolved once here, so it keeps the text of the culture active at
            // construction.
            this.ViewTitle = localizationService.GetLocalizedText("AboutApplicationViewModel_ViewTitle");

            // Creates and registers the four commands, so their properties are set before any view
            // reads them.
            InitializeCommands();
        }

        #endregion


        #region Properties

        private ILogger logger;
        public ILogger Logger
        {
            get
            {
                return logger;
            }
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
        /// Has no change notification of its own; CanRefreshTree reads the context's current value,
        /// and command state is re-queried from MainWindowContext_PropertyChanged.
        /// </summary>
        public bool IsBusy
        {
            get { return mainWindowContext.IsBusy; }
        }


        private MessageBoxResult dialogResult;
        public MessageBoxResult DialogResult
        {
            get
            {
                return dialogResult;
            }
            set
            {
                // Equal values return early so a no-op assignment raises no PropertyChanged; every
                // setter in this class follows the same pattern.
                if (dialogResult == value)
                {
                    return;
                }

                dialogResult = value;
                RaisePropertyChanged(nameof(DialogResult));
            }
        }


        private IDialogViewHost host;
        public IDialogViewHost Host
        {
            get
            {
                return host;
            }
            set
            {
                if (Equals(host, value))
                {
                    return;
                }

                host = value;
                RaisePropertyChanged(nameof(Host));
            }
        }


        public string TitleImage
        {
            // Fixed value that nothing in this class changes, so it never raises a change
            // notification.
            get { return "AboutImage"; }
        }

        private string viewTitle;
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
                RaisePropertyChanged(nameof(ViewTitle));
            }
        }


        private string applicationVersion;
        public string ApplicationVersion
        {
            get
            {
                return applicationVersion;
            }
            set
            {
                if (string.Equals(applicationVersion, value, StringComparison.Ordinal))
                {
                    return;
                }

                applicationVersion = value;
                RaisePropertyChanged(nameof(ApplicationVersion));
            }
        }

        private string informationPanelImagePath;
        public string InformationPanelImagePath
        {
            get
            {
                return informationPanelImagePath;
            }
            set
            {
                if (string.Equals(informationPanelImagePath, value, StringComparison.Ordinal))
                {
                    return;
                }

                informationPanelImagePath = value;
                RaisePropertyChanged(nameof(InformationPanelImagePath));
            }
        }

        #endregion Properties


        #region DelegateCommands

        private RelayCommand refreshCommand;
        /// <summary>
        /// Gets command for refreshing tree.
        /// </summary>
        public RelayCommand RefreshCommand
        {
            get
            {
                return refreshCommand;
            }
            private set
            {
                if (Equals(refreshCommand, value))
                {
                    return;
                }

                refreshCommand = value;
                RaisePropertyChanged(nameof(RefreshCommand));
            }
        }


        private RelayCommand<string> showFileCommand;
        /// <summary>
        /// Gets delegate command for showing file from file store.
        /// </summary>
        public RelayCommand<string> ShowFileCommand
        {
            get
            {
                return showFileCommand;
            }
            private set
            {
                if (Equals(showFileCommand, value))
                {
                    return;
                }

                showFileCommand = value;
                RaisePropertyChanged(nameof(ShowFileCommand));
            }
        }


        private RelayCommand showApplicationLicenseFileCommand;
        /// <summary>
        /// Gets delegate command for showing current application license file.
        /// </summary>
        public RelayCommand ShowApplicationLicenseFileCommand
        {
            get
            {
                return showApplicationLicenseFileCommand;
            }
            private set
            {
                if (Equals(showApplicationLicenseFileCommand, value))
                {
                    return;
                }

                showApplicationLicenseFileCommand = value;
                RaisePropertyChanged(nameof(ShowApplicationLicenseFileCommand));
            }
        }


        private RelayCommand<string> showUrlCommand;
        /// <summary>
        /// Gets delegate command for show URLs in browser.
        /// </summary>
        public RelayCommand<string> ShowUrlCommand
        {
            get
            {
                return showUrlCommand;
            }
            private set
            {
                if (Equals(showUrlCommand, value))
                {
                    return;
                }

                showUrlCommand = value;
                RaisePropertyChanged(nameof(ShowUrlCommand));
            }
        }

        #endregion


        #region Methods

        /// <summary>
        /// Called when the dialog is navigated to; args is not used.
        /// </summary>
        public void Run(NavigationContext args)
        {
            string value = appVersionProvider.GetCurrentVersion();
            // A null version from the provider is shown as the fixed fallback text instead of an
            // empty field.
            ApplicationVersion = value ?? "(nezjištěno)";
            // WPF pack URI of an image resource compiled into the UI assembly.
            InformationPanelImagePath = "pack://application:,,,/Welmeno.CardManager.UI;component/Images/TitleAboutLogo.png";
            // Refreshes command availability so RefreshCommand matches the busy state when the
            // dialog opens, before any context change arrives.
            RaiseCanExecuteChanged();

            Logger.Info("Zobrazení okna O aplikaci úspěšně dokončeno");
        }

        #region Track busy state

        /// <summary>
        /// Runs for any property the main window context reports, not only IsBusy, so command state
        /// is re-queried on every such change.
        /// </summary>
        private void MainWindowContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaiseCanExecuteChanged();
        }

        #endregion Track busy state

        private void InitializeCommands()
        {
            // Only the refresh command gets a can-execute predicate; the other three are built
            // from their execute delegates alone.
            this.RefreshCommand = new RelayCommand(this.RefreshTree, this.CanRefreshTree);
            this.ShowFileCommand = new RelayCommand<string>(this.ShowFile);
            this.ShowApplicationLicenseFileCommand = new RelayCommand(this.ShowApplicationLicenseFile);
            this.ShowUrlCommand = new RelayCommand<string>(this.ShowUrl);
            // Each command is registered under its property name with a lambda that reads the
            // property, not with a captured instance.
            this.RegisterCommand(nameof(RefreshCommand), () => this.RefreshCommand);
            this.RegisterCommand(nameof(ShowFileCommand), () => this.ShowFileCommand);
            this.RegisterCommand(nameof(ShowApplicationLicenseFileCommand), () => this.ShowApplicationLicenseFileCommand);
            this.RegisterCommand(nameof(ShowUrlCommand), () => this.ShowUrlCommand);
        }

        private bool CanRefreshTree()
        {
            // Refresh is disabled while the main window context reports busy.
            return !IsBusy;
        }

        private async void RefreshTree()
        {
            // ConfigureAwait(true) resumes on the captured context, which is the UI thread when
            // the command is invoked from the view.
            await mainWindowContext.RefreshTree(true, null, true).ConfigureAwait(true);
        }

        /// <summary>
        /// Each call adds another subscription, so calling it twice without Deactivate runs the
        /// handler twice per change; while subscribed, the context holds a reference to this view
        /// model.
        /// </summary>
        public void Activate()
        {
            mainWindowContext.PropertyChanged += this.MainWindowContext_PropertyChanged;
        }

        public void Deactivate()
        {
            mainWindowContext.PropertyChanged -= this.MainWindowContext_PropertyChanged;
        }

        /// <summary>
        /// Builds a store-relative path with the culture name as its folder; for example, culture
        /// en-US gives en-US\Licence-CardManager-ProId.htm.
        /// </summary>
        private string CreateLicenseFilePath(CultureInfo culture)
        {
            string id = "ProId";
            return $"{culture.Name}\\Licence-CardManager-{id}.htm";
        }

        private void ShowApplicationLicenseFile()
        {
            // Tries the CurrentCulture path first and switches to the invariant-culture path only
            // if the first file is absent.
            string fileName = CreateLicenseFilePath(CultureInfo.CurrentCulture);
            if (!File.Exists(GetFileNameInAppDirectory(fileName, throwWhenNotExists: false)))
            {
                fileName = this.CreateLicenseFilePath(CultureInfo.InvariantCulture);
            }

            // If neither candidate exists, the error is logged and shown with the main window as
            // owner, and nothing is launched.
            if (!File.Exists(GetFileNameInAppDirectory(fileName, throwWhenNotExists: false)))
            {
                Logger.Error($"Chyba při zobrazení licenčního souboru {fileName} - soubor nenalezen.");
                dialogBoxService.ShowError(mainWindowContext.MainWindow, localizationService.GetLocalizedText("AboutApplicationView_ShowApplicationLicenseFile_LicenseFileWasNotFound"));
                return;
            }

            // ShowFile resolves the same name again; if the file vanished in between, it throws
            // into ShowFile's own handler.
            ShowFile(fileName);
        }

        /// <summary>
        /// fileName is relative to the system store directory; it is also the parameter of
        /// ShowFileCommand.
        /// </summary>
        private void ShowFile(string fileName)
        {
            try
            {
                // Throws InvalidOperationException when the file is missing; that case is shown to
                // the user, while any other failure, such as one from Process.Start, is only
                // logged.
                string path = GetFileNameInAppDirectory(fileName, throwWhenNotExists: true);
                Logger.Debug($"Zobrazení souboru {path}");
                // UseShellExecute makes the shell open the file with its associated program
                // instead of starting it as an executable.
                ProcessStartInfo psi = new ProcessStartInfo(path)
                {
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            catch (InvalidOperationException ioEx)
            {
                Logger.Error($"Chyba při zobrazení souboru {fileName}: {ioEx.Message}", ioEx);
                dialogBoxService.ShowError(mainWindowContext.MainWindow, ioEx.Message);
            }
            catch (Exception ex)
            {
                Logger.Error($"Chyba při zobrazení souboru {fileName}: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// With throwWhenNotExists false, the combined path is returned whether or not the file
        /// exists, which is how ShowApplicationLicenseFile probes its candidates.
        /// </summary>
        private string GetFileNameInAppDirectory(string fileName, bool throwWhenNotExists = true)
        {
            // The store directory is looked up on every call rather than cached.
            string path = Path.Combine(fileStoreProvider.GetSystemStore().GetDirectory(), fileName);

            if (!File.Exists(path) && throwWhenNotExists)
            {
                throw new InvalidOperationException($"Soubor {fileName} nenalezen");
            }

            return path;
        }

        private void ShowUrl(string url)
        {
            try
            {
                Logger.Debug($"Zobrazení URL {url}");

                // Shell execution hands the string to the system's default handler for it,
                // unchanged.
                ProcessStartInfo psi = new ProcessStartInfo(url)
                {
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                // Every failure is only logged; the user gets no dialog, unlike a missing file in
                // ShowFile.
                Logger.Error($"Chyba při zobrazení URL {url}: {ex.Message}", ex);
            }
        }

        #endregion
    }
}
