/*
 * Runs SyncCCM's SOAP client against a CCM server hosted inside the test, and checks both the
 * reply the client gets and what the server stored in its Cards. xUnit builds a new class instance
 * for each test, so each test starts its own server through InitializeAsync and gets its own
 * settings file path. CreateClient writes a settings file that points at that server, reads it
 * with AppSettingsProvider and builds the client from the URL it returns. The two other classes
 * check that the card library's log reaches NLog at Info level, and that the main window's page is
 * compiled under the resource name WPF looks up.
 */
using System.ServiceModel;
using System.Xml;
using CcmServer;
using CcmSoapServiceReference;
using SyncCCM.Models;
using SyncCCM.Services;
using Xunit;

namespace Welmeno.CardManager.Tests.SyncCCM;

/// <summary>
/// SyncCCM's SOAP client against the CCM stand-in, reached through the WsCcmUrl of a settings file
/// read by AppSettingsProvider, as the program does.
/// </summary>
public class CcmSyncTests : IAsyncLifetime
{
    /// <summary>
    /// Set in InitializeAsync, which xUnit awaits before the test runs, so no test sees it null.
    /// </summary>
    private CcmServerHost _server = null!;
    /// <summary>
    /// The Guid in "N" format (32 hex digits) gives each test instance its own file, so tests
    /// running in parallel never read each other's settings.
    /// </summary>
    private readonly string _settingsFile = Path.Combine(Path.GetTempPath(), $"syncccm-{Guid.NewGuid():N}.xml");

    public async Task InitializeAsync() => _server = await CcmServerHost.StartAsync();

    public async Task DisposeAsync()
    {
        // File.Delete doesn't throw when the file was never written, so this works for every test.
        File.Delete(_settingsFile);
        await _server.DisposeAsync();
    }

    [Fact]
    public void CardWithTwoContainers_IsSyncedAsSent()
    {
        var certificate = new byte[] { 0x30, 0x82, 0x01, 0x0A, 0x02 };
        using var client = CreateClient();

        // The error code comes back as the return value and the server's text comes back through
        // the out parameter.
        var error = client.CardSynchronized(new CCM_Card
        {
            CLN = "0011223344556677",
            Containers =
            [
                new Container { ContainerNumber = 0, ContainerName = "auth-key", CMSCertificate = certificate },
                new Container { ContainerNumber = 3, ContainerName = "sign-key" }
            ]
        }, out var message);

        Assert.Equal(0, error);
        Assert.Equal("Card 0011223344556677 synchronized with 2 container(s).", message);
        var card = _server.Cards.Find("0011223344556677");
        Assert.NotNull(card);
        // Record equality compares a byte[] by reference, so the first container's certificate is
        // nulled here and its contents are compared separately.
        Assert.Collection(card.Containers,
            c => Assert.Equal(new SyncedContainer(0, "auth-key", null), c with { CmsCertificate = null }),
            c => Assert.Equal(new SyncedContainer(3, "sign-key", null), c));
        // Assert.Equal compares arrays element by element, so this checks the bytes the server
        // received against the bytes that were sent.
        Assert.Equal(certificate, card.Containers[0].CmsCertificate);
    }

    [Fact]
    public void CardWithoutCln_ComesBackWithTheServersError()
    {
        using var client = CreateClient();

        var error = client.CardSynchronized(new CCM_Card { Containers = [new Container { ContainerName = "auth-key" }] }, out var message);

        // The expected code is the server's own constant, so this checks that the error travels
        // through SOAP unchanged.
        Assert.Equal(CcmSoapEndpoint.ErrorNoCln, error);
        Assert.Equal("The card has no CLN, so it can't be synchronized.", message);
    }

    [Theory]
    [InlineData("")]
    [InlineData("<WsCcmUrl>ftp://127.0.0.1/ccm</WsCcmUrl>")]
    [InlineData("<WsCcmUrl>ccm.asmx</WsCcmUrl>")]
    public void SettingsWithoutValidWsCcmUrl_AreRefused(string wsCcmUrl)
    {
        // AuthType is valid in every case, so only the WsCcmUrl value decides the outcome:
        // missing, an ftp scheme, or a relative path.
        File.WriteAllText(_settingsFile, $"<AppSettings>{wsCcmUrl}<AuthType>0</AuthType></AppSettings>");

        Assert.Throws<AppSettingsException>(() => new AppSettingsProvider(_settingsFile).GetSettings());
    }

    /// <summary>
    /// Writes the settings the program reads, loads them with its provider and builds the client
    /// as SyncCCM's MainWindow does for an http URL with AuthType 0 (no security).
    /// </summary>
    private CCMSoapClient CreateClient()
    {
        File.WriteAllText(_settingsFile,
            $"<AppSettings><WsCcmUrl>{_server.ServiceUrl}</WsCcmUrl><AuthType>0</AuthType><AppLanguage>EN</AppLanguage></AppSettings>");
        var settings = new AppSettingsProvider(_settingsFile).GetSettings();
        // AuthType 0 is the setting that goes with the unsecured binding below.
        Assert.Equal(0, settings.AuthType);

        // In buffered mode WCF requires MaxBufferSize to equal MaxReceivedMessageSize, so both are
        // raised together; maximum reader quotas keep large certificates from being rejected.
        var binding = new BasicHttpBinding(BasicHttpSecurityMode.None)
        {
            MaxBufferSize = int.MaxValue,
            ReaderQuotas = XmlDictionaryReaderQuotas.Max,
            MaxReceivedMessageSize = int.MaxValue,
            AllowCookies = true
        };
        // The endpoint comes from the provider's WsCcmUrl, so the URL reaches the client the same
        // way it does in the program.
        return new CCMSoapClient(binding, new EndpointAddress(settings.WsCcmUrl));
    }
}

/// <summary>The card library's log, written through SyncCCM's NLog logger.</summary>
public class SyncCcmLogTests
{
    [Fact]
    public void InfoIsWrittenAtInfoLevel()
    {
        // With this layout an Info message "card synchronized" is stored as "Info|card
        // synchronized".
        var target = new NLog.Targets.MemoryTarget { Layout = "${level}|${message}" };
        var nlog = new NLog.LogFactory(); // its own, not LogManager's
        var configuration = new NLog.Config.LoggingConfiguration(nlog);
        // Info through Fatal only, so a message logged at Debug or Trace would not appear and the
        // assertion would fail.
        configuration.AddRule(NLog.LogLevel.Info, NLog.LogLevel.Fatal, target);
        nlog.Configuration = configuration;

        new NLogLogger(nlog.GetLogger("SyncCCM.Test")).Info("card synchronized");

        // Exactly one entry is expected, so logging the message twice or at another level fails.
        Assert.Equal(["Info|card synchronized"], target.Logs);
    }
}

public class SyncCcmWindowTests
{
    /// <summary>WPF looks a relative StartupUri up, lower-cased and as .baml, in the assembly's "g" resources.</summary>
    [Fact]
    public void WindowPage_IsCompiledUnderTheNameStartupUriResolvesTo()
    {
        // AppSettings is declared in the SyncCCM assembly, so this loads the assembly that holds
        // the WPF resources.
        var assembly = typeof(AppSettings).Assembly;
        // GetManifestResourceStream returns null when the resource is missing, and the reader
        // below then throws.
        using var stream = assembly.GetManifestResourceStream("SyncCCM.g.resources")!;
        using var reader = new System.Resources.ResourceReader(stream);
        var names = reader.Cast<System.Collections.DictionaryEntry>().Select(e => (string)e.Key).ToList();

        // The key is lower-cased and ends in .baml, which is the form WPF uses for a relative
        // StartupUri.
        Assert.Contains("mainwindow.baml", names);
    }
}
