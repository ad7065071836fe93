/*
 * Adapts a Windsor container to IServiceLocator, forwarding each Resolve overload unchanged to the
 * matching container call. Only the constructor and the two Type-based overloads check for null
 * before forwarding; the generic overloads pass their arguments straight through to the container.
 */
using System;
using System.Collections.Generic;
using Castle.Windsor;
using Welmeno.CardManager;

namespace Welmeno.CardManager.Infrastructure
{
    public class WindsorServiceLocator : IServiceLocator
    {
        private readonly IWindsorContainer container;

        public WindsorServiceLocator(IWindsorContainer container)
        {
            Guard.ThrowIfNull(container, nameof(container));
            this.container = container;
        }

        public object Resolve(Type type)
        {
            Guard.ThrowIfNull(type, nameof(type));
            return this.container.Resolve(type);
        }

        public object Resolve(Type type, IEnumerable<KeyValuePair<string, object>> arguments)
        {
            Guard.ThrowIfNull(type, nameof(type));
            return this.container.Resolve(type, arguments);
        }

        public T Resolve<T>()
             where T : class
        {
            return this.container.Resolve<T>();
        }

        /// <summary>
        /// Selects a component by its registration name, such as "StandardHttpClient" from the REST
        /// installer.
        /// </summary>
        public T Resolve<T>(string named)
             where T : class
        {
            return this.container.Resolve<T>(named);
        }

        public T Resolve<T>(IEnumerable<KeyValuePair<string, object>> arguments)
             where T : class
        {
            return this.container.Resolve<T>(arguments);
        }

        public T Resolve<T>(string named, IEnumerable<KeyValuePair<string, object>> arguments)
             where T : class
        {
            return this.container.Resolve<T>(named, arguments);
        }

    }
}
