/*
 * Builds a single System-type diagnostics section that describes the machine, the running
 * application and the installed card middleware. Registry text for the minidriver and PKCS#11
 * modules is read first through the reg-cards service. The log file path comes from the globally
 * resolved logger factory. Fixed-label name/value items then follow in a set order. Values that
 * can be missing are replaced with "not found". The computer name is masked when the application
 * is built for the OTP card family.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Castle.Core;
using Castle.Core.Logging;
using Welmeno.Castle.Extensions.Aspects;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Infrastructure;
using Welmeno.CardManager.Infrastructure.Logging;
using Welmeno.CardManager.Services;

namespace Welmeno.CardManager.Services.Diagnostics;

[LoggingAspect]
public class GeneralInformationDiagnosticsTask : IDiagnosticsTask
{
	private readonly IDateTimeService dateTimeService;
	private readonly IAppVersionProvider appVersionProvider;
	private readonly IAssemblyLocationProvider assemblyLocationProvider;
	private readonly IAssemblyFileNameProvider assemblyFileNameProvider;
	private readonly IFileStoreProvider fileStoreProvider;
	private readonly IWindowsService windowsService;
	private readonly IRegCardsInfoService regCardsInfoService;

	public ILogger Logger { get; set; }

	/// <summary>
	/// Every dependency is checked for null before it is stored, so a missing registration fails
	/// here instead of during GetDiagnostics. Logger starts as the null logger until something
	/// assigns a real one to the settable property.
	/// </summary>
	public GeneralInformationDiagnosticsTask(
		IDateTimeService dateTimeService,
		IAppVersionProvider appVersionProvider,
		IAssemblyLocationProvider assemblyLocationProvider,
		IAssemblyFileNameProvider assemblyFileNameProvider,
		IFileStoreProvider fileStoreProvider,
		IWindowsService windowsService,
		IRegCardsInfoService regCardsInfoService)
	{
		Guard.ThrowIfNull(dateTimeService, nameof(dateTimeService));
		Guard.ThrowIfNull(appVersionProvider, nameof(appVersionProvider));
		Guard.ThrowIfNull(assemblyLocationProvider, nameof(assemblyLocationProvider));
		Guard.ThrowIfNull(assemblyFileNameProvider, nameof(assemblyFileNameProvider));
		Guard.ThrowIfNull(fileStoreProvider, nameof(fileStoreProvider));
		Guard.ThrowIfNull(windowsService, nameof(windowsService));
		Guard.ThrowIfNull(regCardsInfoService, nameof(regCardsInfoService));

		this.dateTimeService = dateTimeService;
		this.appVersionProvider = appVersionProvider;
		this.assemblyLocationProvider = assemblyLocationProvider;
		this.assemblyFileNameProvider = assemblyFileNameProvider;
		this.fileStoreProvider = fileStoreProvider;
		this.windowsService = windowsService;
		this.regCardsInfoService = regCardsInfoService;
		Logger = NullLogger.Instance;
	}

	public IEnumerable<DiagnosticsInfo> GetDiagnostics(CancellationToken cancellationToken)
	{
		// Both registry texts are fetched up front because six of the items below read their
		// FilePaths, FileVersions and FileSignatureStates fields.
		RegFileText minidriverRegFileText = regCardsInfoService.GetMiniDriverText();
		RegFileText pkcs11RegFileText = regCardsInfoService.GetPkcs11Text();

		var items = new List<DiagnosticsItem>();
		NLogFluentApiLoggingFactory? nLogFluentApiLoggingFactory = null;
		// The log path is available only when the resolved ILoggerFactory is an
		// NLogFluentApiLoggingFactory. A failed resolve and the explicit throw for a different
		// factory type both land in the empty catch. In either case the factory stays null and the
		// log path item gets a null value.
		try
		{
			nLogFluentApiLoggingFactory = ServiceLocator.Instance.Resolve<ILoggerFactory>() as NLogFluentApiLoggingFactory;
			if (nLogFluentApiLoggingFactory == null)
			{
				throw new ArgumentNullException($"{nameof(NLogFluentApiLoggingFactory)}");
			}
		}
		catch (Exception) { }
		var logFilePath = nLogFluentApiLoggingFactory?.GetLogFileWithPath();

		// The timestamp uses a day.month.year layout with a 24-hour clock and seconds, formatted
		// with the current culture.
		items.Add(new DiagnosticsItem { Name = "Date and time", Value = dateTimeService.GetCurrent().ToString("dd.MM.yyyy HH:mm:ss") });
		items.Add(new DiagnosticsItem { Name = "OS version", Value = Environment.OSVersion.VersionString });
		items.Add(new DiagnosticsItem { Name = "OS user localization", Value = $"{System.Globalization.CultureInfo.CurrentUICulture}" });
		// When the application's card family is OTP, the machine name is replaced by a fixed mask
		// of asterisks.
		items.Add(new DiagnosticsItem { Name = "Computer name", Value = AppTypeTools.GetCardFamilyByAppType() == CardFamily.OTP ? "*****" : Environment.MachineName });
		items.Add(new DiagnosticsItem { Name = "Card Manager version", Value = appVersionProvider.GetExeVersion() });
		items.Add(new DiagnosticsItem { Name = "Card Manager file path", Value = assemblyFileNameProvider.GetFileName() });
		items.Add(new DiagnosticsItem { Name = "Card Manager log file path", Value = logFilePath });
		// Unlike the exe version above, a null install package version becomes "not found". The
		// registry-derived fields below follow the same rule.
		items.Add(new DiagnosticsItem { Name = "Install package version", Value = appVersionProvider.GetCurrentVersion() ?? "not found" });
		items.Add(new DiagnosticsItem { Name = "Minidriver file path", Value = minidriverRegFileText.FilePaths ?? "not found" });
		items.Add(new DiagnosticsItem { Name = "Minidriver file version", Value = minidriverRegFileText.FileVersions ?? "not found" });
		items.Add(new DiagnosticsItem { Name = "Minidriver file signature validation", Value = minidriverRegFileText.FileSignatureStates ?? "not found" });
		items.Add(new DiagnosticsItem { Name = "PKCS#11 file path", Value = pkcs11RegFileText.FilePaths ?? "not found" });
		items.Add(new DiagnosticsItem { Name = "PKCS#11 file version", Value = pkcs11RegFileText.FileVersions ?? "not found" });
		items.Add(new DiagnosticsItem { Name = "PKCS#11 file signature validation", Value = pkcs11RegFileText.FileSignatureStates ?? "not found" });
		// The Windows service names "SCardSvr" and "CertPropSvc" are passed as given. The text
		// that comes back is whatever state string IWindowsService produces.
		items.Add(new DiagnosticsItem { Name = "Smartcard supporting service", Value = windowsService.GetServiceState("SCardSvr") });
		items.Add(new DiagnosticsItem { Name = "Certificate registration service", Value = windowsService.GetServiceState("CertPropSvc") });
		// Windows Forms reports whether the process runs in a remote terminal server session, and
		// the result is rendered as "yes" or "no".
		items.Add(new DiagnosticsItem { Name = "Running in a terminal session", Value = System.Windows.Forms.SystemInformation.TerminalServerSession ? "yes" : "no" });

		// All items go into one DiagnosticsInfo of type System, so the caller always receives a
		// one-element list.
		var list = new List<DiagnosticsInfo>()
		{
			new DiagnosticsInfo()
			{
				Type = DiagnosticsType.System,
				Items = items
			}
		};

		return list;
	}
}
