/*
 * Bootstraps the WPF application. The constructor picks a UI language, applies it as the process
 * culture and checks the skin, all before startup. OnStartup then sets process-wide networking and
 * rendering options, hooks the dispatcher exception handlers, builds the Windsor container through
 * InstallComponents and hands control to the resolved IApplicationManager. One lazily created NLog
 * logger in Logger is shared by every step. Any unhandled dispatcher exception is logged, shown in
 * a message box and ends the process with exit code -1, while a normal exit disposes the container
 * and flushes NLog.
 */
using Castle.Facilities.Logging;
using Castle.Windsor;
using FeatureToggle;
using Welmeno.CardManager.Features;
using Welmeno.CardManager.Infrastructure;
using Welmeno.CardManager.Themes;
using Welmeno.Castle.Extensions;
using NLog;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace Welmeno.CardManager;

public partial class App : Application
{
    /// <summary>
    /// Filled lazily by GetLogger, which the constructor calls first. Code that reads it directly
    /// with ?. instead of through GetLogger logs nothing while it is still null.
    /// </summary>
    public ILogger? Logger { get; set; }

    /// <summary>
    /// Set in InitializeCompositionRoot. RunApplication dereferences it with !, so it must run
    /// after that method, and OnExit disposes it only if it was created.
    /// </summary>
    private WindsorContainer? Container { get; set; }

    public App()
    {
        // Must come first, because GetLanguage and SetupLanguage log only through Logger?. and
        // would otherwise write nothing about the language choice.
        GetLogger();
        // Runs in the constructor, before OnStartup creates the container or any window. It also
        // sets the default thread cultures, so everything created later picks up the chosen
        // culture.
        InitializeLocalization();
        // An exception here is thrown from the constructor, before SetupGlobalExceptionHandling
        // has hooked any handler, so it does not go through ExitApplication.
        InitializeSkins();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // The container is disposed first so its components release resources while logging still
        // works. NLog is flushed last so entries written during disposal and base.OnExit reach
        // their targets.
        Container?.Dispose();
        base.OnExit(e);
        global::NLog.LogManager.Flush();
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        // Order matters: SetInfrastructure turns its own failures into warnings, and the exception
        // handlers are hooked before the container is built. RunApplication needs the Container
        // that InitializeCompositionRoot sets.
        SetInfrastructure();
        SetupGlobalExceptionHandling();
        InitializeCompositionRoot(e.Args);
        RunApplication();

        // Flushes the entries logged during startup. The main window is shown with the non-modal
        // Show, so control returns here while the application keeps running.
        global::NLog.LogManager.Flush();
    }

    private void InitializeLocalization()
    {
        // A missing key gives null, which GetLanguage treats like an empty value and so falls back
        // to the OS culture.
        string? langValue = ConfigurationManager.AppSettings["AppLanguage"];
        ApplicationLangParameter? lang = GetLanguage(langValue);
        SetupLanguage(lang);
    }

    private void InitializeSkins()
    {
        // Throws when this assignment leaves CurrentSkin null, so the application cannot start
        // without that skin.
        SkinManager.CurrentSkin = SkinRegistry.ProIdSkin;
        if (SkinManager.CurrentSkin is null)
        {
            throw new InvalidOperationException("invalid skin config");
        }
    }

    private void RunApplication()
    {
        // Container! assumes InitializeCompositionRoot has already run; calling this earlier
        // throws NullReferenceException.
        IApplicationManager applicationManager = Container!.Resolve<IApplicationManager>();
        applicationManager.RunApp();
    }

    private void SetInfrastructure()
    {
        // The three steps share one try block, so a failure in one skips those after it and is
        // only logged as a warning. For example, a throw in SetTraceActivityId leaves the security
        // protocols and render mode unchanged.
        try
        {
            SetTraceActivityId();

            SetDefaultSecurityProtocols();

            SetRenderOptions();

        } catch (Exception ex)
        {
            GetLogger()?.Warn(ex, $"Výjimka v {nameof(SetInfrastructure)}: {ex.Message}");
        }
    }

    private void SetRenderOptions()
    {
        // Software rendering applies process-wide and is switched on here, before the first window
        // exists, only when the feature toggle is enabled.
        if (FeatureToggle.Is<DisableWpfHwAcceleration>.Enabled)
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
        }
    }

    private void SetTraceActivityId()
    {
        // A new GUID for each run, so trace entries from one run share one activity id.
        var traceId = Guid.NewGuid();
        Trace.CorrelationManager.ActivityId = traceId;
        WriteDebugInfo($"Nastaveno {nameof(Trace.CorrelationManager)}.{nameof(Trace.CorrelationManager.ActivityId)}={traceId}");
    }

    private void SetDefaultSecurityProtocols()
    {
        // |= adds these protocols to whatever is already enabled instead of replacing the set.
        ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls 
                                             | SecurityProtocolType.Tls11 
                                             | SecurityProtocolType.Tls12;
        WriteDebugInfo($"Nastaven {nameof(ServicePointManager)}.{nameof(ServicePointManager.SecurityProtocol)}={ServicePointManager.SecurityProtocol}");
    }

    private void SetupGlobalExceptionHandling()
    {
        // Application.Current is this App. Both handlers end in ExitApplication, which calls
        // Environment.Exit, so whichever handler runs first ends the process.
        Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
        Dispatcher.UnhandledException += Dispatcher_UnhandledException;
    }

    private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        TryLogException(e.Exception, nameof(Dispatcher.UnhandledException));
        ExitApplication(e);
    }

    private static void TryLogException(Exception exception, string message)
    {
        try
        {
            // Uses its own NLog class logger rather than Logger, so it works even if GetLogger
            // never ran. If logging itself throws, the error goes to stderr instead of escaping
            // the exception handler.
            var logger = LogManager.GetCurrentClassLogger();
            logger?.Error(exception, $"{message}: {exception.Message}");
        } catch (Exception ex)
        {
            Console.Error.Write(ex.ToString());
        }
    }

    private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        TryLogException(e.Exception, "DispatcherUnhandledException");
        ExitApplication(e);
    }

    [Conditional("DEBUG")]
    private void DebugLogException(Exception ex)
    {
        Console.WriteLine(ex);
    }

    private void ExitApplication(DispatcherUnhandledExceptionEventArgs e)
    {
        Logger?.Error(e.Exception, $"Fatal exception: {e.Exception.Message}");
        // The message box blocks until the user dismisses it, so the process lives on until then.
        MessageBox.Show($"V aplikaci došlo k neočekávané výjimce a bude ukončena. {e.Exception.Message}");
        Logger?.Info($"Aplikace bude řízeně ukončena.");
        // Flushed before Environment.Exit so the entries written here reach their targets before
        // the process ends.
        global::NLog.LogManager.Flush();
        // Marked handled so the dispatcher does not treat the exception as unhandled; the
        // following Environment.Exit(-1) does not return.
        e.Handled = true;
        Environment.Exit(-1);
    }

    private void InitializeCompositionRoot(string[] startupArgs)
    {
        IAssemblyLocationProvider assemblyLocationProvider = new AssemblyLocationProvider();
        IAssemblyFileNameProvider assemblyFileNameProvider = new AssemblyFileNameProvider(assemblyLocationProvider);
        IAssemblyVersionProvider assemblyVersionProvider = new AssemblyVersionProvider();

        string pathToContentRoot = assemblyLocationProvider.GetLocation();
        // Version details come from the assembly that contains DefaultWindsorInstaller.
        // FileVersionInfo.GetVersionInfo throws FileNotFoundException if exePath does not exist,
        // and that aborts startup.
        Assembly assembly = typeof(DefaultWindsorInstaller).Assembly;
        string exePath = assemblyFileNameProvider.GetFileName(assembly);
        string assemblyVersion = assemblyVersionProvider.GetVersion(assembly);
        FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(exePath);
        string fileVersionStr = fileVersion.FileVersion;
        string productVersionStr = fileVersion.ProductVersion;

        Logger?.Info($"{nameof(CardManager)} start - {nameof(InitializeCompositionRoot)}, assemblyVersion={assemblyVersion}, fileVersion={fileVersionStr}, productVersion={productVersionStr}, pathToContentRoot={pathToContentRoot}");

        // Stored in the property before installation, because RunApplication and OnExit read it
        // from there.
        Container = new WindsorContainer();
        WriteDebugInfo("Vytvořen WindsorContainer");

        InstallComponents(Container);

        WriteDebugInfo("Provedena instalace komponent do DI containeru");
        LogContainerRegisteredComponents();

        Logger?.Info($"{nameof(CardManager)} start - {nameof(InitializeCompositionRoot)} - started successfully");
    }

    /// <summary>
    /// Everything the new container gets, in this order; a test builds its container through the
    /// same call.
    /// </summary>
    public static void InstallComponents(WindsorContainer container)
    {
        // Added before any registration. With ArrayResolver, a constructor parameter of array type
        // receives every registered component of the element service instead of failing to
        // resolve.
        container.Kernel.Resolver.AddSubResolver(new global::Castle.MicroKernel.Resolvers.SpecializedResolvers.ArrayResolver(container.Kernel));

        // The static ServiceLocator points at this container before the installers run, so code
        // that resolves through it during or after installation gets components from here.
        WindsorServiceLocator windsorServiceLocator = new(container);
        ServiceLocator.SetLocator(windsorServiceLocator);

        // Registering the container and the locator as instances lets components take them as
        // constructor dependencies, as ApplicationManager does with IServiceLocator.
        container.Register(global::Castle.MicroKernel.Registration.Component.For<IWindsorContainer>().Instance(container));
        container.Register(global::Castle.MicroKernel.Registration.Component.For<IServiceLocator>().Instance(windsorServiceLocator));
        container.InstallExtensions();

        // Windsor treats the first registration of a service as its default. When two installers
        // register the same service, moving one earlier changes which implementation is resolved.
        container.Install(
            new AutoMapperInstaller(),
            new CardWindsorInstaller(),
            new ValidationWindsorInstaller(),
            new MvvmWindsorInstaller(),
            new DiagnosticsWindsorInstaller(),
            new IssueResolveWindsorInstaller(),
            new RestApiWindsorInstaller(),
            new DefaultWindsorInstaller()
            );
    }

    private void LogContainerRegisteredComponents()
    {
    }

    private void WriteDebugInfo(string message)
    {
        // Goes through GetLogger rather than Logger, so debug messages are written even if Logger
        // is still unset.
        ILogger logger = GetLogger();
        logger.Debug(message);
    }

    private ILogger GetLogger()
    {
        // Creates the logger once and caches it in Logger; later calls return the same instance.
        return Logger ?? (Logger = global::NLog.LogManager.GetCurrentClassLogger());
    }

    /// <summary>
    /// Checks the configured value first, case-insensitively: "CZ" is an alias for CS, and
    /// otherwise the value must equal an enum name. An empty or unmatched value falls through to
    /// the OS culture's prefix, and anything else yields EN. For example, "fr" on a "de-AT" system
    /// gives DE, while "fr" on "fr-FR" gives EN. Never returns null.
    /// </summary>
    private ApplicationLangParameter? GetLanguage(string? lang)
    {
        Logger?.Debug($"{nameof(GetLanguage)}, langValue='{lang}'");
        
        if (!string.IsNullOrEmpty(lang))
        {
            if (string.Equals(lang, "CZ", StringComparison.InvariantCultureIgnoreCase))
            {
                Logger?.Debug($"{nameof(GetLanguage)}, from value, langValue='{lang}', ApplicationLangParameter=CS");
                return ApplicationLangParameter.CS;
            }
            
            if (string.Equals(lang, ApplicationLangParameter.CS.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                Logger?.Debug($"{nameof(GetLanguage)}, from value, langValue='{lang}', ApplicationLangParameter=CS");
                return ApplicationLangParameter.CS;
            }
            
            if (string.Equals(lang, ApplicationLangParameter.EN.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                Logger?.Debug($"{nameof(GetLanguage)}, from value, langValue='{lang}', ApplicationLangParameter=EN");
                return ApplicationLangParameter.EN;
            }

            if (string.Equals(lang, ApplicationLangParameter.SK.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                Logger?.Debug($"{nameof(GetLanguage)}, from value, langValue='{lang}', ApplicationLangParameter=SK");
                return ApplicationLangParameter.SK;
            }

            if (string.Equals(lang, ApplicationLangParameter.DE.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                Logger?.Debug($"{nameof(GetLanguage)}, from value, langValue='{lang}', ApplicationLangParameter=DE");
                return ApplicationLangParameter.DE;
            }

            if (string.Equals(lang, ApplicationLangParameter.PL.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                Logger?.Debug($"{nameof(GetLanguage)}, from value, langValue='{lang}', ApplicationLangParameter=PL");
                return ApplicationLangParameter.PL;
            }
        }

        // detekuj z aktuální kultury v operačním systému
        string currentCultureName = CultureInfo.CurrentCulture.Name; // "cs-CZ"
        // A prefix test, so any region counts: "cs-CZ" and "cs" both give CS. The invariant
        // culture's empty name matches no prefix and reaches the EN fallback.
        if (currentCultureName.StartsWith("cs", StringComparison.InvariantCultureIgnoreCase))
        {
            Logger?.Debug($"{nameof(GetLanguage)}, from operating system, currentCultureName='{currentCultureName}', ApplicationLangParameter=CS");
            return ApplicationLangParameter.CS;
        }
      
        if (currentCultureName.StartsWith("en", StringComparison.InvariantCultureIgnoreCase))
        {
            Logger?.Debug($"{nameof(GetLanguage)}, from operating system, currentCultureName='{currentCultureName}', ApplicationLangParameter=EN");
            return ApplicationLangParameter.EN;
        }
     
        if (currentCultureName.StartsWith("sk", StringComparison.InvariantCultureIgnoreCase))
        {
            Logger?.Debug($"{nameof(GetLanguage)}, from operating system, currentCultureName='{currentCultureName}', ApplicationLangParameter=SK");
            return ApplicationLangParameter.SK;
        }

        if (currentCultureName.StartsWith("de", StringComparison.InvariantCultureIgnoreCase))
        {
            Logger?.Debug($"{nameof(GetLanguage)}, from operating system, currentCultureName='{currentCultureName}', ApplicationLangParameter=DE");
            return ApplicationLangParameter.DE;
        }

        if (currentCultureName.StartsWith("pl", StringComparison.InvariantCultureIgnoreCase))
        {
            Logger?.Debug($"{nameof(GetLanguage)}, from operating system, currentCultureName='{currentCultureName}', ApplicationLangParameter=PL");
            return ApplicationLangParameter.PL;
        }

        Logger?.Debug($"{nameof(GetLanguage)}, default fallback, ApplicationLangParameter=EN");
        return ApplicationLangParameter.EN;
    }

    /// <summary>
    /// Maps the language to a specific and a neutral culture name, tries the specific one and then
    /// the neutral one, and applies the first found. If neither is found, or a lookup throws, the
    /// OS culture stays in effect. For example, CS looks for "cs-CZ" among specific cultures and,
    /// only if that is absent, for "cs".
    /// </summary>
    private void SetupLanguage(ApplicationLangParameter? lang)
    {
        string? specificCultureInfoString = null;
        string? neutralCultureInfoString = null;

        if (lang is ApplicationLangParameter.CS)
        {
            specificCultureInfoString = CultureInfoStrings.CzechSpecific;
            neutralCultureInfoString = CultureInfoStrings.CzechNeutral;
        } else if (lang is ApplicationLangParameter.EN)
        {
            specificCultureInfoString = CultureInfoStrings.EnglishSpecific;
            neutralCultureInfoString = CultureInfoStrings.EnglishNeutral;
        } else if (lang is ApplicationLangParameter.SK)
        {
            specificCultureInfoString = CultureInfoStrings.SlovakSpecific;
            neutralCultureInfoString = CultureInfoStrings.SlovakNeutral;
        } else if (lang is ApplicationLangParameter.DE)
        {
            specificCultureInfoString = CultureInfoStrings.GermanSpecific;
            neutralCultureInfoString = CultureInfoStrings.GermanNeutral;
        } else if (lang is ApplicationLangParameter.PL)
        {
            specificCultureInfoString = CultureInfoStrings.PolishSpecific;
            neutralCultureInfoString = CultureInfoStrings.PolishNeutral;
        } else
        {
            // Reached for null or any value other than the five mapped ones; the culture is then
            // left unchanged.
            Logger?.Warn($"Unknown value for {nameof(lang)}! {nameof(lang)}='{lang}'");
            return;
        }

        try
        {
            Logger?.Debug($"Trying to setup specific language ({specificCultureInfoString})");
            // Exact, case-sensitive match on the culture name. FirstOrDefault yields null when
            // nothing matches, which falls through to the neutral attempt.
            CultureInfo? cultureInfo = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .FirstOrDefault(ci => ci.Name.Equals(specificCultureInfoString));

            if (cultureInfo is not null)
            {
                // The current cultures affect this thread, and the defaults apply to threads
                // created afterwards that set no culture of their own.
                CultureInfo.CurrentCulture = cultureInfo;
                CultureInfo.CurrentUICulture = cultureInfo;
                CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
                CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
                Logger?.Warn($"Specific language ({specificCultureInfoString}) will be used");
                return;
            }
        } catch (CultureNotFoundException ex)
        {
            Logger?.Warn(ex, $"{nameof(CultureNotFoundException)} for specific language ({specificCultureInfoString})");
        } catch (Exception ex)
        {
            Logger?.Warn(ex, $"Unexpected error during specific language ({specificCultureInfoString}) initialization. Falling back to system language");
        }

        // Pokus se NEUTRAL (jisté)
        try
        {
            Logger?.Debug($"Trying to setup neutral language ({neutralCultureInfoString})");
            // Reached only when the specific culture was not found or its lookup threw; same
            // matching, this time over neutral cultures.
            CultureInfo? cultureInfo = CultureInfo.GetCultures(CultureTypes.NeutralCultures)
                .FirstOrDefault(ci => ci.Name.Equals(neutralCultureInfoString));
            if (cultureInfo is not null)
            {
                CultureInfo.CurrentCulture = cultureInfo;
                CultureInfo.CurrentUICulture = cultureInfo;
                CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
                CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
                Logger?.Warn($"Neutral language ({neutralCultureInfoString}) will be used");
                return;
            }
            Logger?.Warn($"Neutral language {specificCultureInfoString} is not supported. System language will be used");
        } catch (CultureNotFoundException ex)
        {
            Logger?.Warn(ex, $"{nameof(CultureNotFoundException)} for neutral language ({neutralCultureInfoString})");
        } catch (Exception ex)
        {
            Logger?.Warn(ex, $"Unexpected error neutral during language ({neutralCultureInfoString}) initialization. Falling back to system language");
        }
    }
}
