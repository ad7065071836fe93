/*
 * Connects the card library's logging interfaces to NLog. The factory looks up an NLog logger by a
 * type's full name or by a given name and wraps it in NLogLogger, which forwards each level's
 * calls to that logger. Every forwarding method first checks the matching level flag, so disabled
 * levels do no work and message factories are not run. Overloads taking a message and an exception
 * pass them to NLog in exception-first order, and format overloads hand the format string,
 * arguments and optional format provider to NLog for rendering.
 */
using NLog;
using Welmeno.CardManager.Card.Logging;
using System;

namespace SyncCCM.Services
{
    public class NLogLoggerFactory : Welmeno.CardManager.Card.Logging.ILogFactory
    {
        /// <summary>
        /// The logger name is the type's full name, e.g. Create&lt;string&gt;() gives
        /// 'System.String', the same logger Create(typeof(string)) returns.
        /// </summary>
        public virtual Welmeno.CardManager.Card.Logging.ILog Create<T>()
        {
            return new SyncCCM.Services.NLogLogger(NLog.LogManager.GetLogger(typeof(T).FullName));
        }

        /// <summary>
        /// A null type throws NullReferenceException when FullName is read.
        /// </summary>
        public virtual Welmeno.CardManager.Card.Logging.ILog Create(Type type)
        {
            return new SyncCCM.Services.NLogLogger(NLog.LogManager.GetLogger(type.FullName));
        }

        /// <summary>
        /// The name is passed through unchanged, and NLog returns the same logger for the same
        /// name.
        /// </summary>
        public Welmeno.CardManager.Card.Logging.ILog Create(string name)
        {
            return new SyncCCM.Services.NLogLogger(NLog.LogManager.GetLogger(name));
        }
    }

    public class NLogLogger : Welmeno.CardManager.Card.Logging.ILog
    {
        /// <summary>
        /// Never null after construction, so the members below use it without checks.
        /// </summary>
        private readonly global::NLog.ILogger _log;

        public NLogLogger(global::NLog.ILogger log)
        {
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }
            _log = log;
        }

        #region  ILog implementation


        /// <summary>
        /// Level flags are read from NLog on every call rather than cached, so a configuration
        /// change takes effect for the guards below.
        /// </summary>
        public bool IsDebugEnabled
        {
            get { return _log.IsDebugEnabled; }
        }

        public bool IsErrorEnabled
        {
            get { return _log.IsErrorEnabled; }
        }

        public bool IsFatalEnabled
        {
            get { return _log.IsFatalEnabled; }
        }

        public bool IsInfoEnabled
        {
            get { return _log.IsInfoEnabled; }
        }

        public bool IsWarnEnabled
        {
            get { return _log.IsWarnEnabled; }
        }



        /// <summary>
        /// Each method checks its level before forwarding, so nothing reaches NLog when Debug is
        /// off.
        /// </summary>
        public void Debug(string message)
        {
            if (IsDebugEnabled)
            {
                _log.Debug(message);
            }
        }

        /// <summary>
        /// The factory is invoked only when Debug is enabled, so costly message building is skipped
        /// otherwise.
        /// </summary>
        public void Debug(Func<string> messageFactory)
        {
            if (IsDebugEnabled)
            {
                _log.Debug(messageFactory());
            }
        }

        /// <summary>
        /// ILog takes the message before the exception while NLog takes the exception first, so the
        /// arguments are swapped here.
        /// </summary>
        public void Debug(string message, Exception exception)
        {
            if (IsDebugEnabled)
            {
                _log.Debug(exception, message);
            }
        }

        /// <summary>
        /// NLog renders the format string with args.
        /// </summary>
        public void DebugFormat(string format, params object[] args)
        {
            if (IsDebugEnabled)
            {
                _log.Debug(format, args);
            }
        }

        public void DebugFormat(Exception exception, string format, params object[] args)
        {
            if (IsDebugEnabled)
            {
                _log.Debug(exception, format, args);
            }
        }

        /// <summary>
        /// The format provider decides how numbers and dates in args are rendered, e.g. a comma or
        /// a dot as the decimal separator.
        /// </summary>
        public void DebugFormat(IFormatProvider formatProvider, string format, params object[] args)
        {
            if (IsDebugEnabled)
            {
                _log.Debug(formatProvider, format, args);
            }
        }

        /// <summary>
        /// Combines the exception-first order with an explicit format provider.
        /// </summary>
        public void DebugFormat(Exception exception, IFormatProvider formatProvider, string format, params object[] args)
        {
            if (IsDebugEnabled)
            {
                _log.Debug(exception, formatProvider, format, args);
            }
        }


        /// <summary>
        /// The Error methods repeat the Debug pattern with the Error flag: check the level, then
        /// forward.
        /// </summary>
        public void Error(string message)
        {
            if (IsErrorEnabled)
            {
                _log.Error(message);
            }
        }

        /// <summary>
        /// The factory runs only when Error is enabled.
        /// </summary>
        public void Error(Func<string> messageFactory)
        {
            if (IsErrorEnabled)
            {
                _log.Error(messageFactory());
            }
        }

        /// <summary>
        /// Same message and exception swap as in Debug.
        /// </summary>
        public void Error(string message, Exception exception)
        {
            if (IsErrorEnabled)
            {
                _log.Error(exception, message);
            }
        }

        public void ErrorFormat(string format, params object[] args)
        {
            if (IsErrorEnabled)
            {
                _log.Error(format, args);
            }
        }

        public void ErrorFormat(Exception exception, string format, params object[] args)
        {
            if (IsErrorEnabled)
            {
                _log.Error(exception, format, args);
            }
        }

        public void ErrorFormat(IFormatProvider formatProvider, string format, params object[] args)
        {
            if (IsErrorEnabled)
            {
                _log.Error(formatProvider, format, args);
            }
        }

        public void ErrorFormat(Exception exception, IFormatProvider formatProvider, string format, params object[] args)
        {
            if (IsErrorEnabled)
            {
                _log.Error(exception, formatProvider, format, args);
            }
        }


        /// <summary>
        /// The Fatal methods follow the same check-then-forward pattern with the Fatal flag.
        /// </summary>
        public void Fatal(string message)
        {
            if (IsFatalEnabled)
            {
                _log.Fatal(message);
            }
        }

        public void Fatal(Func<string> messageFactory)
        {
            if (IsFatalEnabled)
            {
                _log.Fatal(messageFactory());
            }
        }

        /// <summary>
        /// The exception moves to the first argument for NLog.
        /// </summary>
        public void Fatal(string message, Exception exception)
        {
            if (IsFatalEnabled)
            {
                _log.Fatal(exception, message);
            }
        }

        public void FatalFormat(string format, params object[] args)
        {
            if (IsFatalEnabled)
            {
                _log.Fatal(format, args);
            }
        }

        public void FatalFormat(Exception exception, string format, params object[] args)
        {
            if (IsFatalEnabled)
            {
                _log.Fatal(exception, format, args);
            }
        }

        public void FatalFormat(IFormatProvider formatProvider, string format, params object[] args)
        {
            if (IsFatalEnabled)
            {
                _log.Fatal(formatProvider, format, args);
            }
        }

        public void FatalFormat(Exception exception, IFormatProvider formatProvider, string format, params object[] args)
        {
            if (IsFatalEnabled)
            {
                _log.Fatal(exception, formatProvider, format, args);
            }
        }


        /// <summary>
        /// The Info methods follow the same pattern, guarded by the Info flag.
        /// </summary>
        public void Info(string message)
        {
            if (IsInfoEnabled)
            {
                _log.Info(message);
            }
        }

        public void Info(Func<string> messageFactory)
        {
            if (IsInfoEnabled)
            {
                _log.Info(messageFactory());
            }
        }

        /// <summary>
        /// Same message and exception swap as in the other levels.
        /// </summary>
        public void Info(string message, Exception exception)
        {
            if (IsInfoEnabled)
            {
                _log.Info(exception, message);
            }
        }

        public void InfoFormat(string format, params object[] args)
        {
            if (IsInfoEnabled)
            {
                _log.Info(format, args);
            }
        }

        public void InfoFormat(Exception exception, string format, params object[] args)
        {
            if (IsInfoEnabled)
            {
                _log.Info(exception, format, args);
            }
        }

        public void InfoFormat(IFormatProvider formatProvider, string format, params object[] args)
        {
            if (IsInfoEnabled)
            {
                _log.Info(formatProvider, format, args);
            }
        }

        public void InfoFormat(Exception exception, IFormatProvider formatProvider, string format, params object[] args)
        {
            if (IsInfoEnabled)
            {
                _log.Info(exception, formatProvider, format, args);
            }
        }

        /// <summary>
        /// The Warn methods follow the same pattern with the Warn flag.
        /// </summary>
        public void Warn(string message)
        {
            if (IsWarnEnabled)
            {
                _log.Warn(message);
            }
        }

        public void Warn(Func<string> messageFactory)
        {
            if (IsWarnEnabled)
            {
                _log.Warn(messageFactory());
            }
        }

        /// <summary>
        /// The exception moves to the first argument for NLog.
        /// </summary>
        public void Warn(string message, Exception exception)
        {
            if (IsWarnEnabled)
            {
                _log.Warn(exception, message);
            }
        }

        public void WarnFormat(string format, params object[] args)
        {
            if (IsWarnEnabled)
            {
                _log.Warn(format, args);
            }
        }

        public void WarnFormat(Exception exception, string format, params object[] args)
        {
            if (IsWarnEnabled)
            {
                _log.Warn(exception, format, args);
            }
        }

        public void WarnFormat(IFormatProvider formatProvider, string format, params object[] args)
        {
            if (IsWarnEnabled)
            {
                _log.Warn(formatProvider, format, args);
            }
        }

        /// <summary>
        /// The exception, provider, format and args are forwarded in NLog's order.
        /// </summary>
        public void WarnFormat(Exception exception, IFormatProvider formatProvider, string format, params object[] args)
        {
            if (IsWarnEnabled)
            {
                _log.Warn(exception, formatProvider, format, args);
            }
        }

        #endregion
    }
}
