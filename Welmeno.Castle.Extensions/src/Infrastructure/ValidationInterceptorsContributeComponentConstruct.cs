/*
 * Adds a ValidatorInterceptor reference to each component model whose implementation type, or a
 * base class, carries ValidationAspectAttribute; models with no implementation type are skipped.
 * The interceptor checks the attribute again on every call.
 */
using Welmeno.Castle.Extensions.Interceptors;

namespace Welmeno.Castle.Extensions.Infrastructure;

using System;
using global::Castle.Core;
using global::Castle.MicroKernel;
using global::Castle.MicroKernel.ModelBuilder;

public class ValidationInterceptorsContributeComponentConstruct : IContributeComponentModelConstruction
{
    public virtual void ProcessModel(IKernel kernel, ComponentModel model) {
        Type implType = model.Implementation;
        if (implType != null) {
            object[] attr = implType.GetCustomAttributes(typeof(ValidationAspectAttribute), true);
            if (attr.Length > 0)
                model.Interceptors.Add(new InterceptorReference(typeof(ValidatorInterceptor)));
        }
    }
}
