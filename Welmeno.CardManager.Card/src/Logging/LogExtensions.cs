/*
 * Adds extension methods on ILog for entry and exit tracing, plus developer-only debug output.
 * Entry, EntryFormat, Exit and ExitFormat always forward to Debug or DebugFormat. The DevDebug
 * methods carry a Conditional attribute, so calls to them exist only in code compiled with
 * DEBUG_DEV_DATA defined.
 */
using System;

namespace Welmeno.CardManager.Card.Logging
{
    /// <summary>
    /// Protokollierungsmethoden für ILog.
    /// </summary>
    public static class LogExtensions
    {
        /// <summary>
        /// Entry and Exit pass the message on unchanged, and they log at the same level as a plain
        /// Debug call.
        /// </summary>
        public static void Entry(this ILog log, string message)
        {
            log.Debug(message);
        }

        public static void EntryFormat(this ILog log, string format, params object[] args)
        {
            log.DebugFormat(format, args);
        }

        public static void Exit(this ILog log, string message)
        {
            log.Debug(message);
        }

        public static void ExitFormat(this ILog log, string format, params object[] args)
        {
            log.DebugFormat(format, args);
        }

        /// <summary>
        /// Without DEBUG_DEV_DATA in the calling assembly, the compiler drops the whole call,
        /// including the evaluation of its arguments. Values built only for these calls then cost
        /// nothing at run time.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_DEV_DATA")]
        public static void DevDebug(this ILog log, string message)
        {
            log.Debug(message);
        }

        [System.Diagnostics.Conditional("DEBUG_DEV_DATA")]
        public static void DevDebug(this ILog log, Func<string> messageFactory)
        {
            // The factory is handed to Debug as it is, and this method never calls it.
            log.Debug(messageFactory);
        }

        [System.Diagnostics.Conditional("DEBUG_DEV_DATA")]
        public static void DevDebug(this ILog log, string message, Exception exception)
        {
            log.Debug(message, exception);
        }

        [System.Diagnostics.Conditional("DEBUG_DEV_DATA")]
        public static void DevDebugFormat(this ILog log, string format, params object[] args)
        {
            log.DebugFormat(format, args);
        }

        /// <summary>
        /// In this overload the exception comes first, ahead of the format string and arguments.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_DEV_DATA")]
        public static void DevDebugFormat(this ILog log, Exception exception, string format, params object[] args)
        {
            log.DebugFormat(exception, format, args);
        }

        [System.Diagnostics.Conditional("DEBUG_DEV_DATA")]
        public static void DevDebugFormat(this ILog log, IFormatProvider formatProvider, string format, params object[] args)
        {
            log.DebugFormat(formatProvider, format, args);
        }

        /// <summary>
        /// This overload passes the exception, the format provider, the format string and the
        /// arguments to DebugFormat in that order.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_DEV_DATA")]
        public static void DevDebugFormat(this ILog log, Exception exception, IFormatProvider formatProvider, string format, params object[] args)
        {
            log.DebugFormat(exception, formatProvider, format, args);
        }
    }
}
