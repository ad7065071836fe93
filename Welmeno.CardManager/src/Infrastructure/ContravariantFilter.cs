using System;
using System.Linq;

using Castle.MicroKernel;

namespace Welmeno.CardManager.Infrastructure
{
    /// <summary>
    /// Filter that enables covariance and contravariance for any type of generic interface
    /// IHandlersFilter is safe for stateless covariant interfaces,
    /// but heavily relies on invariant interfaces that have out/in
    /// contravariant generic parameters set.
    /// </summary>
    public class ContravariantFilter : IHandlersFilter
    {
        /// <summary>
        /// Returns true only for closed or open generic services whose definition has exactly one
        /// type parameter, declared contravariant (in). For example, IHandler&lt;in T&gt;
        /// qualifies, but IFoo&lt;T&gt; and IBar&lt;in T, U&gt; do not.
        /// </summary>
        public bool HasOpinionAbout(Type service)
        {
            //IHandlersFilter is valid only if:
            //    
            //    1) service is generic
            //    2) has a single generic parameter that is contravariant.
            //
            if (!service.IsGenericType)
                return false;

            // The variance flags live on the generic definition's parameters, not on the closed
            // type's arguments, so the definition is looked up first.
            var types = service
                .GetGenericTypeDefinition()
                .GetGenericArguments();

            return types.Count() == 1 && types.Single().GenericParameterAttributes.HasFlag(System.Reflection.GenericParameterAttributes.Contravariant);
        }

        /// <summary>
        /// By default selects everything. This implementation does not filter,
        /// it only notifies Windsor to allow for contravariance checks and
        /// type replacements using generic constraints and variance, by
        /// issuing HasInterestIn = true for specific services.
        /// </summary>
        public IHandler[] SelectHandlers(Type service, IHandler[] handlers)
        {
            // Returns handlers unchanged, in Windsor's order.
            return handlers;
        }
    }
}
