/*
 * Collects the paths of the files that go into a diagnostic report: the application log, a
 * diagnostic file, rotated mini driver logs under the temp directory, and extra log files matched
 * from a configured pattern list. GetProperties builds a ReportFilesProperties snapshot. It takes
 * the application log path from the logging factory and scans the disk for the extra logs.
 * GetAttachmentsFilesList and GetOperationalFilesList then flatten that snapshot into one ordered
 * list. A pattern lookup that fails is logged and adds no files, and the report goes on without
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Castle.Core.Logging;
using Welmeno.CardManager.Configuration;
using Welmeno.CardManager.Infrastructure;
using Welmeno.CardManager.Infrastructure.Logging;

namespace Welmeno.CardManager.Services;

using global::Castle.Core;
using Welmeno.CardManager;
using Welmeno.Castle.Extensions.Aspects;

[LoggingAspect]
public class ReportService : IReportService
{
    #region Fields

    /// <summary>
    /// Source of the "ExtraLogFiles" setting read by GetConfiguredExtraLogFiles.
    /// </summary>
    private readonly IConfigurationManager configurationManager;

    private readonly IFileStoreProvider fileStoreProvider;

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the logger.
    /// </summary>
    /// <value>The logger.</value>
    public ILogger Logger { get; set; }

    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ReportService" /> class.
    /// </summary>
    /// <param name="configurationManager">The configuration manager.</param>
    /// <param name="fileStoreProvider">The file store provider.</param>
    public ReportService(IConfigurationManager configurationManager, IFileStoreProvider fileStoreProvider)
    {
        Guard.ThrowIfNull(configurationManager, nameof(configurationManager));
        Guard.ThrowIfNull(fileStoreProvider, nameof(fileStoreProvider));

        this.configurationManager = configurationManager;
        this.fileStoreProvider = fileStoreProvider;

        // Starts with Castle's no-op logger so the Logger.Error calls in the pattern lookups work
        // even if nothing assigns a real logger through the setter.
        this.Logger = NullLogger.Instance;
    }

    #endregion

    /// <summary>
    /// For each mini driver log name, adds the live file plus five rotated backups, with the backup
    /// index placed before the extension. A name "md.log" yields md.log and md.1.log through
    /// md.5.log, so six paths per name. The paths are only composed here, never checked for
    /// existence.
    /// </summary>
    IList<string> GetMiniDriverLogFiles(string tempDir)
    {
        var miniDriverLogFiles = new List<string>();

        foreach (var fn in Constants.MiniDriverLogFilePaths)
        {
            miniDriverLogFiles.Add(Path.Combine(tempDir, fn));
            // Backups
            var fileNameBase = Path.GetFileNameWithoutExtension(fn);
            var ext = Path.GetExtension(fn);
            miniDriverLogFiles.Add(Path.Combine(tempDir, $"{fileNameBase}.1{ext}"));
            miniDriverLogFiles.Add(Path.Combine(tempDir, $"{fileNameBase}.2{ext}"));
            miniDriverLogFiles.Add(Path.Combine(tempDir, $"{fileNameBase}.3{ext}"));
            miniDriverLogFiles.Add(Path.Combine(tempDir, $"{fileNameBase}.4{ext}"));
            miniDriverLogFiles.Add(Path.Combine(tempDir, $"{fileNameBase}.5{ext}"));
        }

        return miniDriverLogFiles;
    }

    /// <summary>
    /// Performs the same lookup as GetExtraLogFiles: expands one path pattern and returns every
    /// matching file, or an empty list on any error.
    /// </summary>
    IList<string> GetLogFiles(string filePath)
    {
        var extra = new List<string>();

        string? resolved = null;
        string? directoryPart = null;
        string? filePart = null;

        try
        {
            resolved = Environment.ExpandEnvironmentVariables(filePath);
            directoryPart = Path.GetDirectoryName(resolved);
            filePart = Path.GetFileName(resolved);

            if (String.IsNullOrEmpty(directoryPart))
            {
                directoryPart = AppDomain.CurrentDomain.BaseDirectory;
            }

            // The file part acts as a search pattern, so "logs\*.log" matches every .log file in
            // logs and in all its subdirectories.
            var files = Directory.GetFiles(directoryPart, filePart, SearchOption.AllDirectories);

            if (files.Length > 2000)
            {
                var msg = $@"Configuration Error. Possible misconfigured LogFiles! filePath={filePath}, files.Count={files.Length}.";
                Logger.Error(msg);

                throw new Exception(msg);
            }

            extra.AddRange(files);
        }
        catch (Exception ex) {
            Logger.Error($"Error evaluating LogFiles filePath! filePath={filePath}, expanded={resolved}, directoryPart={directoryPart}, filePart={filePart}. {ex.Message}", ex);
        }

        return extra;
    }

    /// <summary>
    /// Expands environment variables in one path pattern, such as "%TEMP%\app\*.log", then splits
    /// it into a directory and a file pattern. It returns all matches from a recursive search. A
    /// pattern with no directory part is resolved against the application base directory.
    /// </summary>
    IList<string> GetExtraLogFiles(string filePath) {
        var extra = new List<string>();

        string? resolved = null;
        string? directoryPart = null;
        string? filePart = null;

        try {
            resolved = Environment.ExpandEnvironmentVariables(filePath);
            directoryPart = Path.GetDirectoryName(resolved);
            filePart = Path.GetFileName(resolved);

            if (String.IsNullOrEmpty(directoryPart)) {
                directoryPart = AppDomain.CurrentDomain.BaseDirectory;
            }

            var files = Directory.GetFiles(directoryPart, filePart, SearchOption.AllDirectories);

            // More than 2000 matches is treated as a misconfigured pattern. The exception thrown
            // here is caught by the catch below, so the caller receives an empty list for this
            // pattern rather than a partial one.
            if (files.Length > 2000) {
                var msg = $@"Configuration Error. Possible misconfigured LogFiles! filePath={filePath}, files.Count={files.Length}.";
                this.Logger.Error(msg);

                throw new Exception(msg);
            }

            extra.AddRange(files);
        }
        catch (Exception ex) {
            // Any failure, such as a missing directory or an invalid pattern, is logged with every
            // intermediate value and yields no files. One bad entry therefore does not stop the
            // other entries from being collected.
            this.Logger.Error($"Error evaluating LogFiles filePath! filePath={filePath}, expanded={resolved}, directoryPart={directoryPart}, filePart={filePart}. {ex.Message}", ex);
        }

        return extra;
    }

    /// <summary>
    /// Reads the "ExtraLogFiles" setting as patterns separated by semicolons or commas, so
    /// "a\*.log,b\*.txt" becomes two lookups whose results are concatenated in order. A file
    /// matched by more than one pattern appears more than once. An empty or missing setting gives
    /// an empty list.
    /// </summary>
    IList<string> GetConfiguredExtraLogFiles() {
        var extraFiles = this.configurationManager.GetConfiguredValue("ExtraLogFiles");

        var configuredExtraFiles = new List<string>();
        if (!string.IsNullOrEmpty(extraFiles)) {
            extraFiles = extraFiles.Replace(",", ";");
            foreach (var item in extraFiles.Split(';')) {
                var gotFiles = this.GetExtraLogFiles(item);
                configuredExtraFiles.AddRange(gotFiles);
            }
        }

        return configuredExtraFiles;
    }

    /// <summary>
    /// The diagnostic file always comes first; log files follow only when appendLog is true.
    /// </summary>
    public IList<string> GetAttachmentsFilesList(bool appendLog, ReportFilesProperties properties)
    {
        var filesList = new List<string>();
        filesList.Add(this.GetDiagnosticFileName(properties));
        filesList.AddRange(this.GetOperationalFilesList(appendLog, properties));
        return filesList;
    }

    public string GetDiagnosticFileName(ReportFilesProperties properties)
    {
        return properties.DiagnosticFilePath;
    }

    public IList<string> GetOperationalFilesList(bool appendLog, ReportFilesProperties properties)
    {
        var filesList = new List<string>();

        // With appendLog false the operational list stays empty.
        if (appendLog)
        {
            filesList.Add(properties.ApplicationLogFilePath);
            filesList.AddRange(properties.MiniDriverLogFilePaths);
            filesList.AddRange(properties.ExtraLogFilePaths);
        }

        return filesList;
    }

    /// <summary>
    /// Every call rescans the disk for extra log files, so the result reflects the files present at
    /// that moment.
    /// </summary>
    public ReportFilesProperties GetProperties()
    {
        // The log file path is only available from the concrete NLogFluentApiLoggingFactory, so
        // any other registered ILoggerFactory ends the call with an exception.
        var resolver = ServiceLocator.Instance.Resolve<ILoggerFactory>() as NLogFluentApiLoggingFactory;
        if (resolver == null)
        {
            throw new ArgumentNullException("NLogFluentApiLoggingFactory");
        }
        var applicationLogFilePath = resolver.GetLogFileWithPath();

        // The diagnostic file, the mini driver logs and the operational zip are all placed under
        // the temp path.
        var tempDir = Path.GetTempPath();

        var properties = new ReportFilesProperties()
        {
            ApplicationLogFilePath = applicationLogFilePath,
            DiagnosticFilePath = Path.Combine(tempDir, Constants.DiagnosticFileName),
            MiniDriverLogFilePaths = GetMiniDriverLogFiles(tempDir),
            ExtraLogFilePaths = GetConfiguredExtraLogFiles(),
            OperationalZipFilePath = Path.Combine(tempDir, Constants.OperationalZipFileName),
        };
        return properties;
    }
}

/// <summary>
/// Plain data holder filled by GetProperties and read by the list-building methods; both lists
/// start empty rather than null.
/// </summary>
public class ReportFilesProperties
{
    public string ApplicationLogFilePath { get; set; }

    public IList<string> MiniDriverLogFilePaths { get; set; } = new List<string>();

    public IList<string> ExtraLogFilePaths { get; set; } = new List<string>();

    public string DiagnosticFilePath { get; set; }

    public string OperationalZipFilePath { get; set; }

    public override string ToString()
    {
        return $"{{ApplicationLogFilePath={ApplicationLogFilePath},DiagnosticFilePath={DiagnosticFilePath},MiniDriverLogFilePaths={MiniDriverLogFilePaths},ExtraLogFilePaths={ExtraLogFilePaths},OperationalZipFilePath={OperationalZipFilePath}}}";
    }
}
