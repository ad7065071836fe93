using Castle.Core.Logging;
using Welmeno.CardManager.Configuration;
using Welmeno.CardManager.Infrastructure;
using Welmeno.CardManager.Infrastructure.Logging;
using Welmeno.CardManager.Services;
using Xunit;

namespace Welmeno.CardManager.Tests.UI;

/// <summary>
/// The files a support report attaches (ReportService): the diagnostics file, and with the logs the
/// program's log, the minidrivers' logs and the extra logs the ExtraLogFiles setting names.
/// </summary>
// ServiceLocator and AssemblyConfig are statics of the process: the tests that set them run one after another.
[Collection("Static state")]
public class ReportFilesTests
{
    [Fact]
    public void ReportAttachesTheDiagnosticsFileAndWithTheLogsAllConfiguredLogFiles()
    {
        var root = Directory.CreateTempSubdirectory("report-").FullName;
        Directory.CreateDirectory(Path.Combine(root, "extra", "old"));
        // Only extra/a.log and extra/old/b.log should match: c.txt has another extension, and
        // other.log lies outside extra.
        foreach (var name in new[] { "extra/a.log", "extra/old/b.log", "extra/c.txt", "other.log" })
        {
            File.WriteAllText(Path.Combine(root, name), "x");
        }

        // The log store's directory is the temp root, the only member it answers.
        var logStore = Fake.Of<IFileStore>((member, _) => member == nameof(IFileStore.GetDirectory) ? root : throw new NotSupportedException(member));
        var loggerFactory = new NLogFluentApiLoggingFactory(Fake.Of<IUserPreferencesService>((member, _) => throw new NotSupportedException(member)),
            Fake.Of<IFileStoreProvider>((member, _) => logStore), new LoggingSettingService(),
            Fake.Of<IAssemblyLocationProvider>((member, _) => root) /* no nlog.config there: the built-in configuration */);
        // The locator answers every request with the logger factory.
        ServiceLocator.SetLocator(Fake.Of<IServiceLocator>((member, _) => loggerFactory));
        var settings = Fake.Of<IConfigurationManager>((member, args) =>
            (string)args![0]! == "ExtraLogFiles" ? $"{root}/extra/*.log, {root}/missing/*.log" : null);
        var service = new ReportService(settings, Fake.Of<IFileStoreProvider>((member, _) => logStore));

        var properties = service.GetProperties();

        var temp = Path.GetTempPath();
        // The diagnostics file goes in the temp folder, not the log store.
        Assert.Equal(Path.Combine(temp, "cardmanager-diag.log"), properties.DiagnosticFilePath);
        Assert.EndsWith("cardmanager.log", properties.ApplicationLogFilePath);
        Assert.Contains(Path.Combine(temp, "md_x64.log"), properties.MiniDriverLogFilePaths);
        Assert.Contains(Path.Combine(temp, "md_x64.5.log"), properties.MiniDriverLogFilePaths);
        // b.log sits in a subfolder, so the pattern is searched recursively. Order() removes
        // dependence on enumeration order.
        Assert.Equal([$"{root}/extra/a.log", $"{root}/extra/old/b.log"], properties.ExtraLogFilePaths.Order());
        // Without logs only the diagnostics file is attached.
        Assert.Equal([properties.DiagnosticFilePath], service.GetAttachmentsFilesList(appendLog: false, properties));
        // With logs the order is diagnostics file, program log, minidriver logs, extra logs.
        Assert.Equal(
            new[] { properties.DiagnosticFilePath, properties.ApplicationLogFilePath }.Concat(properties.MiniDriverLogFilePaths).Concat(properties.ExtraLogFilePaths),
            service.GetAttachmentsFilesList(appendLog: true, properties));
    }
}
