/*
 * Checks that each listed command property of the main window view model is the very object the
 * window returns from GetCommand for that name. The view model is built over fakes whose handlers
 * answer null for every member. A Windsor container set behind the static ServiceLocator supplies
 * a dispatcher provider and a validator factory.
 */
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using FluentValidation;
using Welmeno.CardManager.Features;
using Welmeno.CardManager.Infrastructure;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Tests.UI;
using Welmeno.CardManager.ViewModels;
using Xunit;

namespace Welmeno.CardManager.Tests.ViewModels;

[Collection("Static state")] // sets ServiceLocator
public class MainWindowViewModelTests
{
    /// <summary>
    /// The window raises CanExecuteChanged only for the commands it registers by name: the Tools menu's
    /// and the card menu's Initialize items are among them.
    /// </summary>
    [Theory]
    [InlineData("ShowUserPreferencesCommand")]
    [InlineData("ShowAnswerCalculatorCommand")]
    [InlineData("InitializePinCommand")]
    [InlineData("InitializePukCommand")]
    [InlineData("InitializeQPinCommand")]
    public void MenuCommandIsRegistered(string name)
    {
        // A fake whose handler ignores the member and its arguments and answers null, so each
        // collaborator does nothing.
        T No<T>() where T : class => Fake.Of<T>((_, _) => null);
        var container = new WindsorContainer();
        container.Register(Component.For<IDispatcherProvider>().Instance(No<IDispatcherProvider>()),
            Component.For<IValidatorFactory>().Instance(No<IValidatorFactory>()));
        // Set before the view model is built; the injected IServiceLocator is only a
        // null-answering fake.
        ServiceLocator.SetLocator(new WindsorServiceLocator(container));
        var window = new MainWindowViewModel(No<IServiceLocator>(), No<ICardReaderService>(), No<IFeatureService>(),
            No<IDialogBoxService>(), new NavigationIdGeneratorService(), new Localization());

        // Assert.Same requires one shared instance, not two equal commands; GetProperty(name)!
        // throws if an InlineData name no longer matches a property.
        Assert.Same(typeof(MainWindowViewModel).GetProperty(name)!.GetValue(window), window.GetCommand(name));
    }
}
