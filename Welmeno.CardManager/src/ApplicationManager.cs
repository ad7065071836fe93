/*
 * Drives the application's lifetime once the container exists: RunApp logs version details, then
 * shows the main window and starts its view model. The window is resolved from the service locator
 * on first use and cached in mainWindow, so every method works with one instance. Closing goes
 * through QueryCloseApp, which the window's Closing handler calls. It asks for confirmation when a
 * chip operation cannot be cancelled, then lets the active runnable view model veto, and remembers
 * a positive answer. CloseApp stops that view model and closes the window, which re-enters
 * QueryCloseApp through that handler.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using Castle.Core.Logging;
using Welmeno.CardManager.Infrastructure;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.ViewModels;
using Welmeno.Castle.Extensions.Aspects;

namespace Welmeno.CardManager
{
    [LoggingAspect]
    public class ApplicationManager : IApplicationManager
    {
        private readonly IServiceLocator serviceLocator;
        private readonly INavigationService navigationService;
        private readonly ISingleApplicationInstanceService singleApplicationInstanceService;
        private readonly IDialogBoxService dialogBoxService;
        private readonly IAppVersionProvider appVersionProvider;

        /// <summary>
        /// Once true it is never reset, so every later QueryCloseApp returns true without asking.
        /// CloseApp(false) sets it before closing to skip the confirmation.
        /// </summary>
        private bool queryCloseConfirmed;

        /// <summary>
        /// Public and settable, so it can be replaced after construction. Until then NullLogger
        /// discards messages, so the direct Logger. calls do not throw.
        /// </summary>
        public ILogger? Logger { get; set; }
        private MainWindow? mainWindow;

        public ApplicationManager(IServiceLocator serviceLocator,
            INavigationService navigationService,
            ISingleApplicationInstanceService singleApplicationInstanceService,
            IDialogBoxService dialogBoxService,
            IAppVersionProvider appVersionProvider)
        {
            Guard.ThrowIfNull(serviceLocator, nameof(serviceLocator));
            Guard.ThrowIfNull(navigationService, nameof(navigationService));
            Guard.ThrowIfNull(singleApplicationInstanceService, nameof(singleApplicationInstanceService));
            Guard.ThrowIfNull(dialogBoxService, nameof(dialogBoxService));
            Guard.ThrowIfNull(appVersionProvider, nameof(appVersionProvider));

            this.serviceLocator = serviceLocator;
            this.navigationService = navigationService;
            this.singleApplicationInstanceService = singleApplicationInstanceService;
            this.dialogBoxService = dialogBoxService;
            this.appVersionProvider = appVersionProvider;

            Logger = NullLogger.Instance;
        }

        public void RunApp()
        {
            IAssemblyLocationProvider assemblyLocationProvider = new AssemblyLocationProvider();
            IAssemblyFileNameProvider assemblyFileNameProvider = new AssemblyFileNameProvider(assemblyLocationProvider);
            IAssemblyVersionProvider assemblyVersionProvider = new AssemblyVersionProvider();

            string pathToContentRoot = assemblyLocationProvider.GetLocation();
            Assembly assembly = typeof(DefaultWindsorInstaller).Assembly;
            string exePath = assemblyFileNameProvider.GetFileName(assembly);
            string assemblyVersion = assemblyVersionProvider.GetVersion(assembly);
            // Throws FileNotFoundException if exePath does not exist, and that exception escapes
            // RunApp before any window is shown.
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(exePath);
            string fileVersionStr = fileVersion.FileVersion;
            string productVersionStr = fileVersion.ProductVersion;

            Logger?.Info($"{nameof(CardManager)} start - {nameof(RunApp)}, assemblyVersion={assemblyVersion}, fileVersion={fileVersionStr}, productVersion={productVersionStr}, pathToContentRoot={pathToContentRoot}");
          

            // Failures inside are caught and logged, so reading the version never stops the window
            // from showing.
            LogApplicationVersion();
            bool firstInstance = CheckFirstInstance();

            if (!firstInstance)
            {
                ShowSecondInstance();
                return;
            }

            ShowMainWindow();
        }

        private void LogApplicationVersion()
        {
            try
            {
                string appVersionInstall = appVersionProvider.GetCurrentVersion();
                string appVersionExe = appVersionProvider.GetExeVersion();

                Logger.Info("Spuštění aplikace");
                Logger.Info($"Verze instalačního balíku: {appVersionInstall}");
                Logger.Info($"Verze programu: {appVersionExe}");

            } catch (Exception ex)
            {
                Logger.Error($"Chyba při čtení vere aplikace: {ex.Message}", ex);
            }
        }

        public bool QueryCloseApp()
        {
            if (queryCloseConfirmed)
            {
                return true;
            }

            // lze zavolat dvakrát, první přijde z MainWindow, druhý z tlačítka "Ukončit" v rámci MainVindow - tedy myslíme si, že toto je OK

            mainWindow = GetMainWindow();
            // Only a true answer is cached; after a refusal, the next close attempt asks again.
            queryCloseConfirmed = QueryStop(mainWindow);
            return queryCloseConfirmed;
        }

        public void CloseApp(bool shouldQuery = true)
        {
            if (!shouldQuery)
            {
                queryCloseConfirmed = true;
            }

            mainWindow = GetMainWindow();
            var runnableViewModel = TryGetRunnableViewModel(mainWindow);
            // Stop runs before Close, so the content view model is already stopped when the
            // window's Closing handler calls QueryCloseApp.
            runnableViewModel?.Stop();
            mainWindow.Close();
        }

        private bool CheckFirstInstance()
        {
            return true;
        }

        private void ShowSecondInstance()
        {
            MessageBox.Show("Aplikace je již spuštěna, nelze spustit druhou instanci.");
        }

        private void ShowView()
        {
            mainWindow!.Show();
        }

        private IMainWindowViewModel? TryGetMainViewModel(MainWindow window)
        {
            if (window.DataContext is IMainWindowViewModel mainWindowViewModel)
            {
                return mainWindowViewModel;
            }

            return null;
        }

        /// <summary>
        /// Walks two levels of DataContext. The main view model's content view must hold a
        /// ContentBaseViewModel, whose own content view must hold an IRunnableViewModel. If any
        /// link is missing or of another type, the result is null.
        /// </summary>
        private IRunnableViewModel? TryGetRunnableViewModel(MainWindow window)
        {
            if (window.DataContext is IMainWindowViewModel mainWindowViewModel)
            {
                if (mainWindowViewModel.ContentView?.DataContext is ContentBaseViewModel contentBaseViewModel
                    && contentBaseViewModel.ContentView?.DataContext is IRunnableViewModel runnableViewModel)
                {
                    return runnableViewModel;
                }
            }

            return null;
        }

        private bool QueryStop(MainWindow window)
        {
            IMainWindowViewModel? mainWindowViewModel = TryGetMainViewModel(window);
            if (mainWindowViewModel is not null)
            {
                // The dialog appears only while busy with the cancel button hidden, for example
                // IsBusy true and IsBusyCancelButtonVisible false. With the button visible, or
                // when not busy, the dialog is skipped.
                if (IsRunningNotCancellableOperation(mainWindowViewModel))
                {
                    mainWindow = GetMainWindow();
                    string question = "Probíhá komunikace s čipem karty. Ukončení aplikace může zanechat data čipu v nekonzistentním stavu. Čip karty pak může být nefunkční. Doporučuje se vyčkat na dokončení komunikace s čipem. " + Environment.NewLine +
                                      "Chcete přesto aplikaci ukončit?";
                    MessageBoxResult dialogBoxShowResult = dialogBoxService.Show(mainWindow!, question, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
                    // Only No vetoes here; Yes continues to the runnable view model's own
                    // QueryStop.
                    if (dialogBoxShowResult == MessageBoxResult.No)
                    {
                        return false;
                    }
                }
            }

            IRunnableViewModel? runnableViewModel = TryGetRunnableViewModel(window);
            // With no runnable view model, closing is allowed.
            return runnableViewModel?.QueryStop() ?? true;
        }

        private static bool IsRunningNotCancellableOperation(IMainWindowViewModel mainWindowViewModel) => mainWindowViewModel.IsBusy && !mainWindowViewModel.IsBusyCancelButtonVisible;

        private void ShowMainWindow()
        {
            Logger.Debug("Zobrazení hlavního okna aplikace");
            mainWindow = GetMainWindow();
            mainWindow.Show();
            // The window is shown before its view model starts running.
            mainWindow.ViewModel.RunAsync();
        }

        /// <summary>
        /// Resolves on the first call and caches the result, so later calls and the mainWindow
        /// field share that instance.
        /// </summary>
        private MainWindow GetMainWindow() => mainWindow ?? (mainWindow = serviceLocator.Resolve<MainWindow>());
    }
}
