// Stand-in for Castle.Services.Logging.NLogIntegration.NLogLogger (Castle's NLog integration):
// a Castle ILogger that hands every call on to an NLog logger.
using Castle.Core.Logging;
using NLog;

namespace Castle.Services.Logging.NLogIntegration;

/// <summary>
/// Castle logger writing through an NLog <see cref="Logger"/>.
/// </summary>
public class NLogLogger : Castle.Core.Logging.ILogger
{
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    /// <param name="logger">The NLog logger written to.</param>
    /// <param name="factory">The factory that made this logger; it makes the child loggers.</param>
    public NLogLogger(Logger logger, NLogFactory factory)
    {
        Logger = logger ?? throw new ArgumentNullException(nameof(logger));
        Factory = factory;
    }

    /// <summary>
    /// The NLog logger written to.
    /// </summary>
    protected internal Logger Logger { get; }

    /// <summary>
    /// The factory that made this logger.
    /// </summary>
    protected internal NLogFactory Factory { get; }

    public bool IsTraceEnabled => Logger.IsTraceEnabled;
    public bool IsDebugEnabled => Logger.IsDebugEnabled;
    public bool IsInfoEnabled => Logger.IsInfoEnabled;
    public bool IsWarnEnabled => Logger.IsWarnEnabled;
    public bool IsErrorEnabled => Logger.IsErrorEnabled;
    public bool IsFatalEnabled => Logger.IsFatalEnabled;

    /// <summary>
    /// A logger named "<c>this logger's name</c>.<paramref name="loggerName"/>".
    /// </summary>
    public Castle.Core.Logging.ILogger CreateChildLogger(string loggerName)
    {
        return Factory.Create(Logger.Name + "." + loggerName);
    }

    /// <summary>
    /// The calls below pass no wrapper type to Logger.Log, unlike Castle's NLogLogger. NLog's
    /// call-site layouts may therefore name this class rather than the code that logged.
    /// </summary>
    private void Write(LogLevel level, string message, Exception exception = null)
    {
        if (Logger.IsEnabled(level))
        {
            Logger.Log(LogEventInfo.Create(level, Logger.Name, exception, null, message));
        }
    }

    private void Write(LogLevel level, Func<string> messageFactory)
    {
        if (Logger.IsEnabled(level))
        {
            Logger.Log(LogEventInfo.Create(level, Logger.Name, messageFactory()));
        }
    }

    private void WriteFormat(LogLevel level, Exception exception, IFormatProvider formatProvider, string format, object[] args)
    {
        if (Logger.IsEnabled(level))
        {
            Logger.Log(LogEventInfo.Create(level, Logger.Name, exception, formatProvider, format, args));
        }
    }

    public void Trace(string message) => Write(LogLevel.Trace, message);
    public void Trace(Func<string> messageFactory) => Write(LogLevel.Trace, messageFactory);
    public void Trace(string message, Exception exception) => Write(LogLevel.Trace, message, exception);
    public void TraceFormat(string format, params object[] args) => WriteFormat(LogLevel.Trace, null, null, format, args);
    public void TraceFormat(Exception exception, string format, params object[] args) => WriteFormat(LogLevel.Trace, exception, null, format, args);
    public void TraceFormat(IFormatProvider formatProvider, string format, params object[] args) => WriteFormat(LogLevel.Trace, null, formatProvider, format, args);
    public void TraceFormat(Exception exception, IFormatProvider formatProvider, string format, params object[] args) => WriteFormat(LogLevel.Trace, exception, formatProvider, format, args);

    public void Debug(string message) => Write(LogLevel.Debug, message);
    public void Debug(Func<string> messageFactory) => Write(LogLevel.Debug, messageFactory);
    public void Debug(string message, Exception exception) => Write(LogLevel.Debug, message, exception);
    public void DebugFormat(string format, params object[] args) => WriteFormat(LogLevel.Debug, null, null, format, args);
    public void DebugFormat(Exception exception, string format, params object[] args) => WriteFormat(LogLevel.Debug, exception, null, format, args);
    public void DebugFormat(IFormatProvider formatProvider, string format, params object[] args) => WriteFormat(LogLevel.Debug, null, formatProvider, format, args);
    public void DebugFormat(Exception exception, IFormatProvider formatProvider, string format, params object[] args) => WriteFormat(LogLevel.Debug, exception, formatProvider, format, args);

    public void Info(string message) => Write(LogLevel.Info, message);
    public void Info(Func<string> messageFactory) => Write(LogLevel.Info, messageFactory);
    public void Info(string message, Exception exception) => Write(LogLevel.Info, message, exception);
    public void InfoFormat(string format, params object[] args) => WriteFormat(LogLevel.Info, null, null, format, args);
    public void InfoFormat(Exception exception, string format, params object[] args) => WriteFormat(LogLevel.Info, exception, null, format, args);
    public void InfoFormat(IFormatProvider formatProvider, string format, params object[] args) => WriteFormat(LogLevel.Info, null, formatProvider, format, args);
    public void InfoFormat(Exception exception, IFormatProvider formatProvider, string format, params object[] args) => WriteFormat(LogLevel.Info, exception, formatProvider, format, args);

    public void Warn(string message) => Write(LogLevel.Warn, message);
    public void Warn(Func<string> messageFactory) => Write(LogLevel.Warn, messageFactory);
    public void Warn(string message, Exception exception) => Write(LogLevel.Warn, message, exception);
    public void WarnFormat(string format, params object[] args) => WriteFormat(LogLevel.Warn, null, null, format, args);
    public void WarnFormat(Exception exception, string format, params object[] args) => WriteFormat(LogLevel.Warn, exception, null, format, args);
    public void WarnFormat(IFormatProvider formatProvider, string format, params object[] args) => WriteFormat(LogLevel.Warn, null, formatProvider, format, args);
    public void WarnFormat(Exception exception, IFormatProvider formatProvider, string format, params object[] args) => WriteFormat(LogLevel.Warn, exception, formatProvider, format, args);

    public void Error(string message) => Write(LogLevel.Error, message);
    public void Error(Func<string> messageFactory) => Write(LogLevel.Error, messageFactory);
    public void Error(string message, Exception exception) => Write(LogLevel.Error, message, exception);
    public void ErrorFormat(string format, params object[] args) => WriteFormat(LogLevel.Error, null, null, format, args);
    public void ErrorFormat(Exception exception, string format, params object[] args) => WriteFormat(LogLevel.Error, exception, null, format, args);
    public void ErrorFormat(IFormatProvider formatProvider, string format, params object[] args) => WriteFormat(LogLevel.Error, null, formatProvider, format, args);
    public void ErrorFormat(Exception exception, IFormatProvider formatProvider, string format, params object[] args) => WriteFormat(LogLevel.Error, exception, formatProvider, format, args);

    public void Fatal(string message) => Write(LogLevel.Fatal, message);
    public void Fatal(Func<string> messageFactory) => Write(LogLevel.Fatal, messageFactory);
    public void Fatal(string message, Exception exception) => Write(LogLevel.Fatal, message, exception);
    public void FatalFormat(string format, params object[] args) => WriteFormat(LogLevel.Fatal, null, null, format, args);
    public void FatalFormat(Exception exception, string format, params object[] args) => WriteFormat(LogLevel.Fatal, exception, null, format, args);
    public void FatalFormat(IFormatProvider formatProvider, string format, params object[] args) => WriteFormat(LogLevel.Fatal, null, formatProvider, format, args);
    public void FatalFormat(Exception exception, IFormatProvider formatProvider, string format, params object[] args) => WriteFormat(LogLevel.Fatal, exception, formatProvider, format, args);
}
