using System.Configuration;
using Castle.MicroKernel;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Setting;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Tests.UI;
using Welmeno.CardManager.ViewModels;
using Welmeno.CardManager.Views;
using Xunit;

namespace Welmeno.CardManager.Tests.Start;

/// <summary>
/// The container built by App's own InstallComponents; only what needs WPF's native runtime is a
/// test double, registered first so that it wins over the installers' registration.
/// </summary>
[Collection("Static state")]
public class CompositionRootTests
{
    private static WindsorContainer BuildContainer()
    {
        var container = new WindsorContainer();
        container.Register(
            Component.For<IMainWindow>().Instance(Fake.Of<IMainWindow>((member, _) => throw new NotSupportedException(member))),
            Component.For<ILocalizationService>().Instance(new Localization()),
            Component.For<IDispatcherProvider>().Instance(Fake.Of<IDispatcherProvider>((_, _) => null)));
        // App's base type is WPF's, which the tests don't reference: its method is called by name.
        typeof(App).GetMethod("InstallComponents")!.Invoke(null, [container]);
        return container;
    }

    /// <summary>
    /// The start and every view model the views that NavigationService shows are given (their
    /// ViewModel property or constructor), with the services MainWindowViewModel resolves itself.
    /// </summary>
    [Fact]
    public void StartAndEveryPageViewModel_Resolve()
    {
        using var container = BuildContainer();
        var viewModels = container.Kernel.GetAssignableHandlers(typeof(object))
            .Where(h => h.ComponentModel.Implementation.Namespace == typeof(IView).Namespace)
            .SelectMany(h => h.ComponentModel.Dependencies).Select(d => d.TargetItemType)
            .Where(t => t.Namespace == typeof(IViewModel).Namespace).Distinct().ToList();
        // These copy the main window's title (a WPF Window, which can't be made here) in their
        // constructor: their registrations and dependencies are checked, not their construction.
        Type[] readWindowTitle = [typeof(IAnswerCalculatorViewModel), typeof(IUserPreferencesViewModel), typeof(IReportDiagnosticsViewModel)];
        var failures = new List<string>();

        foreach (var service in viewModels.Concat([typeof(IApplicationManager), typeof(IMainWindowViewModel), typeof(ICardActionsService),
                     typeof(ICertificateActionsService), typeof(IKeyActionsService), typeof(IPinActionsService), typeof(IDiagnosticsService)]))
        {
            try
            {
                if (!readWindowTitle.Contains(service))
                    container.Resolve(service);
                else if (container.Kernel.GetHandler(service)?.CurrentState != HandlerState.Valid)
                    failures.Add($"{service.Name}: not resolvable");
            }
            catch (Exception ex)
            {
                failures.Add($"{service.Name}: {ex.GetBaseException().Message}");
            }
        }

        Assert.Empty(failures);
        Assert.True(viewModels.Count > 15);
    }

    [Fact]
    public void SupportedCardFamilySetting_ReachesTheCardLibrary()
    {
        ConfigurationManager.AppSettings["SupportedCardFamily"] = "Eop, MsVirtualCard";
        using var container = BuildContainer();

        Assert.Equal(CardFamily.Eop | CardFamily.MsVirtualCard, AssemblyConfig.CardFamily);
    }
}
