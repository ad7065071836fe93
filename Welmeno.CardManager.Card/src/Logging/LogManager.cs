/*
 * Keeps the one process-wide logger factory and hands out loggers from it. It starts with a
 * NullLoggerFactory, and code inside the assembly can replace it through LogFactory. Every read
 * and write of the field goes through one lock object, and the GetLogger methods call the factory
 * only after they leave the lock.
 */
using System;

namespace Welmeno.CardManager.Card.Logging
{
    public static class LogManager
    {
        /// <summary>
        /// The field starts as a NullLoggerFactory, so GetLogger works before any factory is
        /// configured.
        /// </summary>
        private static ILogFactory _logFactory = new NullLoggerFactory();
        private static object _syncObject = new object();

        internal static ILogFactory LogFactory
        {
            get
            {
                lock (_syncObject)
                {
                    return _logFactory;
                }
            }
            set
            {
                // Assigning null puts back a fresh NullLoggerFactory, so the field is never null.
                // This new factory is built before the lock is taken.
                ILogFactory newLogFactory = value != null ? value : new NullLoggerFactory();
                lock (_syncObject)
                {
                    _logFactory = newLogFactory;
                }
            }
        }

        public static ILog GetLogger<T>()
        {
            ILogFactory logFactory;
            // The factory reference is copied under the lock, and Create is called outside it. A
            // slow Create then does not block other threads, and a factory swapped in meanwhile
            // only affects later calls.
            lock (_syncObject)
            {
                logFactory = _logFactory;
            }
            return logFactory.Create<T>();
        }

        public static ILog GetLogger(Type type)
        {
            ILogFactory logFactory;
            lock (_syncObject)
            {
                logFactory = _logFactory;
            }
            return logFactory.Create(type);
        }

        public static ILog GetLogger(string name)
        {
            ILogFactory logFactory;
            lock (_syncObject)
            {
                logFactory = _logFactory;
            }
            return logFactory.Create(name);
        }
    }
}
