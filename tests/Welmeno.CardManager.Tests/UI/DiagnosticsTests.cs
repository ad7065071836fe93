using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Services.Diagnostics;
using Xunit;

namespace Welmeno.CardManager.Tests.UI;

/// <summary>
/// The diagnostics report: DiagnosticsService over its tasks, its sections in DiagnosticsType
/// order, saved through the file service to the file the user picks.
/// </summary>
public class DiagnosticsTests
{
    /// <summary>A task that runs last and gives the section the report puts first.</summary>
    private sealed class SystemTask : IDiagnosticsTask
    {
        public IEnumerable<DiagnosticsInfo> GetDiagnostics(CancellationToken cancellationToken) =>
            [new DiagnosticsInfo { Type = DiagnosticsType.System, Items = [new DiagnosticsItem { Name = "OS version", Value = "test" }] }];
    }

    [Fact]
    public async Task ReportListsTheSectionsInTypeOrderAndIsSavedWhereTheUserChose()
    {
        var card = new CardInfo { Family = CardFamily.PKCS15, Type = CardType.MCOS304, SerialNumber = "42", Keys = new(), CaCertificates = new(), KeyContainers = new() };
        card.Pins = new() { new PinInfo(card) { Type = PinType.PIN, TryLimit = 1, MaxTryLimit = 3 } };
        var cards = new CardsInReaders(new() { ["Reader A"] = (new ReaderInfo { Name = "Reader A", IsCardPresent = true, IsCardSupported = true, CardName = "Test card" }, card) });
        var window = CardsInReaders.MainWindow(await cards.ReadTree());
        var pins = cards.PinActions(window);
        Func<string, object?[]?, object?> notRun = (member, _) => throw new NotSupportedException(member);
        var readersAndCards = new ReadersAndCardsDiagnosticsTask(window, pins, Fake.Of<IOidTranslatorService>(notRun),
            Fake.Of<ICertificateTextService>(notRun), new PinTextService(pins, new NavigationIdGeneratorService(), new Localization(), window),
            Fake.Of<IRegCardsInfoService>((member, _) => new List<RegCardInfo>()) /* the registry's card list */, Fake.Of<ICertificateService>(notRun));
        var file = Path.Combine(Path.GetTempPath(), $"diag-{Guid.NewGuid():N}.txt");
        var chosen = new FileDialogResult { UserSelected = true, FileName = file };
        var service = new DiagnosticsService(new DiagnosticsTaskProvider([readersAndCards, new SystemTask()]),
            Fake.Of<IFileDialogService>((member, _) => chosen), new FileService(),
            Fake.Of<IDialogBoxService>(notRun), new Localization());

        var report = await service.ReadDiagnosticsTextAsync(CancellationToken.None);

        var headers = report.Split(Environment.NewLine).Where(l => l.StartsWith("- ")).Select(l => l.Split(' ')[1]);
        Assert.Equal(["SYSTEM", "READER", "CARD"], headers);
        Assert.Contains("Reader name: Reader A" + Environment.NewLine, report);
        Assert.Contains("Card logical number: 42" + Environment.NewLine, report);
        try
        {
            Assert.Equal(file, await service.ExportToTextFileAsync(report, "diagnostics.txt"));
            Assert.Equal(report, File.ReadAllText(file));
        }
        finally
        {
            File.Delete(file);
        }

        chosen = FileDialogResult.NotSelected;
        await Assert.ThrowsAsync<UserCancelledOperationException>(() => service.ExportToTextFileAsync(report, "diagnostics.txt"));
    }
}
