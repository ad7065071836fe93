/*
 * Backs the diagnostics view. Run loads the support contacts from configuration, picks localized
 * support text by card family and by whether the AllowSendDiagnostics feature is on, then awaits
 * the diagnostics service and puts its text into InfoText. Commands refresh the main tree, open
 * store files or URLs through the shell, copy or save InfoText, open a report dialog, or start an
 * email. IsBusy is true while Run loads, and most can-execute checks read it. Activate subscribes
 * to change notifications from this object and from the main window context so that commands
 * re-query can-execute; Deactivate removes those subscriptions.
 */
using System;
using System.IO;
using System.Threading;
using Castle.Core.Logging;
using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Features;
using System.Diagnostics;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Configuration;
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Collections.Generic;
using Welmeno.CardManager.Views;

namespace Welmeno.CardManager.ViewModels
{
    public class DiagnosticListViewModel : ViewModelBase, IDiagnosticListViewModel, IRunnableViewModel, IViewModel, IWithTitleViewModel, IActivateAwareViewModel
    {
        #region Public Properties

        /// <summary>
        /// Mirrors ViewTitle. The ViewTitle setter raises both names, so bindings to either one
        /// refresh.
        /// </summary>
        public string TitleText => ViewTitle;

        public string TitleImage => "DiagnosticsImage";

        /// <summary>
        /// The constructor sets this to NullLogger.Instance, so logging calls in this class need no
        /// null check until a real logger is assigned.
        /// </summary>
        public ILogger Logger
        {
            get => logger;

            set
            {
                // Each setter here returns early on an equal value. No notification fires for a
                // no-op assignment, and while active, no can-execute re-query fires either.
                if (Equals(logger, value))
                    return;

                logger = value;

                RaisePropertyChanged(nameof(Logger));
            }
        }

        /// <summary>
        /// Holds a localized progress message while Run loads, then the diagnostics text, or an
        /// empty string after a failure. The copy, save and report-form commands all take their
        /// payload from it.
        /// </summary>
        public string InfoText
        {
            get => infoText;

            set
            {
                if (String.Equals(infoText, value, StringComparison.Ordinal))
                    return;

                infoText = value;

                RaisePropertyChanged(nameof(InfoText));
            }
        }

        /// <summary>
        /// The only command with a private setter; it is assigned once in InitializeCommands.
        /// </summary>
        public RelayCommand RefreshCommand
        {
            get => refreshCommand;

            private set
            {
                if (Equals(refreshCommand, value))
                    return;

                refreshCommand = value;

                RaisePropertyChanged(nameof(RefreshCommand));
            }
        }

        public RelayCommand<string> ShowFileCommand
        {
            get => showFileCommand;

            set
            {
                if (Equals(showFileCommand, value))
                    return;

                showFileCommand = value;

                RaisePropertyChanged(nameof(ShowFileCommand));
            }
        }

        public RelayCommand<string> ShowUrlCommand
        {
            get => showUrlCommand;

            set
            {
                if (Equals(showUrlCommand, value))
                    return;

                showUrlCommand = value;

                RaisePropertyChanged(nameof(ShowUrlCommand));
            }
        }

        /// <summary>
        /// Backed by copyAllToClipCommand. The name registered in InitializeCommands is the
        /// property name, not the field name.
        /// </summary>
        public RelayCommand CopyInfoTextToClipCommand
        {
            get => copyAllToClipCommand;

            set
            {
                if (Equals(copyAllToClipCommand, value))
                    return;

                copyAllToClipCommand = value;

                RaisePropertyChanged(nameof(CopyInfoTextToClipCommand));
            }
        }

        public RelayCommand SaveInfoTextToFileCommand
        {
            get => saveAllToFileCommand;

            set
            {
                if (Equals(saveAllToFileCommand, value))
                    return;

                saveAllToFileCommand = value;

                RaisePropertyChanged(nameof(SaveInfoTextToFileCommand));
            }
        }

        /// <summary>
        /// Backed by reportSendCommand. It opens the report dialog, and is enabled only when the
        /// AllowSendDiagnostics feature is on.
        /// </summary>
        public RelayCommand FormSendCommand
        {
            get => reportSendCommand;

            set
            {
                if (Equals(reportSendCommand, value))
                    return;

                reportSendCommand = value;

                RaisePropertyChanged(nameof(FormSendCommand));
            }
        }

        /// <summary>
        /// The command parameter is a mailto: URI, which EmailSend extends with a subject and a
        /// body.
        /// </summary>
        public RelayCommand<string> EmailSendCommand
        {
            get => emailSendCommand;

            set
            {
                if (Equals(emailSendCommand, value))
                    return;

                emailSendCommand = value;

                RaisePropertyChanged(nameof(EmailSendCommand));
            }
        }

        /// <summary>
        /// Filled by ReadSupportContacts from the configuration key SupportEmail. It stays null if
        /// reading the configuration fails.
        /// </summary>
        public string SupportEmail
        {
            get => supportEmail;

            set
            {
                if (String.Equals(supportEmail, value, StringComparison.Ordinal))
                    return;

                supportEmail = value;

                RaisePropertyChanged(nameof(SupportEmail));
            }
        }

        public string SupportPhone
        {
            get => supportPhone;

            set
            {
                if (String.Equals(supportPhone, value, StringComparison.Ordinal))
                    return;

                supportPhone = value;

                RaisePropertyChanged(nameof(SupportPhone));
            }
        }

        /// <summary>
        /// Set to the "mailto:" prefix followed by the configured support email. The EOP support
        /// text uses it as its second placeholder.
        /// </summary>
        public string EmailSendCommandParameter
        {
            get => emailSendCommandParameter;

            set
            {
                if (String.Equals(emailSendCommandParameter, value, StringComparison.Ordinal))
                    return;

                emailSendCommandParameter = value;

                RaisePropertyChanged(nameof(EmailSendCommandParameter));
            }
        }

        #endregion

        #region Ctor

        /// <summary>
        /// Every dependency is checked with Guard before it is stored, so a missing registration
        /// fails here rather than later inside a command. InitializeCommands runs last, after
        /// featureService is assigned, because CanFormSend reads that service.
        /// </summary>
        public DiagnosticListViewModel(
            IMainWindowContext mainWindowContext,
            IDialogBoxService dialogBoxService,
            IFileStoreProvider fileStoreProvider,
            IDiagnosticsService diagnosticsService,
            INavigationService navigationService,
            IConfigurationManager configurationManager,
            ILocalizationService localizationService,
            IZipArchiveService zipArchiveService,
            IFileService fileService,
            IReportService reportService,
            Features.IFeatureService featureService)
        {
            Guard.ThrowIfNull(mainWindowContext, nameof(mainWindowContext));
            Guard.ThrowIfNull(dialogBoxService, nameof(dialogBoxService));
            Guard.ThrowIfNull(fileStoreProvider, nameof(fileStoreProvider));
            Guard.ThrowIfNull(diagnosticsService, nameof(diagnosticsService));
            Guard.ThrowIfNull(navigationService, nameof(navigationService));
            Guard.ThrowIfNull(configurationManager, nameof(configurationManager));
            Guard.ThrowIfNull(localizationService, nameof(localizationService));
            Guard.ThrowIfNull(zipArchiveService, nameof(zipArchiveService));
            Guard.ThrowIfNull(fileService, nameof(fileService));
            Guard.ThrowIfNull(reportService, nameof(reportService));
            Guard.ThrowIfNull(featureService, nameof(featureService));

            this.mainWindowContext = mainWindowContext;
            this.dialogBoxService = dialogBoxService;
            this.fileStoreProvider = fileStoreProvider;
            this.diagnosticsService = diagnosticsService;
            this.navigationService = navigationService;
            this.configurationManager = configurationManager;
            this.localizationService = localizationService;
            this.zipArchiveService = zipArchiveService;
            this.fileService = fileService;
            this.reportService = reportService;
            this.featureService = featureService;

            Logger = NullLogger.Instance;

            // Assigned through the setter, so a TitleText notification is raised as well.
            ViewTitle = localizationService.GetLocalizedText("DiagnosticListViewModel_ViewTitle");

            InitializeCommands();
        }

        #endregion

        #region IViewModel Methods

        public string ViewTitle
        {
            get => viewTitle;

            set
            {
                if (String.Equals(viewTitle, value, StringComparison.Ordinal))
                    return;

                viewTitle = value;

                // TitleText has no setter of its own and only reads ViewTitle, so it must be
                // raised here or views bound to it would keep the old title.
                RaisePropertyChanged(nameof(TitleText));
                RaisePropertyChanged(nameof(ViewTitle));
            }
        }

        /// <summary>
        /// Both family checks are recomputed from AppTypeTools on every read and raise no
        /// notification. Run uses them to choose how to format SupportText.
        /// </summary>
        public bool IsEop => AppTypeTools.GetCardFamilyByAppType() == CardFamily.Eop;

        public bool IsProIdPlus => AppTypeTools.GetCardFamilyByAppType() == CardFamily.ProId;

        public string SupportText
        {
            get => supportText;

            set
            {
                if (String.Equals(supportText, value, StringComparison.Ordinal))
                    return;

                supportText = value;

                RaisePropertyChanged(nameof(SupportText));
            }
        }

        /// <summary>
        /// The gate for most commands. While this view model is active, raising IsBusy reaches
        /// CustomOnPropertyChanged, which makes the commands re-query can-execute.
        /// </summary>
        public bool IsBusy
        {
            get => isBusy;

            set
            {
                if (isBusy == value)
                    return;

                isBusy = value;

                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Read straight from the main window context; this class raises no notification of its own
        /// for it.
        /// </summary>
        public bool IsStandardView => mainWindowContext.IsStandardView;

        #endregion

        #region Private methods

        /// <summary>
        /// ShowFile and ShowUrl are created without a can-execute delegate, so they stay enabled
        /// while IsBusy is true. Every command is also registered by name with a getter lambda.
        /// </summary>
        private void InitializeCommands()
        {
            RefreshCommand = new RelayCommand(RefreshTree, CanRefreshTree);

            ShowFileCommand = new RelayCommand<string>(ShowFile);

            ShowUrlCommand = new RelayCommand<string>(ShowUrl);

            CopyInfoTextToClipCommand = new RelayCommand(CopyInfoTextToClip, CanCopyInfoTextToClip);

            SaveInfoTextToFileCommand = new RelayCommand(SaveDiagnosticTextToFile, CanSaveDiagnosticTextToFile);

            FormSendCommand = new RelayCommand(FormSend, CanFormSend);

            EmailSendCommand = new RelayCommand<string>(EmailSend, CanEmailSend);

            RegisterCommand(nameof(RefreshCommand), () => RefreshCommand);
            RegisterCommand(nameof(ShowFileCommand), () => ShowFileCommand);
            RegisterCommand(nameof(ShowUrlCommand), () => ShowUrlCommand);
            RegisterCommand(nameof(CopyInfoTextToClipCommand), () => CopyInfoTextToClipCommand);
            RegisterCommand(nameof(SaveInfoTextToFileCommand), () => SaveInfoTextToFileCommand);
            RegisterCommand(nameof(FormSendCommand), () => FormSendCommand);
            RegisterCommand(nameof(EmailSendCommand), () => EmailSendCommand);
        }

        private bool CanRefreshTree()
        {
            return !IsBusy;
        }

        /// <summary>
        /// async void because the command action returns void. ConfigureAwait(true) resumes on the
        /// captured UI context.
        /// </summary>
        private async void RefreshTree()
        {
            await mainWindowContext.RefreshTree(true, default, true).ConfigureAwait(true);
        }

        /// <summary>
        /// Adds one subscription per call to each source, so calling Activate twice without a
        /// Deactivate in between makes each change raise twice.
        /// </summary>
        public void Activate()
        {
            mainWindowContext.PropertyChanged += CustomOnPropertyChanged;
            PropertyChanged += CustomOnPropertyChanged;
        }

        public void Deactivate()
        {
            mainWindowContext.PropertyChanged -= CustomOnPropertyChanged;
            PropertyChanged -= CustomOnPropertyChanged;
        }

        /// <summary>
        /// A missing file throws InvalidOperationException from GetFileNameInAppDirectory; it is
        /// logged and shown to the user in an error dialog. Every other failure, for example when
        /// the shell cannot open the path, is only logged.
        /// </summary>
        private void ShowFile(string fileName)
        {
            try
            {
                var fileFullName = GetFileNameInAppDirectory(fileName);

                Logger.Debug($"Zobrazení souboru {fileFullName}");

                // UseShellExecute lets the shell open the path by its file association instead of
                // starting it as a program directly.
                new Process { StartInfo = new ProcessStartInfo(fileFullName) { UseShellExecute = true } }.Start();
            }
            catch (InvalidOperationException e)
            {
                Logger.Error($"Chyba při zobrazení souboru {fileName}: {e.Message}", e);

                dialogBoxService.ShowError(mainWindowContext.MainWindow, e.Message);
            }
            catch (Exception e)
            {
                Logger.Error($"Chyba při zobrazení souboru {fileName}: {e.Message}", e);
            }
        }

        /// <summary>
        /// Resolves the name against the system store's directory. If fileName is rooted,
        /// Path.Combine returns it unchanged, so only relative names are confined to that
        /// directory.
        /// </summary>
        private string GetFileNameInAppDirectory(string fileName)
        {
            var systemFileStore = fileStoreProvider.GetSystemStore();

            var filePath = Path.Combine(systemFileStore.GetDirectory(), fileName);

            if (!File.Exists(filePath))
                throw new InvalidOperationException($"Soubor {fileName} nenalezen");

            return filePath;
        }

        /// <summary>
        /// Every failure is logged only; unlike ShowFile, no dialog is shown.
        /// </summary>
        private void ShowUrl(string url)
        {
            try
            {
                Logger.Debug($"Zobrazení URL {url}");

                new Process { StartInfo = new ProcessStartInfo(url) { UseShellExecute = true } }.Start();
            }
            catch (Exception e)
            {
                Logger.Error($"Chyba při zobrazení URL {url}: {e.Message}", e);
            }
        }

        private bool CanCopyInfoTextToClip()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Copy is disabled while IsBusy is true, so the progress message is never copied. Only the
        /// loaded text, or the empty string left by a failure, can be copied.
        /// </summary>
        private void CopyInfoTextToClip()
        {
            System.Windows.Clipboard.SetText(InfoText);
        }

        private bool CanSaveDiagnosticTextToFile()
        {
            return !IsBusy;
        }

        /// <summary>
        /// async void wrapper for the command. The awaited method catches every exception itself.
        /// </summary>
        private async void SaveDiagnosticTextToFile()
        {
            await SaveDiagnosticTextToFileAsync(InfoText).ConfigureAwait(true);
        }

        /// <summary>
        /// Catch order matters: the filtered CardException clause must come before the general one,
        /// and Exception must come last. A user cancellation is only logged. A wait timeout is
        /// ignored silently. Other CardException and Win32Exception errors show the localized
        /// save-failed text with an error icon. ApplicationException is passed on without extra
        /// text. Anything else shows the save-failed text with the default icon.
        /// </summary>
        private async Task SaveDiagnosticTextToFileAsync(string textContent)
        {
            try
            {
                // The export returns the name of the written file, which fills placeholder {0} of
                // the localized confirmation message.
                var fileName = await diagnosticsService.ExportToTextFileAsync(textContent, Constants.DefaultUiExportDiagnosticFileName).ConfigureAwait(true);

                var msg = string.Format(localizationService.GetLocalizedText("Messages_Info_DiagnosticsSaved"), fileName);
                Logger.Debug(msg);
                dialogBoxService.Show(mainWindowContext.MainWindow, msg,
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information, System.Windows.MessageBoxResult.OK);
            }
            catch (UserCancelledOperationException exc)
            {
                Logger.Debug("Uživatel stornoval uložení diagnostických dat do souboru.", exc);
            }
            catch (CardException e)
            when (e.Reason == CardExceptionReason.WaitTimeoutExpired)
            {
                // byla možnost stornovat
                return;
            }
            catch (CardException e)
            {
                diagnosticsService.HandleException(mainWindowContext.MainWindow,
                        localizationService.GetLocalizedText("Messages_Error_DiagnosticsSaveFailed"), e, System.Windows.MessageBoxImage.Error);
            }
            catch (Win32Exception e)
            {
                diagnosticsService.HandleException(mainWindowContext.MainWindow,
                        localizationService.GetLocalizedText("Messages_Error_DiagnosticsSaveFailed"), e, System.Windows.MessageBoxImage.Error);
            }
            catch (ApplicationException e)
            {
                diagnosticsService.HandleException(mainWindowContext.MainWindow, e, System.Windows.MessageBoxImage.Error);
            }
            catch (Exception e)
            {
                diagnosticsService.HandleException(mainWindowContext.MainWindow,
                        localizationService.GetLocalizedText("Messages_Error_DiagnosticsSaveFailed"), e);
            }
        }

        /// <summary>
        /// Requires both that the view is not busy and that the AllowSendDiagnostics feature is
        /// enabled.
        /// </summary>
        private bool CanFormSend()
        {
            return !IsBusy && featureService.IsEnabled<AllowSendDiagnostics>();
        }

        private void FormSend()
        {
            // The dialog receives the current InfoText under the key "InfoText" in the navigation
            // parameters.
            var args = new NavigationContext
            {
                Params = new Dictionary<string, object>
                {
                    { "InfoText", InfoText }
                }
            };

            navigationService.ShowDialog<ReportDiagnosticsView>(args, true);
        }

        /// <summary>
        /// The mailto parameter is ignored; only IsBusy decides.
        /// </summary>
        private bool CanEmailSend(string mailto)
        {
            return !IsBusy;
        }

        /// <summary>
        /// A '?' is appended, then a subject and body, each escaped with Uri.EscapeDataString so
        /// that spaces and non-ASCII letters become percent-encoded. The parameter must therefore
        /// carry no query of its own. InfoText is not put into the message.
        /// </summary>
        private void EmailSend(string mailto)
        {
            try
            {
                Logger.Debug($"Odeslání emailu s diagnostikou {mailto}");

                var bodyText = "doplňte kontaktní údaje, popis problému a vložte výsledky diagnostiky";

                new Process
                {
                    StartInfo = new ProcessStartInfo($"{mailto}?subject={Uri.EscapeDataString("Výsledky diagnostického textu k analýze")}&body={Uri.EscapeDataString(bodyText)}") { UseShellExecute = true }
                }.Start();
            }
            catch (Exception e)
            {
                Logger.Error($"Chyba při odeslání emailu s diagnostikou {mailto}: {e.Message}", e);
            }
        }

        /// <summary>
        /// Sets the progress text before IsBusy, so the copy and save commands are already disabled
        /// by the time any text could be acted on. Any exception empties InfoText and is logged.
        /// The finally block always clears IsBusy, which re-enables the commands.
        /// </summary>
        public async void Run(NavigationContext args)
        {
            try
            {
                InfoText = localizationService.GetLocalizedText("DiagnosticView_InfoTextProgress");

                IsBusy = true;

                // Must run before the formatting below, because the EOP support text takes
                // SupportEmail, EmailSendCommandParameter and SupportPhone as placeholders {0},
                // {1} and {2}. If reading them failed, the values are null and string.Format
                // inserts empty text for them.
                ReadSupportContacts();

                string supportText = null;

                if (featureService.IsEnabled<AllowSendDiagnostics>())
                {
                    supportText = localizationService.GetLocalizedText("DiagnosticListViewModel_SupportText");
                }
                else
                {
                    supportText = localizationService.GetLocalizedText("DiagnosticListViewModel_SupportText2");
                }

                if (IsEop)
                {
                    SupportText = string.Format(supportText, SupportEmail, EmailSendCommandParameter, SupportPhone);
                }

                // Formats with no arguments. A placeholder left in that resource would throw
                // FormatException into the catch block below. If neither family matches,
                // SupportText keeps its earlier value, which is empty at first.
                if (IsProIdPlus)
                {
                    SupportText = string.Format(supportText); // celý popisek pro pro-id+ je v resources
                }

                // CancellationToken.None means this read cannot be cancelled from here.
                var resultValue = await diagnosticsService.ReadDiagnosticsTextAsync(CancellationToken.None).ConfigureAwait(true);

                InfoText = resultValue;
            }
            catch (Exception exc)
            {
                InfoText = String.Empty;
                Logger.Error("Run() error !", exc);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// A configuration failure is logged as a warning and swallowed, so Run goes on with the
        /// previous contact values.
        /// </summary>
        private void ReadSupportContacts()
        {
            try
            {
                var (phoneNumber, tempEmail) = GetSupportContactInformation();
                SupportPhone = phoneNumber;
                SupportEmail = tempEmail;
                // Built even when the configured email is null, which gives just "mailto:".
                EmailSendCommandParameter = $"mailto:{tempEmail}";
            }
            catch (Exception e)
            {
                Logger.Warn($"Chyba při čtení kontaktů na podporu z konfigurace: {e.Message}", e);
            }
        }

        /// <summary>
        /// Returns the phone first and the email second; the caller deconstructs the tuple in that
        /// same order.
        /// </summary>
        private (string phoneNumber, string tempEmail) GetSupportContactInformation()
        {
            var tempEmail = configurationManager.GetConfiguredValue("SupportEmail");
            var phoneNumber = configurationManager.GetConfiguredValue("SupportPhone");

            return (phoneNumber, tempEmail);
        }

        #endregion

        #region CustomOnPropertyChanged

        /// <summary>
        /// Ignores which property changed. Any change on either source makes every registered
        /// command re-query its can-execute state.
        /// </summary>
        private void CustomOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaiseCanExecuteChanged();
        }

        #endregion

        private readonly IMainWindowContext mainWindowContext;
        private readonly IDialogBoxService dialogBoxService;
        private readonly IFileStoreProvider fileStoreProvider;
        private readonly IDiagnosticsService diagnosticsService;
        private readonly INavigationService navigationService;
        private readonly IConfigurationManager configurationManager;
        private readonly ILocalizationService localizationService;
        private readonly IZipArchiveService zipArchiveService;
        private readonly IFileService fileService;
        private readonly IReportService reportService;
        private readonly Features.IFeatureService featureService;

        RelayCommand refreshCommand;
        RelayCommand<string> showFileCommand;
        RelayCommand<string> showUrlCommand;
        RelayCommand copyAllToClipCommand;
        RelayCommand saveAllToFileCommand;
        RelayCommand reportSendCommand;
        RelayCommand<string> emailSendCommand;
        string supportEmail;
        string supportPhone;
        string emailSendCommandParameter;
        private ILogger logger;

        string viewTitle;
        string supportText = string.Empty;
        private bool isBusy;        
        /// <summary>
        /// Starts empty rather than null, so the copy command has a string to copy before Run ever
        /// sets the value.
        /// </summary>
        private string infoText = string.Empty;
    }
}
