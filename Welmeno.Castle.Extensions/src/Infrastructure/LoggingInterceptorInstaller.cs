/*
 * Windsor installer that wires up logging. It adds a model contributor that attaches
 * LoggingInterceptor to classes marked with LoggingAspectAttribute, then registers the chosen
 * logger factory and the interceptor as singletons. The interceptor's constructor takes its
 * IInterceptorLoggerFactory from that registration.
 */
using Welmeno.Castle.Extensions.Interceptors;

namespace Welmeno.Castle.Extensions.Infrastructure;

using System;
using global::Castle.Core;
using global::Castle.MicroKernel.Registration;
using global::Castle.MicroKernel.SubSystems.Configuration;
using global::Castle.Windsor;

public class LoggingInterceptorInstaller : IWindsorInstaller
{
    private readonly Type loggerFactory;
    
    public LoggingInterceptorInstaller(): this(typeof(CastleInterceptorLoggerFactory))
    {
    }
    
    public LoggingInterceptorInstaller(Type loggerFactory)
    {
        this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        // A type that does not implement IInterceptorLoggerFactory, for example typeof(string),
        // fails here when the installer is built rather than later when the component is resolved.
        if (!typeof(IInterceptorLoggerFactory).IsAssignableFrom(loggerFactory)) 
            throw new ArgumentOutOfRangeException(nameof(loggerFactory), $"Type {loggerFactory} does not implement {typeof(IInterceptorLoggerFactory)}");
    }

    public void Install(IWindsorContainer container, IConfigurationStore store)
    {
        container.Kernel.ComponentModelBuilder.AddContributor(
            new LoggingInterceptorsContributeComponentConstruct());

        container.Register(
            Component.For<IInterceptorLoggerFactory>().ImplementedBy(this.loggerFactory)
                .LifestyleSingleton());

        container.Register(
            Component.For<LoggingInterceptor>()
                .LifestyleSingleton());
    }
}
