using AutoMapper;
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.SPE;
using Welmeno.CardManager.Card.Win32.PCSC;
using Welmeno.CardManager.Features;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Tests.UI;

/// <summary>
/// The readers and cards of a test: the reader service and, through ICardServiceProvider, a card
/// service per reader; a reader given as null fails to read. With failFirstRead each card's first
/// read fails as PC/SC does when the card is busy.
/// </summary>
internal sealed class CardsInReaders(Dictionary<string, (ReaderInfo? Reader, CardInfo? Card)> readers, bool failFirstRead = false)
    : IReaderService, ICardServiceProvider
{
    public readonly Dictionary<string, int> Reads = new();

    public string[] GetReaderNames(CancellationToken cancellationToken) => readers.Keys.ToArray();

    public ReaderInfo GetReaderInfo(string readerName, CancellationToken cancellationToken) =>
        readers[readerName].Reader ?? throw new WinscardException(unchecked((int)0x80100017));

    public ICardService GetCardService(ReaderInfo reader) => Fake.Of<ICardService>((member, _) => member switch
    {
        nameof(ICardService.GetCardInfo) => (Reads[reader.Name] = Reads.GetValueOrDefault(reader.Name) + 1) == 1 && failFirstRead
            ? throw new WinscardException(unchecked((int)0x8010000B))
            : readers[reader.Name].Card,
        nameof(IDisposable.Dispose) => null,
        _ => throw new NotSupportedException(member),
    });

    public ICardService GetCardService(ReaderInfo reader, SpeEventDelegate speDelegate) => GetCardService(reader);

    /// <summary>Reads the tree as the main window does: readers first, then the card of each reader read without error.</summary>
    public async Task<List<ReaderInfoViewModel>> ReadTree()
    {
        var mapper = new MapperConfiguration(c => c.AddProfile(new ViewModelsAutoMapperProfile(new Localization()))).CreateMapper();
        var service = new CardReaderService(this, this, new ObjectMappingService(mapper), new NavigationIdGeneratorService(),
            new RetryPolicyProvider(), new CertificateChainVerificationService(), new FeatureService());
        var tree = (await service.GetReaderOnlyInfo(CancellationToken.None)).ToList();
        foreach (var reader in tree.Where(r => r.ReadCardException == null))
        {
            await service.ReadCardInfo(reader, CancellationToken.None);
        }

        return tree;
    }

    /// <summary>The main window's context as the services read it: the tree, read completely.</summary>
    public static IMainWindowContext MainWindow(List<ReaderInfoViewModel> tree) => Fake.Of<IMainWindowContext>((member, _) => member switch
    {
        "get_TreeRefreshState" => TreeRefreshState.Completed,
        "get_CardReaders" => tree,
        _ => throw new NotSupportedException(member),
    });

    public PinActionsService PinActions(IMainWindowContext window) => new(this, new PinTypeActionsProvider(), window,
        Fake.Of<IDialogBoxService>((member, _) => throw new NotSupportedException(member)), new FeatureService(), new Localization());
}
