/*
 * Runs the dialog that sends a diagnostics report to technical support and lets the user preview
 * the files it produces. Run must be called first: it loads the navigation text, prefills the
 * contact fields from user preferences, builds Properties and writes the diagnostics file in the
 * background. The send command creates a ticket, uploads the zipped attachments, closes the ticket
 * and then closes the window. The open commands rebuild the diagnostics file or the operational
 * zip and then open it in the shell. Every property change re-evaluates every command's
 * CanExecute. Activate and Deactivate attach and detach the main window context handler that
 * refreshes Properties.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Castle.Core.Logging;
using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Configuration;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Services.ApiGateways;
using Welmeno.CardManager.Views;

namespace Welmeno.CardManager.ViewModels;

/// <summary>
/// Gets its busy state and view mode from the shared main window context rather than holding its
/// own copies.
/// </summary>
public class ReportDiagnosticsViewModel : ViewModelBase, IReportDiagnosticsViewModel, IRunnableViewModel, IActivateAwareViewModel
{
    /// <summary>
    ///     Titulek titlebaru
    /// </summary>
    private string windowTitle;

    /// <summary>
    ///     Titulek hlavního pohledu
    /// </summary>
    private string viewTitle;

    private readonly IMainWindowContext mainWindowContext;
    private readonly IDialogBoxService dialogBoxService;
    private readonly ISupportServiceClient supportServiceClient;
    private readonly IDeviceInformationProvider deviceInformationProvider;
    private readonly IFileStoreProvider fileStoreProvider;
    private readonly IZipArchiveService zipArchiveService;
    private readonly IFileService fileService;
    private readonly IDiagnosticsService diagnosticsService;
    private readonly IConfigurationManager configurationManager;
    private readonly IReportService reportService;
    private readonly ILocalizationService localizationService;
    private readonly IUserPreferencesService userPreferencesService;

    /// <summary>
    /// Starts as NullLogger.Instance in the constructor, so logging calls succeed before a real
    /// logger is assigned.
    /// </summary>
    private ILogger logger;
    private IDialogViewHost host;
    private ReportDiagnosticsViewModelProperties properties;
    private ReportDiagnosticsViewModelCommands commands;
    private string firstName;
    private string lastName;
    private string email;
    private string phone;
    private string description;
    private bool allowProcessPersonalData;

    /// <summary>
    /// An empty value means the diagnostics text has not been loaded yet. SaveDiagnosticsFileAsync
    /// reads it from the service only in that case, so later saves reuse the same text.
    /// </summary>
    private string infoText = string.Empty;
    private bool appendLogDiagnostic = true;
    private bool appendLog = true;

    /// <summary>
    ///     Nastavuje zobrazení tlačítka pro systémový titlebar
    /// </summary>
    public string TitleImage => "GeneralImage";

    /// <summary>
    ///     Titulek pro titlebar
    /// </summary>
    public string WindowTitle
    {
        get => windowTitle;
        set
        {
            // Returning on an unchanged value also avoids a needless round of CanExecute
            // re-evaluation, because RaisePropertyChanged is overridden to trigger one.
            if (string.Equals(windowTitle, value, StringComparison.Ordinal)) return;
            windowTitle = value;
            RaisePropertyChanged(nameof(WindowTitle));
        }
    }

    /// <summary>
    ///     Nadpis hlavního okna
    /// </summary>
    public string ViewTitle
    {
        get => viewTitle;
        set
        {
            if (string.Equals(viewTitle, value, StringComparison.Ordinal)) return;
            viewTitle = value;
            RaisePropertyChanged(nameof(ViewTitle));
        }
    }

    /// <summary>
    ///     Příznak, že systém zaneprázdněný systém
    /// </summary>
    public bool IsBusy => mainWindowContext.IsBusy;

    /// <summary>
    ///     Příznak, že jde o standardní zobrazení
    /// </summary>
    public bool IsStandardView => mainWindowContext.IsStandardView;

    /// <summary>
    ///     Logger
    /// </summary>
    public ILogger Logger
    {
        get => logger;
        set
        {
            if (Equals(logger, value)) return;
            logger = value;
            RaisePropertyChanged(nameof(Logger));
        }
    }

    /// <summary>
    ///     Host
    /// </summary>
    public IDialogViewHost Host
    {
        get => host;
        set
        {
            if (Equals(host, value)) return;
            host = value;
            RaisePropertyChanged(nameof(Host));
        }
    }

    /// <summary>
    /// Stays null until MapProperties runs from Run or from a context change. The send and open
    /// commands dereference Properties.ReportFilesProperties.
    /// </summary>
    public ReportDiagnosticsViewModelProperties Properties
    {
        get => properties;
        set
        {
            if (Equals(properties, value)) return;
            properties = value;
            RaisePropertyChanged(nameof(Properties));
        }
    }

    public ReportDiagnosticsViewModelCommands Commands
    {
        get => commands;
        set
        {
            if (Equals(commands, value)) return;
            commands = value;
            RaisePropertyChanged(nameof(Commands));
        }
    }

    /// <summary>
    /// The Display names and prompts label the form fields. The four contact fields are prefilled
    /// from user preferences in Run and written back on send and on cancel.
    /// </summary>
    [Display(Name = "Jméno", Prompt = "Jméno")]
    public string FirstName
    {
        get => firstName;
        set
        {
            if (string.Equals(firstName, value, StringComparison.Ordinal)) return;
            firstName = value;
            RaisePropertyChanged(nameof(FirstName));
        }
    }

    [Display(Name = "Příjmení", Prompt = "Příjmení")]
    public string LastName
    {
        get => lastName;
        set
        {
            if (string.Equals(lastName, value, StringComparison.Ordinal)) return;
            lastName = value;
            RaisePropertyChanged(nameof(LastName));
        }
    }

    [Display(Name = "Email", Prompt = "Email")]
    public string Email
    {
        get => email;
        set
        {
            if (string.Equals(email, value, StringComparison.Ordinal)) return;
            email = value;
            RaisePropertyChanged(nameof(Email));
        }
    }

    [Display(Name = "Telefon", Prompt = "Telefon")]
    public string Phone
    {
        get => phone;
        set
        {
            if (string.Equals(phone, value, StringComparison.Ordinal)) return;
            phone = value;
            RaisePropertyChanged(nameof(Phone));
        }
    }

    [Display(Name = "Popis problému", Prompt = "Popis problému")]
    public string Description
    {
        get => description;
        set
        {
            if (string.Equals(description, value, StringComparison.Ordinal)) return;
            description = value;
            RaisePropertyChanged(nameof(Description));
        }
    }

    public string InfoText
    {
        get => infoText;
        set
        {
            if (string.Equals(infoText, value, StringComparison.Ordinal)) return;
            infoText = value;
            RaisePropertyChanged(nameof(InfoText));
        }
    }

    /// <summary>
    /// Has a default of true. No shown method reads it; AppendLog is the flag that is passed to the
    /// report service's file lists.
    /// </summary>
    public bool AppendLogDiagnostic
    {
        get => appendLogDiagnostic;
        set
        {
            if (appendLogDiagnostic == value) return;
            appendLogDiagnostic = value;
            RaisePropertyChanged(nameof(AppendLogDiagnostic));
        }
    }

    public bool AppendLog
    {
        get => appendLog;
        set
        {
            if (appendLog == value) return;
            appendLog = value;
            RaisePropertyChanged(nameof(AppendLog));
        }
    }

    /// <summary>
    /// Acts as a consent switch: the send command stays disabled until this is true.
    /// </summary>
    public bool AllowProcessPersonalData
    {
        get => allowProcessPersonalData;
        set
        {
            if (allowProcessPersonalData == value) return;
            allowProcessPersonalData = value;
            RaisePropertyChanged(nameof(AllowProcessPersonalData));
        }
    }

    /// <summary>
    /// Rejects every null dependency before storing any. It then sets up logging, the window title
    /// and the commands, in that order.
    /// </summary>
    public ReportDiagnosticsViewModel(IMainWindowContext mainWindowContext, IDialogBoxService dialogBoxService,
        ISupportServiceClient supportServiceClient, IDeviceInformationProvider deviceInformationProvider,
        IFileStoreProvider fileStoreProvider, IZipArchiveService zipArchiveService, IFileService fileService,
        IDiagnosticsService diagnosticsService, IConfigurationManager configurationManager,
        IReportService reportService, ILocalizationService localizationService,
        IUserPreferencesService userPreferencesService)
    {
        Guard.ThrowIfNull(mainWindowContext, nameof(mainWindowContext));
        Guard.ThrowIfNull(dialogBoxService, nameof(dialogBoxService));
        Guard.ThrowIfNull(supportServiceClient, nameof(supportServiceClient));
        Guard.ThrowIfNull(deviceInformationProvider, nameof(deviceInformationProvider));
        Guard.ThrowIfNull(fileStoreProvider, nameof(fileStoreProvider));
        Guard.ThrowIfNull(zipArchiveService, nameof(zipArchiveService));
        Guard.ThrowIfNull(fileService, nameof(fileService));
        Guard.ThrowIfNull(diagnosticsService, nameof(diagnosticsService));
        Guard.ThrowIfNull(configurationManager, nameof(configurationManager));
        Guard.ThrowIfNull(reportService, nameof(reportService));
        Guard.ThrowIfNull(localizationService, nameof(localizationService));
        Guard.ThrowIfNull(userPreferencesService, nameof(userPreferencesService));

        this.mainWindowContext = mainWindowContext;
        this.dialogBoxService = dialogBoxService;
        this.supportServiceClient = supportServiceClient;
        this.deviceInformationProvider = deviceInformationProvider;
        this.fileStoreProvider = fileStoreProvider;
        this.zipArchiveService = zipArchiveService;
        this.fileService = fileService;
        this.diagnosticsService = diagnosticsService;
        this.configurationManager = configurationManager;
        this.reportService = reportService;
        this.localizationService = localizationService;
        this.userPreferencesService = userPreferencesService;

        Logger = NullLogger.Instance;
        // Copied once, so later changes to the main window's title are not reflected here.
        WindowTitle = mainWindowContext.MainWindow.Title;

        // Commands are created last, which is why RaisePropertyChanged must handle a null Commands
        // during the setter calls above.
        InitializeCommands();
    }

    private void InitializeCommands()
    {
        Commands = new ReportDiagnosticsViewModelCommands
        {
            // CancelCommand
            CancelButtonCommand = new RelayCommand(CancelDiagnostics, CanCancelDiagnostics),

            // SendDiagnosticsCommand
            SendDiagnosticsCommand = new AsyncRelayCommand(SendDiagnostics, CanSendDiagnostics),

            // OpenFileCommand
            OpenFileCommand = new RelayCommand<string>(OpenFile, CanOpenFile),

            // OpenDiagnosticFileCommand
            OpenDiagnosticFileCommand = new RelayCommand(OpenDiagnosticFile, CanOpenDiagnosticFile),

            // OpenOperationalFileCommand
            OpenOperationalFileCommand = new RelayCommand(OpenOperationalFile, CanOpenOperationalFile),
        };
    }

    /// <summary>
    /// Makes any property change, such as ticking AllowProcessPersonalData, immediately re-enable
    /// or disable the buttons.
    /// </summary>
    protected override void RaisePropertyChanged(string? propertyName = null)
    {
        base.RaisePropertyChanged(propertyName);
        // The null check covers property changes raised in the constructor before
        // InitializeCommands has run.
        Commands?.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// An async void wrapper lets Run start the file write without waiting for it.
    /// ConfigureAwait(true) resumes on the calling context, so the InfoText change notification is
    /// raised there.
    /// </summary>
    private async void SaveDiagnosticsFile(string filePath)
    {
        await SaveDiagnosticsFileAsync(filePath).ConfigureAwait(true);
    }

    private async Task SaveDiagnosticsFileAsync(string filePath)
    {
        // The diagnostics text is fetched only when InfoText is null or empty. A failed read is
        // logged and the method returns without writing anything.
        if (string.IsNullOrEmpty(InfoText))
            try
            {
                var text = await diagnosticsService.ReadDiagnosticsTextAsync(CancellationToken.None)
                    .ConfigureAwait(true);
                InfoText = text;
            }
            catch (Exception exc)
            {
                Logger.Error($"ReadDiagnosticsTextAsync error: {exc.Message}", exc);
                return;
            }

        try
        {
            // This writes InfoText, which may be text passed in through Run rather than freshly
            // read diagnostics. A write failure is only logged, so callers carry on.
            await fileService.WriteTextFileAsync(filePath, InfoText, CancellationToken.None).ConfigureAwait(true);
        }
        catch (Exception exc)
        {
            Logger.Error("SaveDiagnosticFile() error! " + (filePath ?? string.Empty), exc);
        }
    }

    private bool CanCancelDiagnostics()
    {
        return true;
    }

    /// <summary>
    /// Contact details are saved even when the user cancels, so they are prefilled next time.
    /// </summary>
    private void CancelDiagnostics()
    {
        SaveUserPreferences();
        Host.CloseWindow(MessageBoxResult.Cancel);
    }

    private bool CanSendDiagnostics()
    {
        // For example, a valid form with the consent box unticked keeps the button disabled. So
        // does a busy main window or any validation error.
        return !IsBusy && AllowProcessPersonalData && !HasErrors;
    }

    /// <summary>
    /// The steps must run in order: the ticket id returned by CreateTicketAsync is needed for the
    /// attachment and EndTicket calls. Any exception, including one after the ticket was created,
    /// goes to HandleSendDiagnosticsError and leaves the window open.
    /// </summary>
    private async Task SendDiagnostics()
    {
        try
        {
            SaveUserPreferences();

            var deviceInfo = deviceInformationProvider.GetDeviceInfo();
            var request = new CreateTicketRequest
            {
                ContactInfo = new ContactInformation
                {
                    Phone = Phone,
                    Email = Email,
                    FirstName = FirstName,
                    LastName = LastName,
                },
                Description = Description,
                SystemInfo = new SystemInformation
                {
                    ApplicationId = deviceInfo.AppId,
                    DeviceId = string.Empty,
                    ApplicationVersion = deviceInfo.AppVersion,
                    OsVersion = deviceInfo.OsVersion,
                },
            };

            var response = await supportServiceClient.CreateTicketAsync(request).ConfigureAwait(true);
            var ticketId = response.TicketId;

            // Attachments
            var attachmentsList = reportService.GetAttachmentsFilesList(AppendLog, Properties.ReportFilesProperties);
            // An upload happens only when the report service returns a non-empty list. All files
            // are compressed into one zip under a fixed constant name.
            if (attachmentsList != null && attachmentsList.Any())
            {
                var zippedData = zipArchiveService.Compress(attachmentsList);
                await supportServiceClient.AddAttachment(ticketId, Constants.AttachmentsZipFileName, zippedData)
                    .ConfigureAwait(true);
            }

            await supportServiceClient.EndTicket(ticketId)
                .ConfigureAwait(true);

            // The localized success text receives Environment.NewLine as its only format argument,
            // to break the message across lines.
            dialogBoxService.Show(Host,
                string.Format(localizationService.GetLocalizedText("ReportDiagnosticsView_DialogWindow_SendDiagnosticsSuccess"),
                    Environment.NewLine),
                MessageBoxButton.OK,
                MessageBoxImage.Information,
                MessageBoxResult.OK);

            Logger.Info($"Odeslání informací do systému technické podpory pod ticketId={ticketId} úspěšně dokončeno");

            // The window is closed only on this success path, with an OK result.
            Host.CloseWindow(MessageBoxResult.OK);
        }
        catch (Exception exc)
        {
            HandleSendDiagnosticsError(exc);
        }
    }

    private bool CanOpenFile(string fileName)
    {
        return !IsBusy;
    }

    /// <summary>
    /// A missing file is logged and reported with a not-found dialog instead of starting a process.
    /// Any other failure is logged and shown with the exception message.
    /// </summary>
    private void OpenFile(string fileName)
    {
        try
        {
            Logger.Debug($"Zobrazení souboru {fileName}");
            if (!File.Exists(fileName))
            {
                Logger.Warn("Logovací soubor '" + (fileName ?? string.Empty) + "' nebyl nalezen");
                dialogBoxService.ShowError(Host,
                    string.Format(localizationService.GetLocalizedText("ReportDiagnosticsView_DialogWindow_FileNotFound"),
                        fileName ?? string.Empty));
                return;
            }

            // UseShellExecute hands the path to the shell, so a data file opens in its associated
            // application rather than being run as an executable.
            var info = new ProcessStartInfo(fileName)
            {
                UseShellExecute = true,
            };
            System.Diagnostics.Process.Start(info);
        }
        catch (Exception exc)
        {
            Logger.Error("Chyba při zobrazení souboru " + (fileName ?? string.Empty) + ": " + exc.Message, exc);
            dialogBoxService.ShowError(Host,
                string.Format(localizationService.GetLocalizedText("ReportDiagnosticsView_DialogWindow_OpeningFileError"),
                    fileName ?? string.Empty, exc.Message));
        }
    }

    private bool CanOpenDiagnosticFile()
    {
        return !IsBusy;
    }

    /// <summary>
    /// Rewrites the diagnostics file before opening it. SaveDiagnosticsFileAsync handles its own
    /// errors, so after a failed write OpenFile still runs and shows whatever is at the path, or
    /// its not-found message.
    /// </summary>
    private async void OpenDiagnosticFile()
    {
        // This call sits outside the try block, so it depends on Properties having been set by
        // Run.
        var diagFilePath = reportService.GetDiagnosticFileName(Properties.ReportFilesProperties);
        try
        {
            await SaveDiagnosticsFileAsync(diagFilePath).ConfigureAwait(true);
            OpenFile(diagFilePath);
        }
        catch (Exception exc)
        {
            Logger.Error("Chyba při zobrazení souboru " + (diagFilePath ?? string.Empty) + ": " + exc.Message, exc);
            dialogBoxService.ShowError(Host,
                string.Format(localizationService.GetLocalizedText("ReportDiagnosticsView_DialogWindow_OpeningFileError"),
                    diagFilePath ?? string.Empty, exc.Message));
        }
    }

    private bool CanOpenOperationalFile()
    {
        return !IsBusy;
    }

    /// <summary>
    /// Builds a fresh zip from the operational file list each time, writes it to the configured
    /// path and opens it. The file list is chosen with the same AppendLog flag used when sending.
    /// </summary>
    private async void OpenOperationalFile()
    {
        var zipFilePath = Properties.ReportFilesProperties.OperationalZipFilePath;
        try
        {
            var attachmentsList = reportService.GetOperationalFilesList(AppendLog, Properties.ReportFilesProperties);
            var zippedData = zipArchiveService.Compress(attachmentsList);

            await fileService.WriteFileAsync(zipFilePath, zippedData, CancellationToken.None).ConfigureAwait(true);
            OpenFile(zipFilePath);
        }
        catch (Exception exc)
        {
            Logger.Error("Chyba při zobrazení souboru " + (zipFilePath ?? string.Empty) + ": " + exc.Message, exc);
            dialogBoxService.ShowError(Host,
                string.Format(localizationService.GetLocalizedText("ReportDiagnosticsView_DialogWindow_OpeningFileError"),
                    zipFilePath ?? string.Empty, exc.Message));
        }
    }

    /// <summary>
    /// Uses two fallback levels. The normal error text shows the support phone and email. If
    /// building or showing that text throws, a generic message without contacts is shown instead.
    /// </summary>
    private void HandleSendDiagnosticsError(Exception exc)
    {
        Logger.Error("Error during sending diagnostics report", exc);
        try
        {
            var (supportPhone, supportEmail) = GetSupportContactInformation();

            dialogBoxService.ShowError(Host,
                string.Format(localizationService.GetLocalizedText("ReportDiagnosticsView_DialogWindow_SendDiagnosticsError"), supportPhone,
                    supportEmail));
        }
        catch (Exception newExc)
        {
            Logger.Warn("Chyba při načítání SupportContact z konfigurace: " + newExc.Message, exc);

            dialogBoxService.ShowError(Host, localizationService.GetLocalizedText("ReportDiagnosticsView_DialogWindow_SendDiagnosticsError2"));
        }
    }

    /// <summary>
    /// If either configuration read throws, both values become "NA", so callers always get a usable
    /// pair.
    /// </summary>
    private (string SupportPhone, string SupportEmail) GetSupportContactInformation()
    {
        try
        {
            // The email is read before the phone; a failure on either discards both.
            var supportEmail = configurationManager.GetConfiguredValue("SupportEmail");

            return (configurationManager.GetConfiguredValue("SupportPhone"), supportEmail);
        }
        catch (Exception exc)
        {
            Logger.Warn("Chyba při čtení kontaktů na podporu z konfigurace: " + exc.Message, exc);
            return ("NA", "NA");
        }
    }

    /// <summary>
    /// Order matters here. InfoText must be set before the file is saved so the passed text is
    /// reused, and MapProperties must run before GetDiagnosticFileName reads Properties. The file
    /// save is not awaited, so Run returns before the write finishes.
    /// </summary>
    public void Run(NavigationContext args)
    {
        Logger.Debug("Executing method RUN");
        // The == true comparison treats a null args or null Params like a missing key.
        if (args?.Params?.ContainsKey("InfoText") == true)
        {
            // ContainsKey was checked first, so First finds a match. A null value sets InfoText to
            // null, which the save then treats as empty and reads the diagnostics text itself.
            var param = args.Params.First(x => x.Key == "InfoText");
            InfoText = param.Value?.ToString();
        }

        ReadUserPreferences();
        MapProperties();

        var diagFilePath = reportService.GetDiagnosticFileName(Properties.ReportFilesProperties);
        SaveDiagnosticsFile(diagFilePath);
    }

    /// <summary>
    /// Replaces the whole Properties object on each call, reloading the report file settings and
    /// localized texts, so a language change shows up after a context refresh.
    /// </summary>
    private void MapProperties()
    {
        var reportFilesProperties = reportService.GetProperties();
        Properties = new ReportDiagnosticsViewModelProperties
        {
            ViewTitle = localizationService.GetLocalizedText("ReportDiagnosticsView_Title"),
            SendDiagnosticsButtonText = localizationService.GetLocalizedText("ReportDiagnosticsView_Button_Send"),
            CancelButtonText = localizationService.GetLocalizedText("Common_Cancel"),
            ReportFilesProperties = reportFilesProperties,
        };
    }

    /// <summary>
    /// A missing UserInfo leaves all four fields null. Failures are only logged, so the dialog
    /// still opens with empty fields.
    /// </summary>
    private void ReadUserPreferences()
    {
        try
        {
            var prefs = userPreferencesService.GetPreferences();
            FirstName = prefs.UserInfo?.FirstName;
            LastName = prefs.UserInfo?.LastName;
            Email = prefs.UserInfo?.Email;
            Phone = prefs.UserInfo?.Phone;
        }
        catch (Exception exc)
        {
            Logger.Warn("ReadUserPreferences failed!", exc);
        }
    }

    /// <summary>
    /// Loads the current preferences and replaces only UserInfo, so other stored preferences are
    /// kept. Failures are logged and do not block sending or cancelling.
    /// </summary>
    private void SaveUserPreferences()
    {
        try
        {
            var prefs = userPreferencesService.GetPreferences();
            prefs.UserInfo = new UserInfo
            {
                FirstName = FirstName,
                LastName = LastName,
                Email = Email,
                Phone = Phone,
            };
            userPreferencesService.SavePreferences(prefs);
        }
        catch (Exception exc)
        {
            Logger.Warn("SaveUserPreferences failed!", exc);
        }
    }

    /// <summary>
    /// Any main window context change rebuilds Properties and re-queries the commands, so
    /// busy-state changes enable or disable the buttons.
    /// </summary>
    private void MainWindowContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        MapProperties();
        RaiseCanExecuteChanged();
        RaisePropertyChanged(nameof(IsStandardView));
    }

    /// <summary>
    /// Each call adds the handler again, so calls must be paired one-to-one with Deactivate to
    /// avoid duplicate refreshes.
    /// </summary>
    public void Activate()
    {
        mainWindowContext.PropertyChanged += MainWindowContext_PropertyChanged;
    }

    /// <summary>
    /// Detaching stops the long-lived context from calling into a dialog that is no longer active.
    /// </summary>
    public void Deactivate()
    {
        mainWindowContext.PropertyChanged -= MainWindowContext_PropertyChanged;
    }
}
