/*
 * Backs the user preferences dialog for the two logging switches. Run loads the stored values into
 * LogInfo and LogDebug. The commit command writes them back through the preferences service and
 * closes the host with OK, while cancel closes it with Cancel and saves nothing. Labels, titles
 * and commands are set once at construction, and Host must be assigned before either command runs
 * because both dereference it.
 */
using Castle.Core.Logging;
using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Resources;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Views;
using System.ComponentModel;
using System.Windows;

// PropertyChanged.Fody weaves only this class: the other view models raise their notifications themselves.
[assembly: PropertyChanged.FilterType("Welmeno.CardManager.ViewModels.UserPreferencesViewModel")]

namespace Welmeno.CardManager.ViewModels;

public class UserPreferencesViewModel : INotifyPropertyChanged, IUserPreferencesViewModel, IDialogViewModel
{
    private readonly IUserPreferencesService userPreferencesService;
    private readonly IMainWindowContext mainWindowContext;
    private readonly ILocalizationService localizationService;

    public string TitleImage => "GeneralImage";

    public string? ViewTitle { get; set; }

    public bool LogInfo { get; set; }

    public bool LogDebug { get; set; }

    /// <summary>
    /// Whether the debug option may be ticked; only code in this assembly, such as the built-in
    /// LogInfo handler, can change it.
    /// </summary>
    public bool LogDebugEnabled { get; internal set; }

    public bool IsCommitButtonVisible { get; set; }

    public bool IsCancelButtonVisible { get; set; }

    public string? CommitButtonText { get; set; }

    public string? CancelButtonText { get; set; }

    public RelayCommand? CommitButtonCommand { get; set; }

    public RelayCommand? CancelButtonCommand { get; set; }

    /// <summary>
    /// Built-in handler: clearing LogInfo also clears LogDebug and disables the debug option, so
    /// debug logging is never saved without info logging. It sees the change because the
    /// PropertyChanged.Fody weaver makes the LogInfo setter raise PropertyChanged.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged = (o, e) =>
    {
        if (o is UserPreferencesViewModel viewModel && e.PropertyName == nameof(LogInfo))
        {
            if (!viewModel.LogInfo)
            {
                viewModel.LogDebug = false;
            }
            viewModel.LogDebugEnabled = viewModel.LogInfo;
        }
    };

    public UserPreferencesViewModel(
        IUserPreferencesService userPreferencesService,
        IMainWindowContext mainWindowContext,
        ILocalizationService localizationService)
    {
        Guard.ThrowIfNull(userPreferencesService, nameof(userPreferencesService));
        Guard.ThrowIfNull(mainWindowContext, nameof(mainWindowContext));
        Guard.ThrowIfNull(localizationService, nameof(localizationService));

        this.userPreferencesService = userPreferencesService;
        this.mainWindowContext = mainWindowContext;
        this.localizationService = localizationService;

        // Starts with a no-op logger, so logging calls work even if nothing replaces Logger
        // afterwards.
        Logger = NullLogger.Instance;

        InitializeProperties();
    }

    public ILogger Logger { get; set; }

    private void InitializeProperties()
    {
        // Looked up through the localization service by resource name rather than read straight
        // from StringResources.
        ViewTitle = localizationService.GetLocalizedText(nameof(StringResources.UserPreferencesView_Title));

        // Copies the main window's title at construction; later changes to that title are not
        // reflected here.
        WindowTitle = mainWindowContext.MainWindow.Title;
        CommitButtonText = localizationService.GetLocalizedText(nameof(StringResources.Common_Confirm));
        CancelButtonText = localizationService.GetLocalizedText(nameof(StringResources.Common_Cancel));

        IsCommitButtonVisible = true;
        IsCancelButtonVisible = true;

        CommitButtonCommand = new RelayCommand(SaveUserPreferences);
        CancelButtonCommand = new RelayCommand(CancelView);
    }

    private void CancelView()
    {
        Host!.CloseWindow(MessageBoxResult.Cancel);
    }

    private void ReadUserPreferences()
    {
        var preferences = userPreferencesService.GetPreferences();

        // LogInfo is assigned before LogDebug, so the stored debug value is applied after any
        // clearing the LogInfo handler performs.
        LogInfo = preferences.LogInfo;
        LogDebug = preferences.LogDebug;
    }

    private void SaveUserPreferences()
    {
        // The stored preferences are read again and only the two log flags are overwritten, so any
        // other values in that object are saved back as they were read.
        var preferences = userPreferencesService.GetPreferences();

        preferences.LogInfo = LogInfo;
        preferences.LogDebug = LogDebug;

        userPreferencesService.SavePreferences(preferences);
        Host!.CloseWindow(MessageBoxResult.OK);
    }

    public void Run(NavigationContext args)
    {
        ReadUserPreferences();
    }

    /// <summary>
    /// Nothing blocks closing the dialog, and Stop has no cleanup to do.
    /// </summary>
    public bool QueryStop() => true;

    public void Stop()
    { }
    
    public string? WindowTitle { get; set; }
    public IDialogViewHost? Host { get; set; }
}
