/*
 * Model contributor that runs as Windsor builds component models. It adds a LoggingInterceptor
 * reference when the implementation type, or a base class (inherit is true), carries
 * LoggingAspectAttribute. Models without an implementation type are left unchanged.
 */
using Welmeno.Castle.Extensions.Aspects;
using Welmeno.Castle.Extensions.Interceptors;

namespace Welmeno.Castle.Extensions.Infrastructure;

using System;
using global::Castle.Core;
using global::Castle.MicroKernel;
using global::Castle.MicroKernel.ModelBuilder;

public class LoggingInterceptorsContributeComponentConstruct : IContributeComponentModelConstruction
{
    public virtual void ProcessModel(IKernel kernel, ComponentModel model) {
        Type implType = model.Implementation;
        if (implType != null) {
            object[] attr = implType.GetCustomAttributes(typeof(LoggingAspectAttribute), true);
            if (attr.Length > 0)
                model.Interceptors.Add(new InterceptorReference(typeof(LoggingInterceptor)));
        }
    }
}
