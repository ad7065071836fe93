/*
 * Narrows InterceptorBase so that only calls are processed where the target type, or the target
 * method itself, directly declares the attribute given by AttributeType; all other calls simply
 * proceed.
 */
using System.Linq;
using global::Castle.DynamicProxy;

namespace Welmeno.Castle.Extensions.Interceptors;

using System;

public abstract class AttributeBasedInterceptorBase : InterceptorBase
{
    protected override bool CanIntercept(IInvocation invocation)
    {
        Type attributeType = this.AttributeType;
        return invocation.TargetType.CustomAttributes.Any(x => x.AttributeType == attributeType) || invocation.MethodInvocationTarget.CustomAttributes.Any(x => x.AttributeType == attributeType);
    }
    
    protected abstract Type AttributeType { get; }
}
