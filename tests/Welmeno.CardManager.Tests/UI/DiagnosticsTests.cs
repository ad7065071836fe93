/*
 * Builds a diagnostics report from a readers-and-cards task and a system task, then checks the
 * order of the report's sections, its text and how it is saved. The tree comes from
 * CardsInReaders; every service the report must not touch answers each call by throwing, so any
 * unexpected use fails the test. The file dialog is answered through the captured variable chosen,
 * so setting that variable switches the same service from a picked file to a cancelled dialog.
 * DiagnosticListPageTests runs the same service through the page's view model and waits on its
 * IsBusy and save callbacks.
 */
using FluentValidation;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Configuration;
using Welmeno.CardManager.Features;
using Welmeno.CardManager.Infrastructure;
using Welmeno.CardManager.Services.Diagnostics;
using Welmeno.CardManager.ViewModels;
using Xunit;

namespace Welmeno.CardManager.Tests.UI;

/// <summary>
/// The diagnostics report: DiagnosticsService over its tasks, its sections in DiagnosticsType
/// order, saved through the file service to the file the user picks.
/// </summary>
public class DiagnosticsTests
{
    /// <summary>A task that runs last and gives the section the report puts first.</summary>
    internal sealed class SystemTask : IDiagnosticsTask
    {
        /// <summary>
        /// The task returns one System section with a single item, so its text is easy to find in
        /// the report.
        /// </summary>
        public IEnumerable<DiagnosticsInfo> GetDiagnostics(CancellationToken cancellationToken) =>
            [new DiagnosticsInfo { Type = DiagnosticsType.System, Items = [new DiagnosticsItem { Name = "OS version", Value = "test" }] }];
    }

    [Fact]
    public async Task ReportListsTheSectionsInTypeOrderAndIsSavedWhereTheUserChose()
    {
        // A card with one PIN that has 1 of 3 tries left, read through the same path the main
        // window uses.
        var card = new CardInfo { Family = CardFamily.PKCS15, Type = CardType.MCOS304, SerialNumber = "42", Keys = new(), CaCertificates = new(), KeyContainers = new() };
        card.Pins = new() { new PinInfo(card) { Type = PinType.PIN, TryLimit = 1, MaxTryLimit = 3 } };
        var cards = new CardsInReaders(new() { ["Reader A"] = (new ReaderInfo { Name = "Reader A", IsCardPresent = true, IsCardSupported = true, CardName = "Test card" }, card) });
        var window = CardsInReaders.MainWindow(await cards.ReadTree());
        var pins = cards.PinActions(window);
        // Any call to a service answered by notRun throws, so the report must be built without
        // those services.
        Func<string, object?[]?, object?> notRun = (member, _) => throw new NotSupportedException(member);
        // The registry's card list is answered with an empty list whatever member is called.
        var readersAndCards = new ReadersAndCardsDiagnosticsTask(window, pins, Fake.Of<IOidTranslatorService>(notRun),
            Fake.Of<ICertificateTextService>(notRun), new PinTextService(pins, new NavigationIdGeneratorService(), new Localization(), window),
            Fake.Of<IRegCardsInfoService>((member, _) => new List<RegCardInfo>()) /* the registry's card list */, Fake.Of<ICertificateService>(notRun));
        var file = Path.Combine(Path.GetTempPath(), $"diag-{Guid.NewGuid():N}.txt");
        var chosen = new FileDialogResult { UserSelected = true, FileName = file };
        // The tasks are registered as readers-and-cards first and system second, but the report
        // must still put SYSTEM first.
        var service = new DiagnosticsService(new DiagnosticsTaskProvider([readersAndCards, new SystemTask()]),
            Fake.Of<IFileDialogService>((member, _) => chosen), new FileService(),
            Fake.Of<IDialogBoxService>(notRun), new Localization());

        var report = await service.ReadDiagnosticsTextAsync(CancellationToken.None);

        // Section headers are lines that start with "- "; the second word is the type, for example
        // "- SYSTEM ..." gives "SYSTEM".
        var headers = report.Split(Environment.NewLine).Where(l => l.StartsWith("- ")).Select(l => l.Split(' ')[1]);
        Assert.Equal(["SYSTEM", "READER", "CARD"], headers);
        Assert.Contains("Reader name: Reader A" + Environment.NewLine, report);
        Assert.Contains("Card logical number: 42" + Environment.NewLine, report);
        try
        {
            // The returned path must be the file the dialog gave, and the file must hold exactly
            // the report.
            Assert.Equal(file, await service.ExportToTextFileAsync(report, "diagnostics.txt"));
            Assert.Equal(report, File.ReadAllText(file));
        }
        finally
        {
            File.Delete(file);
        }

        // The dialog lambda reads chosen each time it is called, so from here on it reports that
        // the user cancelled.
        chosen = FileDialogResult.NotSelected;
        await Assert.ThrowsAsync<UserCancelledOperationException>(() => service.ExportToTextFileAsync(report, "diagnostics.txt"));
    }
}

/// <summary>
/// The diagnostics page: the report Run shows is what its save command writes to the chosen file.
/// </summary>
[Collection("Static state")] // sets ServiceLocator, through which the view model validates
public class DiagnosticListPageTests
{
    [Fact]
    public async Task SaveWritesTheShownReportToTheChosenFile()
    {
        // Every member of the locator returns a validator factory whose members all return null,
        // which is all the view model needs in order to validate.
        ServiceLocator.SetLocator(Fake.Of<IServiceLocator>((member, _) => Fake.Of<IValidatorFactory>((_, _) => null)));
        // Any member called on a service built by No throws, so the page must not use it.
        T No<T>() where T : class => Fake.Of<T>((member, _) => throw new NotSupportedException(member));
        var file = Path.Combine(Path.GetTempPath(), $"diag-{Guid.NewGuid():N}.txt");
        var service = new DiagnosticsService(new DiagnosticsTaskProvider([new DiagnosticsTests.SystemTask()]),
            Fake.Of<IFileDialogService>((member, _) => new FileDialogResult { UserSelected = true, FileName = file }), new FileService(), No<IDialogBoxService>(), new Localization());
        // Completed by the dialog box service, which the save command calls once writing is done.
        var saved = new TaskCompletionSource();
        // The answer completes saved and returns the call's fifth argument as its result.
        var viewModel = new DiagnosticListViewModel(Fake.Of<IMainWindowContext>((member, _) => null), Fake.Of<IDialogBoxService>((member, args) =>
            {
                saved.SetResult();
                return args![4];
            }), No<IFileStoreProvider>(), service, No<INavigationService>(), No<IConfigurationManager>(), new Localization(),
            No<IZipArchiveService>(), No<IFileService>(), No<IReportService>(), new FeatureService());
        var ran = new TaskCompletionSource();
        // When IsBusy goes back to false, Run has finished building InfoText.
        viewModel.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(viewModel.IsBusy) && !viewModel.IsBusy) ran.SetResult(); };

        viewModel.Run(new NavigationContext());
        // If Run never finishes, WaitAsync throws TimeoutException after 10 seconds.
        await ran.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // TryExecute returns false if the command cannot run, for example before the report is
        // shown.
        Assert.True(viewModel.SaveInfoTextToFileCommand.TryExecute());
        await saved.Task.WaitAsync(TimeSpan.FromSeconds(10));

        try
        {
            Assert.Contains("OS version: test", viewModel.InfoText);
            // The file must hold exactly the text the page showed.
            Assert.Equal(viewModel.InfoText, File.ReadAllText(file));
        }
        finally
        {
            File.Delete(file);
        }
    }
}
