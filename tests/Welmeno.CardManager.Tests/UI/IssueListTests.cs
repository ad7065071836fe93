/*
 * Lists a reader's issue for each card state by building the tree through CardsInReaders and
 * running IssueResolveService over five issue tasks. The listed message is matched against the
 * resource text the state should produce, and FilterIssues decides whether the standard view keeps
 * it. ResourceTextService turns the issue markup into text, action, bold and line-break items.
 * IssueListCommandTests collects by reflection every command name the tasks use and checks that
 * the issue list's view model resolves each one.
 */
using FluentValidation;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Configuration;
using Welmeno.CardManager.Features;
using Welmeno.CardManager.Infrastructure;
using Welmeno.CardManager.Models;
using Welmeno.CardManager.Resources;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Services.Issues;
using Welmeno.CardManager.ViewModels;
using Xunit;

namespace Welmeno.CardManager.Tests.UI;

/// <summary>
/// The issue list: IssueResolveService with its tasks over the tree the main window read, and an
/// issue's text split into text, links and bold.
/// </summary>
public class IssueListTests
{
    /// <summary>
    /// A single flag sets both IsCardPresent and IsCardSupported, so a reader either has a
    /// supported card or has none.
    /// </summary>
    private static ReaderInfo Reader(bool card) => new() { Name = "Reader", IsCardPresent = card, IsCardSupported = card };

    /// <summary>
    /// A ProId card with a PUK and a PIN; when an expiry date is given, it also gets a key whose
    /// certificate runs from one year ago to that date.
    /// </summary>
    private static CardInfo ProIdCard(bool pinBlocked, DateTime? certificateExpires = null)
    {
        var card = new CardInfo { Family = CardFamily.ProId, Type = CardType.ProIdPlus, SerialNumber = "5001", Keys = new(), CaCertificates = new() };
        card.Pins = new() { new PinInfo(card) { Type = PinType.PUK }, new PinInfo(card) { Type = PinType.PIN, IsBlocked = pinBlocked } };
        if (certificateExpires is { } expires)
        {
            using var rsa = RSA.Create(2048);
            // A freshly generated self-signed certificate, so it has a real DER encoding and real
            // validity dates.
            var x509 = new CertificateRequest("CN=Jan Novak", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.Now.AddYears(-1), expires);
            var key = new KeyInfo(card) { Name = "key1", Algorithm = "RSA" };
            // The certificate's fields are copied from the X509Certificate2, and the certificate
            // is marked as present on the card and registered in Windows.
            key.Certificate = new CertificateInfo(key) { Subject = x509.Subject, SerialNumber = x509.SerialNumber, RawCertificate = x509.RawData,
                ValidFrom = x509.NotBefore, ValidTo = x509.NotAfter, IsImportedOnCard = true, IsRegisteredInWindows = true };
            card.Keys.Add(key);
        }

        return card;
    }

    /// <summary>
    /// The second value names the StringResources entry whose text the single issue must match;
    /// null means no issue is expected.
    /// </summary>
    [Theory]
    [InlineData("no reader", nameof(StringResources.ReaderIssueResolveTask_CardReaderNotFound))]
    [InlineData("no card", nameof(StringResources.ReaderIssueResolveTask_CardNotFound))]
    [InlineData("blocked PIN", nameof(StringResources.ProIdPinIssueResolveTask_PinMap_03))]
    [InlineData("expiring certificate", nameof(StringResources.CertificateIssueResolveTask_CertificateNearByExpiration))]
    // no issue: the PIN objects the card has are valid
    [InlineData("EopV1 card", null)]
    [InlineData("EopV2 card without PIN", null)]
    [InlineData("ProId card without PIN", null)]
    public async Task TheIssueOfTheCardsStateIsListed(string state, string? expectedIssue)
    {
        // "no reader" adds nothing, so the tree has no readers at all.
        var readers = new Dictionary<string, (ReaderInfo?, CardInfo?)>();
        if (state == "no card") readers["Reader"] = (Reader(false), null);
        if (state == "blocked PIN") readers["Reader"] = (Reader(true), ProIdCard(pinBlocked: true));
        if (state == "expiring certificate") readers["Reader"] = (Reader(true), ProIdCard(false, DateTime.Now.AddDays(10)));
        // These states start from a ProId card with a valid PIN and switch the family and type, so
        // the EOP and ePassport tasks see a card that has no blocked PIN.
        if (state.StartsWith("EopV") || state.StartsWith("ProId"))
        {
            var card = ProIdCard(false);
            if (state.StartsWith("EopV1")) (card.Family, card.Type) = (CardFamily.EOP, CardType.TCOSV2);
            if (state.StartsWith("EopV2")) (card.Family, card.Type) = (CardFamily.EpassportFolder, CardType.V2);
            // Removing the PIN leaves only the PUK, so a PIN the card lacks must not be reported.
            if (state.EndsWith("without PIN")) card.Pins.RemoveAll(p => p.Type == PinType.PIN);
            readers["Reader"] = (Reader(true), card);
        }
        var cards = new CardsInReaders(readers);
        var window = CardsInReaders.MainWindow(await cards.ReadTree());
        var localization = new Localization();
        var ids = new NavigationIdGeneratorService();
        var pins = cards.PinActions(window);
        // Each task reads the same window context, so every task sees the same tree.
        var service = new IssueResolveService(new IssueResolveTaskProvider(new IIssueResolveTask[]
        {
            new ReaderIssueResolveTask(window),
            new ProIdPinIssueResolveTask(window, pins, ids, localization),
            new EopV1PinIssueResolveTask(window, pins, ids),
            new EopV2PinIssueResolveTask(window, pins, ids),
            new CertificateIssueResolveTask(window, pins, ids, Fake.Of<ICertificateTextService>((member, args) => args![0]) /* the program's parses the DN over ntdsapi.dll */),
        }));

        // Issues come from all five tasks together; for the no-issue states the combined list must
        // be empty.
        var issues = (await service.GetIssueResolveAsync(CancellationToken.None)).ToList();
        if (expectedIssue == null)
        {
            Assert.Empty(issues);
            return;
        }

        // The resource text is turned into a regex: after Regex.Escape, "Card {0} expires" becomes
        // "Card\ \{0}\ expires", and each "\{n}" becomes ".*", which gives "^Card\ .*\ expires$".
        var format = "^" + Regex.Replace(Regex.Escape(StringResources.ResourceManager.GetString(expectedIssue)!), @"\\\{\d+}", ".*") + "$";
        // Singleline lets .* match across line breaks, and exactly one issue may match.
        var issue = Assert.Single(issues, i => Regex.IsMatch(i.Message, format, RegexOptions.Singleline));
        // The standard view leaves out what only the extended view shows (here the expiry, and the self-signed certificate's untrusted path).
        Assert.Equal(state != "expiring certificate", service.FilterIssues(issues, isStandardView: true).Contains(issue));
    }

    [Fact]
    public void IssueTextIsSplitIntoTextLinksAndBold()
    {
        // The markup has an action link, a bold run and a line break.
        var items = new ResourceTextService().Parse(
            "PIN of {action command=\"NavigateCardCommand\" text=\"card 12\" parameter=\"#12#\"} is {bold text=\"blocked\"}.{lineBreak}Unblock it.").ToList();

        // The line break does not become an item of its own: it joins the text before and after
        // into a single Text item that contains Environment.NewLine.
        Assert.Equal(
            "Text:PIN of |Action:card 12|Text: is |Bold:blocked|Text:." + Environment.NewLine + "Unblock it.",
            string.Join("|", items.Select(i => $"{i.TextItemType}:{i.Text}")));
        // The action item also carries the command name and the parameter given in the markup.
        var link = Assert.IsType<ActionResourceTextItem>(items[1]);
        Assert.Equal(("NavigateCardCommand", "#12#"), (link.CommandName, link.CommandParameter));
    }

    [Fact]
    public void BoldBeforeALinkIsBold()
    {
        // A bold item at the very start must keep its type when an action follows later in the
        // text.
        var items = new ResourceTextService().Parse("{bold text=\"Blocked\"} PIN of {action command=\"NavigateCardCommand\" text=\"card 12\"}");

        Assert.Equal("Bold:Blocked|Text: PIN of |Action:card 12", string.Join("|", items.Select(i => $"{i.TextItemType}:{i.Text}")));
    }
}

/// <summary>
/// The issue list's links: each command an issue's {action} markup names is one the page's view model
/// resolves by name (an unknown name throws when the view builds the link).
/// </summary>
[Collection("Static state")] // sets ServiceLocator, through which the view model validates
public class IssueListCommandTests
{
    [Fact]
    public void EveryCommandAnIssueNamesIsResolvedByTheIssueList()
    {
        // Every locator member returns a validator factory that answers null, which is enough for
        // the view model to construct.
        ServiceLocator.SetLocator(Fake.Of<IServiceLocator>((member, _) => Fake.Of<IValidatorFactory>((_, _) => null)));
        // Services built by No throw on any call, so only the name lookup may run.
        T No<T>() where T : class => Fake.Of<T>((member, _) => throw new NotSupportedException(member));
        // Only Localization, the ID generator and FeatureService are real; no other service may be
        // used by GetCommand.
        var viewModel = new IssueListViewModel(No<IMainWindowContext>(), No<IGlobalCommandHolder>(), No<INavigationService>(), No<IConfigurationManager>(),
            new Localization(), No<IPinActionsService>(), new NavigationIdGeneratorService(), new FeatureService());

        // The tasks name their commands in *CommandName constants and in the markup of their static texts.
        var fields = typeof(IssueResolveService).Assembly.GetTypes().Where(t => t.IsClass && typeof(IIssueResolveTask).IsAssignableFrom(t))
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)).Where(f => f.FieldType == typeof(string)).ToList();
        // Constants are read with GetRawConstantValue; for static string fields, each text that
        // contains "{action" is parsed, and the command names of its links are added.
        var names = fields.Where(f => f.IsLiteral && f.Name.EndsWith("CommandName")).Select(f => (string)f.GetRawConstantValue()!)
            .Concat(fields.Select(f => (string)f.GetValue(null)!).Where(text => text.Contains("{action"))
                .SelectMany(text => new ResourceTextService().Parse(text).OfType<ActionResourceTextItem>().Select(link => link.CommandName)))
            .Distinct().ToList();

        // A known command must be present, so an empty or incomplete collection can't pass the
        // next check.
        Assert.Contains("RegisterCertificateCommand", names);
        // GetCommand must return a command for every name collected, because the view throws on an
        // unknown name when it builds a link.
        Assert.All(names, name => Assert.NotNull(viewModel.GetCommand(name)));
    }
}
