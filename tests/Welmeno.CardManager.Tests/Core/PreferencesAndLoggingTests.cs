/*
 * Exercises the user preferences service, the log-level service and the NLog logger factory in a
 * hand-registered Windsor container whose program directory is a temporary folder. Each test
 * overwrites the real preferences file and may replace LogManager's configuration or leave logging
 * disabled. The constructor captures both the file and the configuration, and Dispose restores
 * them, turns logging back on, and removes the folder. A test saves preferences before resolving
 * the factory, so the factory sees those levels.
 */
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using NLog;
using Welmeno.CardManager.Infrastructure;
using Welmeno.CardManager.Infrastructure.Logging;
using Welmeno.CardManager.Services;
using Xunit;

namespace Welmeno.CardManager.Tests.Core;

/// <summary>
/// NLog's configuration and the user's preferences file are shared by the whole process: these tests run alone.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class PreferencesCollection
{
    public const string Name = "Core preferences and logging";
}

/// <summary>
/// User preferences and the NLog logger factory, with the services registered as DefaultWindsorInstaller
/// registers them; the user's preferences file is put back afterwards.
/// </summary>
[Collection(PreferencesCollection.Name)]
public sealed class PreferencesAndLoggingTests : IDisposable
{
    /// <summary>
    /// Reports the temporary directory as the program's location.
    /// </summary>
    private sealed class FixedLocation(string directory) : IAssemblyLocationProvider
    {
        public string GetLocation() => directory;
    }

    private readonly WindsorContainer container = new();
    private readonly string programDirectory = Directory.CreateTempSubdirectory("core-program-").FullName;
    private readonly string preferencesFile;
    private readonly string? savedPreferences;
    /// <summary>
    /// Captured when the test class is constructed, before any test changes it.
    /// </summary>
    private readonly NLog.Config.LoggingConfiguration? savedConfiguration = LogManager.Configuration;

    public PreferencesAndLoggingTests()
    {
        container.Register(Component.For<IServiceLocator>().Instance(new WindsorServiceLocator(container)));
        container.Register(Component.For<IAssemblyLocationProvider>().Instance(new FixedLocation(programDirectory)));
        // Transient, so each resolution gets its own FileStore.
        container.Register(Component.For<IFileStore>().ImplementedBy<FileStore>().LifestyleTransient());
        container.Register(Component.For<IFileStoreProvider>().ImplementedBy<FileStoreProvider>());
        container.Register(Component.For<IJsonConvertService>().ImplementedBy<JsonConvertService>());
        container.Register(Component.For<ILoggingSettingService, ILoggingSettingExtendedService>().ImplementedBy<LoggingSettingService>());
        container.Register(Component.For<IUserPreferencesService>().ImplementedBy<UserPreferencesService>());
        container.Register(Component.For<NLogFluentApiLoggingFactory>());

        // The path comes from the same user store the services write to. It's read before any test
        // runs, so the backup holds the user's own file.
        preferencesFile = Path.Combine(container.Resolve<IFileStoreProvider>().GetUserStore().GetDirectory(), "UserPreferences.json");
        savedPreferences = File.Exists(preferencesFile) ? File.ReadAllText(preferencesFile) : null;
    }

    public void Dispose()
    {
        // If there was no file beforehand, the one the tests wrote is deleted; otherwise the old
        // content is written back.
        if (savedPreferences == null)
        {
            File.Delete(preferencesFile);
        }
        else
        {
            File.WriteAllText(preferencesFile, savedPreferences);
        }

        LogManager.Configuration = savedConfiguration;
        if (!LogManager.IsLoggingEnabled())
        {
            LogManager.EnableLogging();
        }

        container.Dispose();
        Directory.Delete(programDirectory, true);
    }

    [Fact]
    public void Preferences_AreSavedAndReadBack()
    {
        var service = container.Resolve<IUserPreferencesService>();
        var preferences = new UserPreferences
        {
            LogInfo = false,
            LogDebug = true,
            UserInfo = new UserInfo { FirstName = "Jana", LastName = "Nová", Email = "jana@example.test", Phone = "+420 123" }
        };

        service.SavePreferences(preferences);
        var read = service.GetPreferences();

        Assert.Equal(preferences.ToString(), read.ToString());
        Assert.Equal(preferences.UserInfo.ToString(), read.UserInfo.ToString());
    }

    [Theory]
    [InlineData(true, false, true, false)]
    [InlineData(true, true, true, true)]
    [InlineData(false, false, false, false)]
    public void LoggerFactory_WritesAtTheLevelOfThePreferences(bool logInfo, bool logDebug, bool infoWritten, bool debugWritten)
    {
        container.Resolve<IUserPreferencesService>().SavePreferences(new UserPreferences { LogInfo = logInfo, LogDebug = logDebug });
        var factory = container.Resolve<NLogFluentApiLoggingFactory>();
        // A new marker for each run stops lines from earlier runs in the same log file from
        // matching.
        var marker = Guid.NewGuid().ToString("N");

        var logger = factory.Create("Core.Test");
        logger.Info($"info {marker}");
        logger.Debug($"debug {marker}");
        // Flushes NLog's pending writes before the file is read.
        LogManager.Flush();

        // With both levels off there may be no file. An empty text then makes both checks false.
        var text = File.Exists(factory.GetLogFileWithPath()) ? ReadShared(factory.GetLogFileWithPath()) : string.Empty;
        // The two spaces after INFO mean the layout pads the level to five characters.
        Assert.Equal(infoWritten, text.Contains($"INFO  Core.Test - info {marker}"));
        Assert.Equal(debugWritten, text.Contains($"DEBUG Core.Test - debug {marker}"));
    }

    [Fact]
    public void LoggingTurnedOffTwice_IsOnAgainWhenALevelIsChosen()
    {
        var service = container.Resolve<ILoggingSettingService>();
        // Replaces the configuration with an empty one, so ApplyNewLogLevel starts from a blank
        // state.
        LogManager.Configuration = new NLog.Config.LoggingConfiguration(); // Dispose puts the saved one back
        try
        {
            // Off twice, then on once: logging must be enabled after the single on. So turning it
            // off twice must not leave two disables that a single enable can't undo.
            service.ApplyNewLogLevel(new UserPreferences { LogInfo = false, LogDebug = false });
            service.ApplyNewLogLevel(new UserPreferences { LogInfo = false, LogDebug = false });
            service.ApplyNewLogLevel(new UserPreferences { LogInfo = true, LogDebug = false });

            Assert.True(LogManager.IsLoggingEnabled());
        }
        finally
        {
            // NLog counts DisableLogging calls, and each needs its own EnableLogging. The loop
            // calls it until logging reports enabled.
            while (!LogManager.IsLoggingEnabled())
            {
                LogManager.EnableLogging();
            }
        }
    }

    /// <summary>
    /// Sharing ReadWrite and Delete lets the file be read while NLog still has it open for writing.
    /// </summary>
    private static string ReadShared(string path)
    {
        using var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
        return reader.ReadToEnd();
    }
}
