/*
 * Template for DynamicProxy interceptors. Intercept first asks CanIntercept, and calls it rejects
 * proceed untouched; the rest are split on the method's return type. For Task or Task<T>,
 * OnInvoking runs before Proceed, and the completion hooks run in a continuation once the task
 * ends. All other methods run synchronously inside a try/catch. Subclasses override OnInvoking,
 * OnInvoked and OnInvokeException, which do nothing here.
 */
using System.Threading.Tasks;
using global::Castle.DynamicProxy;

namespace Welmeno.Castle.Extensions.Interceptors;

using System;
using System.Reflection;

public abstract class InterceptorBase: IInterceptor
{
    public void Intercept(IInvocation invocation) {
        if (!this.CanIntercept(invocation)) {
            invocation.Proceed();
            return;
        }

        this.ProcessInvocation(invocation);
    }
    
    protected virtual bool CanIntercept(IInvocation invocation) => true;
    
    /// <summary>
    /// Only Task and Task&lt;T&gt; count as async; for example, Task&lt;int&gt; matches through its
    /// generic definition Task&lt;&gt;.
    /// </summary>
    protected static bool IsAsyncMethod(MethodInfo method) => method.ReturnType == typeof(Task) || (method.ReturnType.IsGenericType && method.ReturnType.GetGenericTypeDefinition() == typeof(Task<>));

    private void ProcessInvocation(IInvocation invocation)
    {
        if (IsAsyncMethod(invocation.Method)) {
            this.InterceptAsync(invocation);
        } else {
            this.InterceptSync(invocation);
        }
    }

    private void InterceptAsync(IInvocation invocation)
    {
        this.OnInvoking(invocation);
        invocation.Proceed();

        ((Task)invocation.ReturnValue).ContinueWith((Task task) =>
        {
            // The continuation does not replace the returned task, so the caller awaits the
            // original and the hooks may run after the caller resumes. task.Exception is an
            // AggregateException, so the hook gets that wrapper rather than the inner exception.
            var exc = task.Exception;
            if (exc != null) {
                this.OnInvokeException(invocation, exc);
            } else {
                // Result is read by reflection because T is not known here; a plain Task reports
                // null as its return value.
                Type type = task.GetType();
                if (!type.IsGenericType) {
                    this.OnInvoked(invocation, null);
                } else {
                    var returnValue = type.GetProperty("Result").GetValue(task);
                    this.OnInvoked(invocation, returnValue);
                }
            }
        });
    }

    private void InterceptSync(IInvocation invocation)
    {
        this.OnInvoking(invocation);

        try {
            invocation.Proceed();
            // OnInvoked sits inside the try, so an exception thrown by OnInvoked itself also
            // reaches OnInvokeException.
            this.OnInvoked(invocation, invocation.ReturnValue);
        } catch (Exception exc) {
            this.OnInvokeException(invocation, exc);
            // Rethrows with throw; after the hook, so the caller still sees the original exception
            // and its stack trace.
            throw;
        }
    }

    protected virtual void OnInvoking(IInvocation invocation)
    {
    }

    protected virtual void OnInvoked(IInvocation invocation, object returnValue)
    {
    }

    protected virtual void OnInvokeException(IInvocation invocation, Exception exc)
    {
    }

}
