using System;
using System.IO;
using System.Linq;
using System.Text;

using Castle.Core.Logging;

using Castle.Services.Logging.NLogIntegration;

using Welmeno.CardManager.Services;

using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using NLog.Targets.Wrappers;
using ILogger = Castle.Core.Logging.ILogger;

namespace Welmeno.CardManager.Infrastructure.Logging
{
	/// <summary>
	///   An <see cref = "Castle.Core.Logging.ILoggerFactory" /> implementation
	///   that creates <see cref = "NLogLogger" /> via the
	///   <a href = "http://nlog-project.org/">NLog</a> framework.
	/// </summary>
	public class NLogFluentApiLoggingFactory : NLogFactory
	{
		#region Variables
		private readonly IUserPreferencesService userPreferencesService;
		private readonly IFileStoreProvider fileStoreProvider;
		private readonly ILoggingSettingExtendedService loggingSettingService;
		private readonly IAssemblyLocationProvider assemblyLocationProvider;
	
		private string logDirectory;
		private string logFileName;
		private string logFileWithPath;

		#endregion

		#region Construc/Dispose

		public NLogFluentApiLoggingFactory(
			IUserPreferencesService userPreferencesService,
			IFileStoreProvider fileStoreProvider,
			ILoggingSettingExtendedService loggingSettingService,
			IAssemblyLocationProvider assemblyLocationProvider)
			: base(extendedLoggerWanted: true)
		{
			Guard.ThrowIfNull(
				userPreferencesService, nameof(userPreferencesService));
			Guard.ThrowIfNull(
				fileStoreProvider, nameof(fileStoreProvider));
			Guard.ThrowIfNull(
				loggingSettingService, nameof(loggingSettingService));
			Guard.ThrowIfNull(
				assemblyLocationProvider, nameof(assemblyLocationProvider));

			this.userPreferencesService = userPreferencesService;
			this.fileStoreProvider = fileStoreProvider;
			this.loggingSettingService = loggingSettingService;
			this.assemblyLocationProvider = assemblyLocationProvider;

			// Runs while constructing, so the file fields are set before any getter is used.
			LogManager.Configuration = CreateLoggingConfiguration();
		}

		/// <summary>
		/// Vrací cestu k log souboru, jak je nastavena Nlogem (nlog.config).
		/// (nlogFilePath)
		/// </summary>
		private string GetLogFileName(LoggingConfiguration config)
		{
			var allTargets = config?.AllTargets;
			if (allTargets != null)
			{
				// Finds file targets that are wrapped, for example by buffering or async wrappers.
				var fileTargets = allTargets.OfType<WrapperTargetBase>()
				                            .Where(x => x.WrappedTarget is FileTarget)
				                            .Select(x => x.WrappedTarget).Cast<FileTarget>();

				// File names are rendered with an empty event, so per-event layouts may give a
				// different path.
				var allPaths = allTargets.OfType<FileTarget>().Concat(fileTargets)
				                         .Select(x => x.FileName.Render(LogEventInfo.CreateNullEvent()))
				                         .Where(x => !string.IsNullOrWhiteSpace(x));

				string firstFile = null;
				firstFile = allPaths.FirstOrDefault();
				if (!string.IsNullOrEmpty(firstFile))
				{
					return firstFile;
				}
			}

			// Used when the configuration has no file target with a usable name.
			return Path.Combine(fileStoreProvider.GetLogStore().GetDirectory(), "cardmanager.log");
		}

		private string GetLogFileName2(LoggingConfiguration config)
		{
			if (config?.AllTargets != null)
			{
				WrapperTargetBase target = null;
				target = config.AllTargets.
					FirstOrDefault(x => x.GetType() == typeof(WrapperTargetBase)) as WrapperTargetBase;
				
				if (target != null)
				{
					FileTarget fileTarget = target.WrappedTarget as FileTarget;
					
					if (fileTarget != null)
					{
						return
						  fileTarget.FileName.Render(LogEventInfo.CreateNullEvent());
					}
				}
				else
				{
					FileTarget target2  = null;
					target2 = config.AllTargets.
						FirstOrDefault(x => x.GetType() == typeof(FileTarget)) as FileTarget;

					if (target2 != null)
					{
						return
							target2.FileName.Render(LogEventInfo.CreateNullEvent());
					}
				}
			}
			
			return Path.Combine(fileStoreProvider.GetLogStore().GetDirectory(), "cardmanager.log");
		}
		
		/// <summary>
		/// Vrací konfiguraci pro logger podle nastavení uživateleských voleb.
		/// </summary>
		private LoggingConfiguration CreateLoggingConfiguration()
		{
			LoggingConfiguration result = new LoggingConfiguration();

			string nlogConfigPath = Path.Combine(assemblyLocationProvider.GetLocation(),
			  								          "nlog.config");

			string config = null;
			if (File.Exists(nlogConfigPath))
			{
				config = File.ReadAllText(nlogConfigPath);
			}
			
			// A file of ten characters or fewer is treated as empty and the built-in configuration
			// is used.
			if (config?.Length > 10)
			{
				// Takes the file settings as loaded, applying only the user's level through the
				// preferences service.
				result = LogManager.LogFactory.LoadConfiguration(nlogConfigPath).Configuration;

				string availableLogFileName = GetLogFileName(result);

				logDirectory = Path.GetDirectoryName(availableLogFileName);
				logFileName = Path.GetFileName(availableLogFileName);
				logFileWithPath = availableLogFileName;
				
				//aplikuje nastaveni podle uzivatelskych voleb
				UserPreferences preferences =  userPreferencesService.GetPreferences();
				userPreferencesService.ApplyNewLogLevelSettings(preferences);
				
				return result;
			}
			
			logDirectory = fileStoreProvider.GetLogStore().GetDirectory();
			logFileName = "cardmanager.log";
			logFileWithPath = Path.Combine(logDirectory, logFileName);

			//--
			// overriding can lead to wrong log level
			// see: https://nlog.codeplex.com/workitem/124
			//--

			//--
			// LOGFILE
			//--
			var logLevel = GetLogLevel();

			// Logs roll over at 2 MB, and at most 5 archived files are kept.
			FileTarget fileTarget = new FileTarget("fileTargetInner")
			{
				//A name of the file to write to. Can contain layout
				//renderers which are rendered every time an event
				//is being logged.
				FileName = logFileWithPath,

				//Maximum archive file size in bytes. Old archive
				// files are deleted if their count is too high (see MaxArchiveFiles)
				ArchiveAboveSize = Constants.LogArchiveAboveSize, // 2 megabytes

				//Name of the archive file. Use {#} or {####} for the
				//sequence of archive files. Mutually exclusive to
				//Archive file name format property.
				ArchiveFileName = logDirectory + "/" + "cardmanager_{#}.log",

				//The maximum number of archive files that should be kept.
				MaxArchiveFiles = Constants.LogMaxArchiveFiles,

				//Layout used to format log messages.
				Layout = "${longdate} [${threadid}] ${pad:padding=-5:inner=${level:uppercase=true}} ${logger} - ${message} ${exception:format=tostring}",
				Encoding = Encoding.UTF8
			};

			// Buffered writes are flushed 2 seconds after the last event, or at once when the
			// buffer fills.
			BufferingTargetWrapper bufferingTargetWrapper = new BufferingTargetWrapper(
				"fileTarget", fileTarget)
			{
				FlushTimeout = 2000,
				SlidingTimeout = true,
				OverflowAction = BufferingTargetWrapperOverflowAction.Flush
			};

			result.AddTarget("file", bufferingTargetWrapper);
			// One rule sends every logger to the file from the chosen level upward.
			result.LoggingRules.Add(new LoggingRule("*", logLevel, bufferingTargetWrapper));

			return result;
		}

		private LogLevel GetLogLevel()
		{
			// Falls back to Info when preferences cannot be read.
			try
			{
				var preferences = userPreferencesService.GetPreferences();
				return loggingSettingService.GetLogLevel(preferences);
			}
			catch
			{
				//default
				return LogLevel.Info;
			}
		}

		#endregion

		#region Methods

		public string GetLogDirectory()
		{
			return logDirectory;
		}

		public string GetLogFileName()
		{
			return logFileName;
		}

		public string GetLogFileWithPath()
		{
			return logFileWithPath;
		}
		#endregion

		#region Locked methods

		/// <inheritdoc />
		/// <remarks>
		/// Retrieves a new instance of the <see cref = "NLogLogger"/>
		/// </remarks>
		public override ILogger Create(string name)
		{
			// The level comes from the NLog configuration, not from this call.
			return new NLogLogger(NLog.LogManager.GetLogger(name), this);
		}

		/// <summary>
		/// Nastavení úrovně loggeru za běhu není podporováno.
		/// </summary>
		public override ILogger Create(string name, LoggerLevel level)
		{
			// Always throws; runtime levels go through the logging setting service.
			throw new NotSupportedException("Logger levels cannot be set at runtime. Please review your configuration file.");
		}

		#endregion
	}
}
