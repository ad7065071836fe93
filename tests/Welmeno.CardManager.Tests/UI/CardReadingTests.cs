using System.Configuration;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Card.Win32.PCSC;
using Xunit;

namespace Welmeno.CardManager.Tests.UI;

/// <summary>
/// Reading the readers and their cards into the tree's view models (CardReaderService).
/// </summary>
[Collection("Static state")] // writes appSettings, which the composition-root tests write and read
public class CardReadingTests
{
    [Fact]
    public async Task ReadersAndCardsAreReadIntoTheTree()
    {
        var card = new CardInfo { Family = CardFamily.PKCS15, Type = CardType.MCOS304, SerialNumber = "77", Keys = new(), CaCertificates = new() };
        card.Pins = new() { new PinInfo(card) { Type = PinType.PIN }, new PinInfo(card) { Type = PinType.AdminKey } };
        card.CaCertificates.Add(new CaCertificateInfo(card) { SerialNumber = "ca1" });
        var readers = new CardsInReaders(new()
        {
            ["Reader A"] = (new ReaderInfo { Name = "Reader A", IsCardPresent = true, IsCardSupported = true }, card),
            ["Reader B"] = (new ReaderInfo { Name = "Reader B" }, null),
            ["Reader C"] = (null, null),
        }, failFirstRead: true);

        ConfigurationManager.AppSettings["FeatureToggle.AllowAdminKey"] = "false";
        ConfigurationManager.AppSettings["FeatureToggle.RootCertificatesSupported"] = "false";

        var tree = await readers.ReadTree();

        Assert.Equal(["ReaderInfo-Reader A", "ReaderInfo-Reader B", "ReaderInfo-Reader C"], tree.Select(r => r.NavigationId));
        var read = Assert.Single(tree[0].Cards);
        Assert.Null(tree[0].ReadCardException);
        // The busy card was read again; the admin key and the CA certificates stay hidden with their toggles off.
        Assert.Equal(2, readers.Reads["Reader A"]);
        Assert.Equal([PinType.PIN], read.Pins.Select(p => p.PinInfo.Type));
        Assert.Empty(read.CaCertificates);
        Assert.Empty(tree[1].Cards);
        Assert.IsType<WinscardException>(tree[2].ReadCardException);
    }
}
