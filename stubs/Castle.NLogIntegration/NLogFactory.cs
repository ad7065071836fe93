// Stand-in for Castle.Services.Logging.NLogIntegration.NLogFactory (Castle's NLog integration):
// a Castle ILoggerFactory whose loggers hand on to NLog.
using Castle.Core.Logging;
using NLog;

namespace Castle.Services.Logging.NLogIntegration;

/// <summary>
/// Creates <see cref="NLogLogger"/>s over the loggers of NLog's <see cref="LogManager"/>; NLog's configuration decides the levels.
/// </summary>
public class NLogFactory : AbstractLoggerFactory
{
    /// <summary>
    /// Initializes a new instance; NLog is configured by the caller (LogManager.Configuration or nlog.config).
    /// </summary>
    /// <param name="extendedLoggerWanted">Whether the caller asked for extended loggers; the loggers made are <see cref="NLogLogger"/>s either way.</param>
    public NLogFactory(bool extendedLoggerWanted)
    {
        ExtendedLoggerWanted = extendedLoggerWanted;
    }

    /// <summary>
    /// Whether the caller asked for extended loggers.
    /// </summary>
    public bool ExtendedLoggerWanted { get; }

    /// <inheritdoc />
    public override Castle.Core.Logging.ILogger Create(string name)
    {
        return new NLogLogger(LogManager.GetLogger(name), this);
    }

    /// <inheritdoc />
    public override Castle.Core.Logging.ILogger Create(string name, LoggerLevel level)
    {
        throw new NotSupportedException("Logger levels cannot be set at runtime. Please review your configuration file.");
    }
}
