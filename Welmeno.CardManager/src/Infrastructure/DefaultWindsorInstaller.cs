/*
 * Four Windsor installers register the application's components. DefaultWindsorInstaller registers
 * core services with explicit lifestyles, wires Castle logging to an NLog-based factory, and then
 * applies convention-based registration over AutoRegisterAssemblies. MvvmWindsorInstaller
 * registers the main window, dialogs, views and view models, splitting transient dialogs from
 * singleton screens. The diagnostics and issue-resolve installers each register their task
 * implementations by assembly scan, then a provider and a service.
 */
using Castle.Core.Logging;
using Castle.Facilities.Logging;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;

using Welmeno.CardManager;
using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Configuration;
using Welmeno.CardManager.Features;
using Welmeno.CardManager.Infrastructure.Logging;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Themes;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Infrastructure
{
    public class DefaultWindsorInstaller : IWindsorInstaller
    {
        /// <summary>
        /// The three assemblies are passed, together with autoRegisterTypePostfixes, to
        /// RegisterComponentsFirstInterface at the end of Install.
        /// </summary>
        public static readonly System.Reflection.Assembly[] AutoRegisterAssemblies = new[]
        {
            typeof (DefaultWindsorInstaller).Assembly,
            typeof (Guard).Assembly,
            typeof (CommandBase).Assembly
        };

        private readonly string[] autoRegisterTypePostfixes = { "Provider", "Repository", "Service", "Manager" };

        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(Component.For<IAssemblyLocationProvider>()
                                   .ImplementedBy<AssemblyLocationProvider>()
                                   .LifestyleSingleton());
            container.Register(Component.For<IAssemblyFileNameProvider>()
                                   .ImplementedBy<AssemblyFileNameProvider>()
                                   .LifestyleSingleton());
            container.Register(Component.For<IAssemblyVersionProvider>()
                                   .ImplementedBy<AssemblyVersionProvider>()
                                   .LifestyleSingleton());
            container.Register(Component.For<IConfigurationManager>()
                                   .ImplementedBy<ConfigurationManager>()
                                   .LifestyleSingleton());
            // FileStore is transient, so each resolve returns a new store, while FileStoreProvider
            // and most services here are shared singletons.
            container.Register(Component.For<IFileStore>()
                                   .ImplementedBy<FileStore>()
                                   .LifestyleTransient());
            container.Register(Component.For<IFileStoreProvider>()
                                   .ImplementedBy<FileStoreProvider>()
                                   .LifestyleSingleton());
            container.Register(Component.For<IFeatureService>()
                                   .ImplementedBy<FeatureService>()
                                   .LifestyleSingleton());
            container.Register(Component.For<INavigationService>()
                                   .ImplementedBy<NavigationService>()
                                   .LifestyleSingleton());
            container.Register(Component.For<IWaitEventProvider>()
                                   .ImplementedBy<WaitEventProvider>()
                                   .LifestyleSingleton());
            // One LoggingSettingService instance serves both interfaces, so state set through one
            // is visible through the other.
            container.Register(Component.For<ILoggingSettingService, ILoggingSettingExtendedService>()
                                .ImplementedBy<LoggingSettingService>()
                                .LifestyleSingleton());
            container.Register(Component.For<IUserPreferencesService>()
                                .ImplementedBy<UserPreferencesService>()
                                .LifestyleSingleton());

            // The factory must be registered before the next line resolves it; resolving an
            // unregistered service throws in Windsor.
            container.Register(Component.For<ILoggerFactory>().ImplementedBy<NLogFluentApiLoggingFactory>());
            container.AddFacility<LoggingFacility>(f => f.LogUsing(container.Resolve<ILoggerFactory>()));

            container.Register(Component.For<IDateTimeService>()
                                   .ImplementedBy<DateTimeService>()
                                   .LifestyleSingleton());
            container.Register(Component.For<IApplicationManager>()
                                   .ImplementedBy<ApplicationManager>()
                                   .LifestyleSingleton());

            container.Register(Component.For<ILocalizationService>()
                       .UsingFactoryMethod(f =>
                       {
                           // SkinManager.CurrentSkin is read once, when the singleton is first
                           // resolved; a later skin change does not rebuild the service.
                           return new LocalizationService(SkinManager.CurrentSkin);
                       })
                       .LifestyleSingleton());

            // No lifestyle is set, so Windsor's default singleton applies.
            container.Register(Component.For<IAppVersionProvider>()
                                   .ImplementedBy<AppVersionProvider>());

            // Runs after all explicit registrations; for a service also registered above, Windsor
            // keeps resolving the earlier registration by default.
            container.RegisterComponentsFirstInterface(AutoRegisterAssemblies,
                                                       autoRegisterTypePostfixes);
        }
    }

    public class MvvmWindsorInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // One component exposes four services, so the main window view model, context, command
            // holder and concrete type all resolve to the same singleton.
            container.Register(Component.For<IMainWindowViewModel, IMainWindowContext, IGlobalCommandHolder, MainWindowViewModel>()
                                   .ImplementedBy<MainWindowViewModel>()
                                   .LifestyleSingleton());

            container.Register(Component.For<Views.IMainWindow, MainWindow>()
                                   .ImplementedBy<MainWindow>()
                                   .LifestyleSingleton());

            // Each dialog resolve yields a new window and, below, a new view model, since both are
            // transient.
            container.Register(Component.For<Views.IDialogWindow>()
                                   .ImplementedBy<Views.DialogWindow>()
                                   .LifestyleTransient());

            // Calls to the view model go through a Windsor proxy running LoggingInterceptor;
            // Windsor resolves interceptors from the container, so that interceptor needs its own
            // registration.
            container.Register(Component.For<IDialogWindowViewModel, DialogWindowViewModel>()
                                   .ImplementedBy<DialogWindowViewModel>()
                                   .Interceptors<Castle.Extensions.Interceptors.LoggingInterceptor>()
                                   .LifestyleTransient());

            // Classes picks only concrete types implementing IDialogViewModel;
            // WithServiceDefaultInterfaces exposes each under the interfaces whose names match its
            // class name, such as IFooViewModel for FooViewModel.
            container.Register(Classes.FromAssembly(typeof(StartupContentViewModel).Assembly)
                                   .Where(t => typeof(IDialogViewModel).IsAssignableFrom(t))
                                   .WithServiceDefaultInterfaces()
                                   .LifestyleTransient());

            // WithServiceSelf also registers each dialog view under its own class, so it can be
            // resolved by concrete type as well as by interface.
            container.Register(Classes.FromAssembly(typeof(Views.StartupContentView).Assembly)
                                   .Where(t => typeof(Views.IDialogView).IsAssignableFrom(t))
                                   .WithServiceDefaultInterfaces()
                                   .WithServiceSelf()
                                   .LifestyleTransient());

            // One instance per view model type is shared for the container's lifetime, unlike the
            // transient dialog view models above.
            container.Register(Classes.FromAssembly(typeof(StartupContentViewModel).Assembly)
                                   .Where(t => typeof(IViewModel).IsAssignableFrom(t))
                                   .WithServiceDefaultInterfaces()
                                   .LifestyleSingleton());

            container.Register(Classes.FromAssembly(typeof(Views.StartupContentView).Assembly)
                                   .Where(t => typeof(Views.IView).IsAssignableFrom(t))
                                   .WithServiceDefaultInterfaces()
                                   .WithServiceSelf()
                                   .LifestyleSingleton());
        }
    }

    public class DiagnosticsWindsorInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // Scans the assembly of each named type for concrete IDiagnosticsTask classes; both
            // scans use the same filter and singleton lifestyle.
            container.Register(Classes.FromAssembly(typeof(Services.Diagnostics.DiagnosticsTaskProvider).Assembly)
                .Where(t => typeof(Services.Diagnostics.IDiagnosticsTask).IsAssignableFrom(t))
                .WithServiceDefaultInterfaces()
                .LifestyleSingleton());
            container.Register(Classes.FromAssembly(typeof(Services.Diagnostics.ReadersAndCardsDiagnosticsTask).Assembly)
                .Where(t => typeof(Services.Diagnostics.IDiagnosticsTask).IsAssignableFrom(t))
                .WithServiceDefaultInterfaces()
                .LifestyleSingleton());

            // The provider and service are registered after the task classes; Windsor resolves
            // dependencies at resolve time, so this order is not required.
            container.Register(Component.For<Services.Diagnostics.IDiagnosticsTaskProvider>()
                .ImplementedBy<Services.Diagnostics.DiagnosticsTaskProvider>()
                .LifestyleSingleton());
            
            container.Register(Component.For<Services.IDiagnosticsService>()
                .ImplementedBy<Services.DiagnosticsService>()
                .LifestyleSingleton());
        }
        
    }

    public class IssueResolveWindsorInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // Mirrors the diagnostics installer: IIssueResolveTask implementations from two
            // scanned assemblies become singletons under their default interfaces.
            container.Register(Classes.FromAssembly(typeof(Services.Issues.IssueResolveTaskProvider).Assembly)
                .Where(t => typeof(Services.Issues.IIssueResolveTask).IsAssignableFrom(t))
                .WithServiceDefaultInterfaces()
                .LifestyleSingleton());
            container.Register(Classes.FromAssembly(typeof(Services.Issues.ReaderIssueResolveTask).Assembly)
                .Where(t => typeof(Services.Issues.IIssueResolveTask).IsAssignableFrom(t))
                .WithServiceDefaultInterfaces()
                .LifestyleSingleton());

            container.Register(Component.For<Services.Issues.IIssueResolveTaskProvider>()
                .ImplementedBy<Services.Issues.IssueResolveTaskProvider>()
                .LifestyleSingleton());

            // The service is a singleton, so one IssueResolveService instance is shared by every
            // consumer.
            container.Register(Component.For<Services.IIssueResolveService>()
                .ImplementedBy<Services.IssueResolveService>()
                .LifestyleSingleton());
        }

    }


}
