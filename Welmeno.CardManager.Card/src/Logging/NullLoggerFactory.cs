/*
 * Supplies loggers when no real factory is configured: each Create method returns the single
 * NullLogger.Instance.
 */
using System;

namespace Welmeno.CardManager.Card.Logging
{
    class NullLoggerFactory : ILogFactory
    {
        /// <summary>
        /// This overload checks nothing and always returns the shared instance.
        /// </summary>
        public virtual ILog Create<T>()
        {
            return NullLogger.Instance;
        }

        public virtual ILog Create(Type type)
        {
            // A null type is rejected even though the logger returned would be the same.
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return NullLogger.Instance;
        }

        public ILog Create(string name)
        {
            // A null name throws ArgumentNullException, as a null type does in Create(Type).
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            return NullLogger.Instance;
        }
    }
}
