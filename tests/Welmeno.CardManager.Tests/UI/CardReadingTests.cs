using System.Reflection;
using AutoMapper;
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Card.Win32.PCSC;
using Welmeno.CardManager.Card.SPE;
using Welmeno.CardManager.Features;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.ViewModels;
using Xunit;

namespace Welmeno.CardManager.Tests.UI;

/// <summary>
/// Reading the readers and their cards into the tree's view models, over a reader service and card
/// services the test gives through ICardServiceProvider.
/// </summary>
public class CardReadingTests
{
    private sealed class Readers(Dictionary<string, ReaderInfo?> readers) : IReaderService
    {
        public string[] GetReaderNames(CancellationToken cancellationToken) => readers.Keys.ToArray();

        public ReaderInfo GetReaderInfo(string readerName, CancellationToken cancellationToken) =>
            readers[readerName] ?? throw new WinscardException(unchecked((int)0x80100017));
    }

    /// <summary>The card in the reader: its first read fails the way PC/SC does when the card is busy.</summary>
    public class CardInReader : DispatchProxy
    {
        public CardInfo Card = null!;
        public int Reads;

        protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
        {
            nameof(ICardService.GetCardInfo) => ++Reads == 1 ? throw new WinscardException(unchecked((int)0x8010000B)) : Card,
            nameof(IDisposable.Dispose) => null,
            _ => throw new NotSupportedException(method.Name),
        };
    }

    private sealed class CardServices(ICardService card) : ICardServiceProvider
    {
        public ICardService GetCardService(ReaderInfo reader) => card;
        public ICardService GetCardService(ReaderInfo reader, SpeEventDelegate speDelegate) => card;
    }

    [Fact]
    public async Task ReadersAndCardsAreReadIntoTheTree()
    {
        var card = new CardInfo { Family = CardFamily.PKCS15, Type = CardType.MCOS304, SerialNumber = "77", Keys = new(), CaCertificates = new() };
        card.Pins = new() { new PinInfo(card) { Type = PinType.PIN }, new PinInfo(card) { Type = PinType.AdminKey } };
        card.CaCertificates.Add(new CaCertificateInfo(card) { SerialNumber = "ca1" });
        var cardService = DispatchProxy.Create<ICardService, CardInReader>();
        ((CardInReader)(object)cardService).Card = card;
        var readers = new Readers(new()
        {
            ["Reader A"] = new ReaderInfo { Name = "Reader A", IsCardPresent = true, IsCardSupported = true },
            ["Reader B"] = new ReaderInfo { Name = "Reader B" },
            ["Reader C"] = null,
        });
        var mapper = new MapperConfiguration(c => c.AddProfile(new ViewModelsAutoMapperProfile(new Localization()))).CreateMapper();
        var service = new CardReaderService(readers, new CardServices(cardService), new ObjectMappingService(mapper),
            new NavigationIdGeneratorService(), new RetryPolicyProvider(), new CertificateChainVerificationService(), new FeatureService());

        var tree = (await service.GetReaderOnlyInfo(CancellationToken.None)).ToList();
        foreach (var reader in tree)
        {
            await service.ReadCardInfo(reader, CancellationToken.None);
        }

        Assert.Equal(["ReaderInfo-Reader A", "ReaderInfo-Reader B", "ReaderInfo-Reader C"], tree.Select(r => r.NavigationId));
        var read = Assert.Single(tree[0].Cards);
        Assert.Null(tree[0].ReadCardException);
        // The busy card was read again; the admin key and the CA certificates stay hidden while their toggles are off.
        Assert.Equal(2, ((CardInReader)(object)cardService).Reads);
        Assert.Equal([PinType.PIN], read.Pins.Select(p => p.PinInfo.Type));
        Assert.Empty(read.CaCertificates);
        Assert.Empty(tree[1].Cards);
        Assert.IsType<WinscardException>(tree[2].ReadCardException);
    }
}
