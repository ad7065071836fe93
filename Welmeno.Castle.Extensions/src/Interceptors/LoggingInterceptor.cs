/*
 * Writes a debug line before and after each intercepted call, and an error line when a call fails,
 * through an IInterceptorLogger cached per target type. The call text is the method name followed
 * by its arguments, each rendered by GetObjectValue. Parameters and return values marked
 * SkipLogging appear as ###. A call is intercepted when the type or method carries
 * LoggingAspectAttribute or the target implements INotifyPropertyChanged. CanLogMethod then
 * decides whether debug lines are written, while a failure of any intercepted call is logged as an
 * error.
 */
using global::Castle.MicroKernel;
using global::Castle.Core.Logging;
using Welmeno.Castle.Extensions.Aspects;

namespace Welmeno.Castle.Extensions.Interceptors;

using global::Castle.DynamicProxy;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;

public class LoggingInterceptor : AttributeBasedInterceptorBase
{
    /// <summary>
    /// One static lock, shared by all instances, guards the check-then-add in GetLogger.
    /// </summary>
    private static readonly object LoggersDictionaryLock = new object();

    private readonly IInterceptorLoggerFactory loggerFactory;

    /// <summary>
    /// Cache of loggers keyed by target type, so the factory is asked once per type for each
    /// interceptor instance.
    /// </summary>
    private readonly IDictionary<Type, IInterceptorLogger> loggers =
        new ConcurrentDictionary<Type, IInterceptorLogger>();
    
    public LoggingInterceptor(IInterceptorLoggerFactory loggerFactory)
    {
        Guard.ThrowIfNull(loggerFactory, nameof(loggerFactory));
        this.loggerFactory = loggerFactory;
    }
    
    protected override Type AttributeType => typeof(LoggingAspectAttribute);
    
    protected override bool CanIntercept(IInvocation invocation)
    {
        // A target implementing INotifyPropertyChanged is intercepted even when no
        // LoggingAspectAttribute is present.
        bool isPropertySupport = invocation.InvocationTarget is INotifyPropertyChanged;
        return base.CanIntercept(invocation) | isPropertySupport;
    }

    protected override void OnInvoked(IInvocation invocation, object returnValue)
    {
        IInterceptorLogger logger = this.GetLogger(invocation);
        if (logger.IsDebugEnabled && this.CanLogMethod(invocation)) {
            string methodName = this.GetMethodLogText(invocation);
            // Default text: void methods show "void", null results show "result => null" and any
            // other result shows "result => ###". The real value is shown only if
            // CanLogReturnValue allows it, so Add(2, 3) returning 5 logs "Add(2, 3) : result =>
            // 5". A plain Task method is not void and gets null, so it logs "result => null".
            var returnValueText = invocation.MethodInvocationTarget.ReturnType == typeof(void) ? "void" : returnValue == null ? "result => null" : "result => ###";
            if (returnValue != null && invocation.MethodInvocationTarget.ReturnType != typeof(void) && this.CanLogReturnValue(invocation)) {
                returnValueText = $"result => {this.GetObjectValue(returnValue)}";
            }

            logger.Debug($"{methodName} : {returnValueText}");
        }
    }

    private IInterceptorLogger GetLogger(IInvocation invocation)
    {
        // Keyed by TargetType, so all methods of one class share one logger created for that
        // class.
        Type targetType = invocation.TargetType;
        IInterceptorLogger logger = null;
        // Lookup and creation happen under the lock, so two threads meeting a new type create a
        // single logger; otherwise IDictionary.Add could throw on the duplicate key.
        lock (LoggersDictionaryLock)
        {
            if (this.loggers.ContainsKey(targetType)) {
                logger = this.loggers[targetType];
            } else {
                logger = this.loggerFactory.Create(targetType);
                this.loggers.Add(targetType, logger);
            }
        }
        return logger;
    }

    protected virtual string GetMethodLogText(IInvocation invocation)
    {
        // For Save(int id, [SkipLogging] string pwd, string note) called with 42, "x" and "abc",
        // this builds Save(42, ###, "abc").
        var sb = new StringBuilder(invocation.MethodInvocationTarget.Name).Append("(");
        // Collects the positions of parameters whose attribute type is exactly
        // SkipLoggingAttribute.
        var skipParams = invocation.MethodInvocationTarget
            .GetParameters()
            .Where(p => p.GetCustomAttributes().Any(a => a.GetType() == typeof(SkipLoggingAttribute)))
            .Select(p => p.Position)
            .ToArray();

        // Arguments line up with parameters by position, so index i matches the parameter whose
        // Position is i.
        for (int i = 0; i < invocation.Arguments.Length; i++)
        {
            if (i > 0) {
                sb.Append(", ");
            }

            if (skipParams.Contains(i)) {
                sb.Append("###");
                continue;
            }
            
            sb.Append(this.GetObjectValue(invocation.Arguments[i]));
        }

        sb.Append(")");

        return sb.ToString();
    }

    /// <summary>
    /// The order of the cases matters. IList&lt;string&gt; is tested before string and IList, so a
    /// List&lt;string&gt; {"a","b"} or a string array prints [a,b]. Other lists print only their
    /// type name and count, e.g. an int array of three gives "Int32[]: 3 items".
    /// </summary>
    protected virtual object GetObjectValue(object value)
    {
        if (value == null) {
            return "null";
        }

        switch (value)
        {
            case IList<string> items:
                return "[" + string.Join(",", items.ToArray()) + "]";
            case string text:
                return "\"" + text + "\"";
            case IList collection:
                string typeName = value.GetType().Name;
                return $"{typeName}: {collection?.Count} items";
            // Certificates are shown only by serial number and thumbprint.
            case X509Certificate2 certificate:
                return "{ SerialNumber=" + certificate.SerialNumber + ", Thumbprint=" + certificate.Thumbprint + " }";
        }

        Type valueType = value.GetType();
        // Each comma-separated name from Enum.Format gets the enum type as a prefix, and the parts
        // are joined with |; Color.Red alone gives "Color.Red".
        if (valueType.IsEnum) {
            return string.Join("|", Enum.Format(valueType, value, "G").Split(',').Select(s => valueType.Name + "." + s));
        }

        // Any other value is returned as is, and the string interpolation in the callers turns it
        // into text with ToString.
        return value;
    }

    /// <summary>
    /// Errors are logged whatever the debug level, CanLogMethod or a SkipLogging on the method; the
    /// argument text still masks skipped parameters.
    /// </summary>
    protected override void OnInvokeException(IInvocation invocation, Exception exc)
    {
        string methodName = this.GetMethodLogText(invocation);
        IInterceptorLogger logger = this.GetLogger(invocation);
        logger.Error($"{methodName} exc: {exc}", exc);
    }

    /// <summary>
    /// Runs before Proceed, so this line appears before the target method executes.
    /// </summary>
    protected override void OnInvoking(IInvocation invocation)
    {
        IInterceptorLogger logger = this.GetLogger(invocation);
        if (logger.IsDebugEnabled && this.CanLogMethod(invocation)) {
            var name = this.GetMethodLogText(invocation);
            logger.Debug(name);
        }
    }

    /// <summary>
    /// Property accessors (special-name methods starting with get_ or set_, in any case) are logged
    /// only when the class or the accessor carries LoggingPropertyAspectAttribute, and SkipLogging
    /// is not consulted for them. Other special-name methods, such as event add_ and remove_
    /// methods, go on to the SkipLogging check like ordinary methods.
    /// </summary>
    private bool CanLogMethod(IInvocation invocation)
    {
        if (invocation.MethodInvocationTarget.IsSpecialName)
        {
            if (invocation.MethodInvocationTarget.Name.StartsWith("get_", StringComparison.InvariantCultureIgnoreCase) ||
                invocation.MethodInvocationTarget.Name.StartsWith("set_", StringComparison.InvariantCultureIgnoreCase))
            {
                if (invocation.TargetType.CustomAttributes
                        .Any(a => a.AttributeType == typeof(LoggingPropertyAspectAttribute)))
                {
                    return true;
                }
                
                return invocation.MethodInvocationTarget.CustomAttributes
                    .Any(x => x.AttributeType == typeof(LoggingPropertyAspectAttribute));
            }
        }
        return !invocation.MethodInvocationTarget.CustomAttributes.Any(a => a.AttributeType == typeof(SkipLoggingAttribute));
    }

    /// <summary>
    /// With no ReturnParameter the value may be logged; otherwise [return: SkipLogging] hides it
    /// and leaves "result =&gt; ###".
    /// </summary>
    private bool CanLogReturnValue(IInvocation invocation)
    {
        if (invocation.MethodInvocationTarget.ReturnParameter == null) {
            return true;
        }

        return !invocation.MethodInvocationTarget.ReturnParameter.CustomAttributes
            .Any(a => a.AttributeType == typeof(SkipLoggingAttribute));
    }
}
