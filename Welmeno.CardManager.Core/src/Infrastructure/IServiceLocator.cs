/*
 * Contract for resolving services by Type or by generic parameter, optionally by registration
 * name. Extra arguments are passed as name-object pairs, and the generic overloads are restricted
 * to reference types.
 */
using System;
using System.Collections.Generic;

namespace Welmeno.CardManager.Infrastructure
{
    public interface IServiceLocator
    {
        object Resolve(Type type);

        object Resolve(Type type,
            IEnumerable<KeyValuePair<string, object>> arguments);

        T Resolve<T>() where T : class;

        T Resolve<T>(string named) where T : class;

        T Resolve<T>(IEnumerable<KeyValuePair<string, object>> arguments) where T : class;

        T Resolve<T>(string named, IEnumerable<KeyValuePair<string, object>> arguments)
            where T : class;
    }
}
