/*
 * Implements ILog as a sink that discards everything: every Is*Enabled property returns false and
 * all 35 methods have empty bodies, so no message is formatted, no factory is called and no
 * exception is touched. The private constructor leaves Instance as the only object, and since it
 * holds no state, that one instance can serve every logger name and every thread.
 */
using System;

namespace Welmeno.CardManager.Card.Logging
{
    /// <summary>
    /// Logger that writes nothing: every level reports disabled and every call is ignored.
    /// </summary>
    public class NullLogger : ILog
    {
        /// <summary>
        /// Created once by the runtime when the class is first used; hand this out rather than a
        /// new object.
        /// </summary>
        public static readonly NullLogger Instance = new NullLogger();

        /// <summary>
        /// Private, so no code outside the class can create a second instance.
        /// </summary>
        private NullLogger()
        {
        }

        /// <summary>
        /// All false, so a caller that checks a level first skips the work of building the message
        /// as well.
        /// </summary>
        public bool IsDebugEnabled => false;
        public bool IsErrorEnabled => false;
        public bool IsFatalEnabled => false;
        public bool IsInfoEnabled => false;
        public bool IsWarnEnabled => false;

        public void Debug(string message) { }
        /// <summary>
        /// The factory is never invoked, so the text it would build is never computed.
        /// </summary>
        public void Debug(Func<string> messageFactory) { }
        public void Debug(string message, Exception exception) { }
        /// <summary>
        /// The arguments are ignored, so a null or malformed format raises nothing here.
        /// </summary>
        public void DebugFormat(string format, params object[] args) { }
        public void DebugFormat(Exception exception, string format, params object[] args) { }
        public void DebugFormat(IFormatProvider formatProvider, string format, params object[] args) { }
        public void DebugFormat(Exception exception, IFormatProvider formatProvider, string format, params object[] args) { }

        public void Error(string message) { }
        public void Error(Func<string> messageFactory) { }
        public void Error(string message, Exception exception) { }
        public void ErrorFormat(string format, params object[] args) { }
        public void ErrorFormat(Exception exception, string format, params object[] args) { }
        public void ErrorFormat(IFormatProvider formatProvider, string format, params object[] args) { }
        public void ErrorFormat(Exception exception, IFormatProvider formatProvider, string format, params object[] args) { }

        public void Fatal(string message) { }
        public void Fatal(Func<string> messageFactory) { }
        public void Fatal(string message, Exception exception) { }
        public void FatalFormat(string format, params object[] args) { }
        public void FatalFormat(Exception exception, string format, params object[] args) { }
        public void FatalFormat(IFormatProvider formatProvider, string format, params object[] args) { }
        public void FatalFormat(Exception exception, IFormatProvider formatProvider, string format, params object[] args) { }

        public void Info(string message) { }
        public void Info(Func<string> messageFactory) { }
        public void Info(string message, Exception exception) { }
        public void InfoFormat(string format, params object[] args) { }
        public void InfoFormat(Exception exception, string format, params object[] args) { }
        public void InfoFormat(IFormatProvider formatProvider, string format, params object[] args) { }
        public void InfoFormat(Exception exception, IFormatProvider formatProvider, string format, params object[] args) { }

        public void Warn(string message) { }
        public void Warn(Func<string> messageFactory) { }
        public void Warn(string message, Exception exception) { }
        public void WarnFormat(string format, params object[] args) { }
        public void WarnFormat(Exception exception, string format, params object[] args) { }
        public void WarnFormat(IFormatProvider formatProvider, string format, params object[] args) { }
        public void WarnFormat(Exception exception, IFormatProvider formatProvider, string format, params object[] args) { }
    }
}
