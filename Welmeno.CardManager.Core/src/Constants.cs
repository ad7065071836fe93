using Welmeno.CardManager.Infrastructure;
using System.Collections.Generic;

namespace Welmeno.CardManager
{
    /// <summary>
    /// Contains constant defintions
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The deployment environment name
        /// </summary>
        public const string DeploymentEnvironment = "ProIDApp";

        /// <summary>
        /// The application identifier
        /// </summary>
        public const string ApplicationIdentifier = "Card_Manager_Win";

        /// <summary>
        /// The default busy indicator delay in milliseconds
        /// </summary>
        public const int DefaultBusyIndicatorDelayMilliseconds = 300;
        
        /// <summary>
        /// The default minimum pin length
        /// </summary>
        public const int DefaultMinPinLength = 4;
        /// <summary>
        /// The default maximum pin length
        /// </summary>
        public const int DefaultMaxPinLength = 15;

        /// <summary>
        /// The default minimum puk length
        /// </summary>
        public const int DefaultMinPukLength = 8;
        /// <summary>
        /// The default maximum puk length
        /// </summary>
        public const int DefaultMaxPukLength = 15;

        /// <summary>
        /// Default name for UI diagnostic report.
        /// </summary>
        public const string DefaultUiExportDiagnosticFileName = "cardmanager.txt";

        /// <summary>
        /// The default log level
        /// </summary>
        public const string DefaultLogLevel = "Debug";

        /// <summary>
        /// Name of file with application logs
        /// </summary>
        public const string ApplicationLogFileName = "cardmanager.log";

        /// <summary>
        /// Name of the diagnostic file
        /// </summary>
        public const string DiagnosticFileName = "cardmanager-diag.log";

        /// <summary>
        /// Name of the file containing log attachments
        /// </summary>
        public const string AttachmentsZipFileName = "logs.zip";

        /// <summary>
        /// Name of the ZIP file with operational logs
        /// </summary>
        public const string OperationalZipFileName = "cardmanager-logs.zip";

        /// <summary>
        /// Name of the ZIP file with diagnostic data
        /// </summary>
        public const string DiagnosticZipFileName = "cardmanager-diag.zip";

        /// <summary>
        /// Format string for the name of the file with user guide
        /// </summary>
        public const string UserGuideFileNameTemplate = @"UserGuides\Card-Manager-User-Guide_{0}.pdf";

        /// <summary>
        /// Constant exported to diagnostics when the configured secret value is blank or unset.
        /// </summary>
        public const string DiagnosticDeniedValue = "*****";

        /// <summary>
        /// Log archive size
        /// </summary>
        public const int LogArchiveAboveSize = 2097152;
        /// <summary>
        /// The log maximum archive files
        /// </summary>
        public const int LogMaxArchiveFiles = 5;
        /// <summary>
        /// The log default debug settings
        /// </summary>
        public const bool LogDefaultDebugSettings = false;

        /// <summary>
        /// The maximum length of the key container name
        /// </summary>
        public const int MaxKeyContainerNameLength = 39;

        /// <summary>
        /// Like every const in this class, the value is copied into referencing assemblies at
        /// compile time. Changing it means rebuilding those assemblies too, or they keep the old
        /// value.
        /// </summary>
        public const AppType AppType = AppType.ProId;

        /// <summary>
        /// The certificate days before expire filter
        /// </summary>
        public const int CertificateDaysBeforeExpire = 21;

        /// <summary>
        /// The hive name for the local machine registry settings
        /// </summary>
        public const string HiveNameLocalMachine = "LocalMachine";

        /// <summary>
        /// Minidriver log locations
        /// </summary>
        public static readonly IList<string> MiniDriverLogFilePaths = new List<string>()
        {
            @"md_x86.log", 
            @"md_x64.log", 
            @"mdp11_x86.log", 
            @"mdp11_x64.log", 
            @"proidng_x86.log", 
            @"proidng_x64.log", 
            @"proidngp11_x86.log", 
            @"proidngp11_x64.log", 
            @"proidq_x86.log", 
            @"proidq_x64.log", 
            @"proidqp11_x86.log", 
            @"proidqp11_x64.log",
            @"proidqseal_x86.log",
            @"proidqseal_x64.log",
            @"proidqsealp11_x86.log",
            @"proidqsealp11_x64.log",
            @"syncccm.log",
            @"proidccmx64.log",
            @"proidccmx86.log",
            @"proidqccmx64.log",
            @"proidqccmx86.log",
            @"proidngccmx64.log",
            @"proidngccmx86.log"
        };

        /// <summary>
        /// The registry settings.
        /// </summary>
        public static readonly RegistrySettings RegistrySettings = new RegistrySettings
        {
            HiveMachineName = HiveNameLocalMachine,
            AppVersionKeyName = @"Software\CryptoPlus\{0}",
            AppVersionValueName = "PackageInfo",
        };
    }
}
