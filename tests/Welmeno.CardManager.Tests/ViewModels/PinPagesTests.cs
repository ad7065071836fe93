/*
 * Drives the PIN pages and the certificate pages over the program's PinActionsService, with fakes
 * for the window, the dialog boxes and the card service. The constructor runs before each test and
 * puts a Windsor container behind the static ServiceLocator, holding null-answering fakes of the
 * dispatcher provider and the validator factory. The tests check four things: commands can be
 * asked before Run, the PIN page shows its state and attempt texts, the new-PIN filter that Run
 * builds rejects characters outside its set, and remote unblock asks the card with the admin key
 * and sends the typed cryptogram as bytes from hex.
 */
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using FluentValidation;
using System.Text.RegularExpressions;
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Configuration;
using Welmeno.CardManager.Features;
using Welmeno.CardManager.Infrastructure;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Tests.UI;
using Welmeno.CardManager.ViewModels;
using Xunit;

namespace Welmeno.CardManager.Tests.ViewModels;

/// <summary>
/// The PIN page and the remote-unblock page over the program's PinActionsService; the card service
/// beneath records what it is asked. No dispatcher (the commands raise nothing) and no validator.
/// </summary>
[Collection("Static state")] // sets ServiceLocator
public class PinPagesTests
{
    /// <summary>
    /// The handler shared by the null-answering fakes: it ignores the member name and the
    /// arguments.
    /// </summary>
    private static readonly Func<string, object?[]?, object?> Nothing = (_, _) => null;

    /// <summary>
    /// xUnit makes a new instance for each test, so the locator is set again before every one; the
    /// Static state collection keeps other tests that set it from running alongside.
    /// </summary>
    public PinPagesTests()
    {
        var container = new WindsorContainer();
        container.Register(Component.For<IDispatcherProvider>().Instance(Fake.Of<IDispatcherProvider>(Nothing)),
            Component.For<IValidatorFactory>().Instance(Fake.Of<IValidatorFactory>(Nothing)));
        ServiceLocator.SetLocator(new WindsorServiceLocator(container));
    }

    /// <summary>
    /// The main window as the pages see it: not busy, not in standard view, a zero handle; every
    /// other member answers null.
    /// </summary>
    private static IMainWindowContext Window() => Fake.Of<IMainWindowContext>((member, _) => member switch
    {
        "get_IsBusy" or "get_IsStandardView" => false,
        "get_MainWindowHandle" => IntPtr.Zero,
        _ => null,
    });

    /// <summary>
    /// The real PinActionsService over a provider that hands back the given card service, which may
    /// be null; the feature service answers true to every query.
    /// </summary>
    private static PinActionsService PinActions(IMainWindowContext window, ICardService card) =>
        new(Fake.Of<ICardServiceProvider>((_, _) => card), new PinTypeActionsProvider(), window, Fake.Of<IDialogBoxService>(Nothing),
            Fake.Of<IFeatureService>((_, _) => true) /* every toggle on */, new Localization());

    /// <summary>
    /// A page's buttons ask their commands as soon as the view gets its view model, before Run gives
    /// it a card: each asked then answers without throwing, and the PIN page's four answer false.
    /// </summary>
    [Fact]
    public void ThePagesButtonsCanBeAskedBeforeRun()
    {
        var window = Window();
        T No<T>() where T : class => Fake.Of<T>(Nothing);
        // A null card service: the test passes only if asking the commands reaches no card call.
        var pins = PinActions(window, null!);
        var page = new PinDetailViewModel(window, No<INavigationService>(), No<IObjectMappingService>(),
            pins, No<IDialogBoxService>(), No<IPinTextService>(), new Localization());
        // Certificate actions answer false to every query, so the certificate pages' commands are
        // asked but never enabled by them.
        var certificates = Fake.Of<ICertificateActionsService>((_, _) => false);
        var pages = new object[]
        {
            new ChangePinViewModel(window, No<IDialogBoxService>(), pins, No<INavigationService>(), No<ISpeEventUiHandlingService>(), new Localization(), No<IDispatcherProvider>()),
            new UnblockPinViewModel(window, No<INavigationService>(), No<IDialogBoxService>(), pins, No<IDispatcherProvider>(), No<IUnblockPinObjectChainService>(), No<ISpeEventUiHandlingService>(), new Localization()),
            new InitializePinViewModel(window, new NavigationIdGeneratorService(), No<IDialogBoxService>(), pins, No<INavigationService>(), No<ISpeEventUiHandlingService>(), new Localization()),
            new RemoteUnblockPinViewModel(window, No<INavigationService>(), No<IDialogBoxService>(), pins, No<IDispatcherProvider>(), No<ISpeEventUiHandlingService>(), new Localization(), No<IConfigurationManager>()),
            new CertificateDetailViewModel(window, No<IDialogBoxService>(), No<IObjectMappingService>(), certificates, No<IFileDialogService>(), No<IOidTranslatorService>(),
                No<ICertificateChainVerificationService>(), No<ICertificateTextService>(), new NavigationIdGeneratorService(), new Localization(), No<ICertificateService>()),
            new CaCertificateDetailViewModel(window, No<IGlobalCommandHolder>(), No<IObjectMappingService>(), certificates, No<ICertificateTextService>(),
                new NavigationIdGeneratorService(), No<IDialogBoxService>(), new Localization()),
        };

        // Before Run the page has no PIN, so all four PIN commands must be disabled.
        Assert.All(new[] { page.ChangeCommand, page.UnblockCommand, page.InitializeCommand, page.RemoteUnblockCommand }, c => Assert.False(c.CanExecute));
        // Reads every public property of each page and asks each ICommand among them; any
        // exception fails the test. On CaCertificateDetailViewModel only ShowCertificateCommand is
        // asked.
        foreach (var command in pages.SelectMany(p => p.GetType().GetProperties()
                         .Where(c => p is not CaCertificateDetailViewModel || c.Name == "ShowCertificateCommand") // its others ask the main window's
                     .Select(c => c.GetValue(p)).OfType<System.Windows.Input.ICommand>()))
            command.CanExecute(null);
    }

    /// <summary>
    /// The PIN page shows, from PinTextService, the PIN's state and the attempts used and left.
    /// </summary>
    [Fact]
    public void ThePinPageShowsTheStateAndTheAttemptCounts()
    {
        // TryLimit 2 of MaxTryLimit 3 gives 2 attempts remaining and 3 − 2 = 1 used, the counts
        // the expected text states.
        var card = new CardInfo { Family = CardFamily.PKCS15, Type = CardType.MCOS304, SerialNumber = "42", Pins = new() };
        var pin = new PinInfo(card) { Type = PinType.PIN, TryLimit = 2, MaxTryLimit = 3 };
        card.Pins.Add(pin);
        var window = Window();
        var pins = PinActions(window, null!);
        var page = new PinDetailViewModel(window, Fake.Of<INavigationService>(Nothing), Fake.Of<IObjectMappingService>(Nothing), pins,
            Fake.Of<IDialogBoxService>(Nothing), new PinTextService(pins, new NavigationIdGeneratorService(), new Localization(), window), new Localization());

        // Run hands the page its PinInfoViewModel, and the texts are computed from it through the
        // real PinTextService.
        page.Run(new NavigationContext { ObjectContext = new PinInfoViewModel { CardInfo = card, PinInfo = pin } });

        // The expected texts come from StringResources through Localization's ResourceManager
        // lookup, which uses the current UI culture.
        Assert.Equal(("PIN state valid (cannot be changed here)", "1 of 3 attempts used (2 remaining)"), (page.StateTextValue, page.AttemptsRemainingTextValue));
    }

    /// <summary>
    /// The new-PIN box of the change page and of the unblock page passes each typed character through the
    /// filter Run builds: letters, digits and the listed signs, nothing else.
    /// </summary>
    [Theory]
    [InlineData(NavigationParameterNames.ChangePin)]
    [InlineData(NavigationParameterNames.UnblockedPin)]
    public void TheNewPinFilterRejectsACharacterOutsideTheAllowedSet(string page)
    {
        // The card lists the PUK before the PIN; the parameters name which PIN is changed, which
        // is unblocked and which unblocks.
        var card = new CardInfo { Family = CardFamily.PKCS15, Type = CardType.MCOS304, SerialNumber = "42", Pins = new() };
        var (pin, puk) = (new PinInfo(card) { Type = PinType.PIN }, new PinInfo(card) { Type = PinType.PUK });
        card.Pins.AddRange([puk, pin]);
        var window = Window();
        T No<T>() where T : class => Fake.Of<T>(Nothing);
        // One context serves both pages; each reads the parameter key it needs.
        var run = new NavigationContext
        {
            ObjectContext = new CardInfoViewModel { CardInfo = card, ReaderInfo = new ReaderInfo { Name = "R" } },
            Params = new Dictionary<string, object> { [NavigationParameterNames.ChangePin] = pin, [NavigationParameterNames.UnblockedPin] = pin, [NavigationParameterNames.UnblockedByPin] = puk },
        };
        Regex filter;
        if (page == NavigationParameterNames.ChangePin)
        {
            var change = new ChangePinViewModel(window, No<IDialogBoxService>(), PinActions(window, null!), No<INavigationService>(), No<ISpeEventUiHandlingService>(), new Localization(), No<IDispatcherProvider>());
            change.Run(run);
            filter = change.ValidPinValidationRegex;
        }
        else
        {
            var unblock = new UnblockPinViewModel(window, No<INavigationService>(), No<IDialogBoxService>(), PinActions(window, null!), No<IDispatcherProvider>(), No<IUnblockPinObjectChainService>(), No<ISpeEventUiHandlingService>(), new Localization());
            unblock.Run(run);
            filter = unblock.ValidUnblockedPinValidationRegex;
        }

        // aZ9* is letters, a digit and an allowed sign; # and the accented é fall outside the set.
        Assert.Matches(filter, "aZ9*");
        Assert.DoesNotMatch(filter, "#");
        Assert.DoesNotMatch(filter, "é");
    }

    [Fact]
    public async Task RemoteUnblockUsesTheAdminKeyAndSendsThePinPadAnswerAsHex()
    {
        // A macOs-family card with PIN-pad support; the PIN's UnblockPermission names the admin
        // key, which the page must use instead of the PUK that is also on the card.
        var card = new CardInfo { Family = CardFamily.macOs, SerialNumber = "42", IsPinpadSupported = true, Pins = new() };
        var adminKey = new PinInfo(card) { Type = PinType.AdminKey };
        var pin = new PinInfo(card) { Type = PinType.PIN };
        pin.UnblockPermission.Add(adminKey);
        card.Pins.AddRange([new PinInfo(card) { Type = PinType.PUK }, adminKey, pin]);
        // Records each card call whose second argument is a PinInfo, together with that PIN's
        // type.
        var asked = new List<(string Member, PinType Pin)>();
        byte[]? cryptogram = null;
        var cardService = Fake.Of<ICardService>((member, args) =>
        {
            if (args is [_, PinInfo key, ..]) asked.Add((member, key.Type));
            // From RemoteUnblockPin it keeps the third argument, the cryptogram bytes, and writes
            // 0 into the seventh, the out attempts-remaining count.
            if (member == nameof(ICardService.RemoteUnblockPin)) (cryptogram, args![6]) = ((byte[])args[2]!, 0); // out attemptsRemaining
            return member switch
            {
                nameof(ICardService.GetChallenge) => new byte[] { 1, 2 },
                nameof(ICardService.RemoteUnblockPin) => CardAuthStatus.WrongEntry,
                _ => null,
            };
        });
        // Completed by the first dialog box call after the unblock; TrySetResult ignores any later
        // call.
        var answered = new TaskCompletionSource();
        var window = Window();
        var page = new RemoteUnblockPinViewModel(window, Fake.Of<INavigationService>(Nothing),
            Fake.Of<IDialogBoxService>((_, _) => { answered.TrySetResult(); return null; }), PinActions(window, cardService),
            Fake.Of<IDispatcherProvider>(Nothing), Fake.Of<ISpeEventUiHandlingService>(Nothing), new Localization(),
            Fake.Of<IConfigurationManager>(Nothing));

        page.Run(new NavigationContext
        {
            ObjectContext = new CardInfoViewModel { CardInfo = card, ReaderInfo = new ReaderInfo { Name = "R" } },
            Params = new Dictionary<string, object> { [NavigationParameterNames.UnblockedPin] = pin },
        });
        // Polls for up to 5 seconds until the challenge info shows, before the answer is typed.
        Assert.True(SpinWait.SpinUntil(() => page.IsChallengeInfoVisible, 5000));
        // Lower-case hex: 1a2b must arrive as the bytes 0x1A, 0x2B.
        page.CryptogramText = "1a2b";
        Assert.True(page.UnblockPinCommand.TryExecute());
        await answered.Task.WaitAsync(TimeSpan.FromSeconds(5));

        // The challenge and then the unblock both went to the admin key, and no other card call
        // carried a PinInfo.
        Assert.Equal([(nameof(ICardService.GetChallenge), PinType.AdminKey), (nameof(ICardService.RemoteUnblockPin), PinType.AdminKey)], asked);
        Assert.Equal(new byte[] { 0x1A, 0x2B }, cryptogram);
    }
}
