using System.Configuration;
using Castle.MicroKernel;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.Resolvers.SpecializedResolvers;
using Castle.Windsor;
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Setting;
using Welmeno.CardManager.Infrastructure;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Services.ApiGateways;
using Welmeno.CardManager.ViewModels;
using Welmeno.Castle.Extensions;
using Xunit;

namespace Welmeno.CardManager.Tests.Start;

/// <summary>
/// The container built as App.InitializeCompositionRoot builds it, in its order, with the
/// installers whose components need no WPF: of MvvmWindsorInstaller (windows and views) only its
/// main-window view-model registration.
/// </summary>
[Collection("Static state")]
public class CompositionRootTests
{
    private static WindsorContainer BuildContainer()
    {
        var container = new WindsorContainer();
        container.Kernel.Resolver.AddSubResolver(new ArrayResolver(container.Kernel));
        var serviceLocator = new WindsorServiceLocator(container);
        ServiceLocator.SetLocator(serviceLocator);
        container.Register(Component.For<IWindsorContainer>().Instance(container));
        container.Register(Component.For<IServiceLocator>().Instance(serviceLocator));
        container.InstallExtensions();
        // MvvmWindsorInstaller's view-model registrations (its windows and views need WPF).
        container.Register(Component.For<IMainWindowViewModel, IMainWindowContext, IGlobalCommandHolder, MainWindowViewModel>()
            .ImplementedBy<MainWindowViewModel>().LifestyleSingleton());
        container.Register(Classes.FromAssembly(typeof(StartupContentViewModel).Assembly)
            .Where(t => typeof(IDialogViewModel).IsAssignableFrom(t)).WithServiceDefaultInterfaces().LifestyleTransient());
        container.Register(Classes.FromAssembly(typeof(StartupContentViewModel).Assembly)
            .Where(t => typeof(IViewModel).IsAssignableFrom(t)).WithServiceDefaultInterfaces().LifestyleSingleton());
        container.Install(
            new AutoMapperInstaller(),
            new CardWindsorInstaller(),
            new ValidationWindsorInstaller(),
            new DiagnosticsWindsorInstaller(),
            new IssueResolveWindsorInstaller(),
            new RestApiWindsorInstaller(),
            new DefaultWindsorInstaller());
        return container;
    }

    [Fact]
    public void StartAndJobServices_HaveEveryDependencyRegistered()
    {
        using var container = BuildContainer();
        var missing = new List<string>();
        var seen = new HashSet<Type>();
        var pending = new Queue<Type>(new[]
        {
            typeof(IApplicationManager), typeof(IMainWindowViewModel), typeof(INavigationService),
            typeof(IDiagnosticsService), typeof(IIssueResolveService), typeof(ISupportServiceClient), typeof(ICardReaderService),
            typeof(IPinActionsService), typeof(IKeyActionsService), typeof(ICertificateActionsService)
        });

        while (pending.TryDequeue(out var service))
        {
            // Windows and views are MvvmWindsorInstaller's, left out here; the kernel serves its own.
            if (!seen.Add(service) || service.Namespace == typeof(CardManager.Views.IMainWindow).Namespace || service.Namespace!.StartsWith("Castle."))
                continue;

            var handler = container.Kernel.GetHandler(service);
            if (handler == null)
            {
                missing.Add(service.FullName!);
                continue;
            }

            // A given instance or a factory method needs no constructor dependencies of the container.
            if (handler.ComponentModel.CustomComponentActivator != null)
                continue;

            foreach (var dependency in handler.ComponentModel.Dependencies.Where(d => !d.IsOptional && d.TargetItemType.IsInterface))
                pending.Enqueue(dependency.TargetItemType);
        }

        Assert.Empty(missing);
        Assert.True(seen.Count > 30);
    }

    [Fact]
    public void SupportedCardFamilySetting_ReachesTheCardLibrary()
    {
        ConfigurationManager.AppSettings["SupportedCardFamily"] = "Eop, MsVirtualCard";
        using var container = BuildContainer();

        Assert.Equal(CardFamily.Eop | CardFamily.MsVirtualCard, AssemblyConfig.CardFamily);
    }
}
