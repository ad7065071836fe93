/*
 * Extension methods that install the logging and validation interceptor setup into a Windsor
 * container and return the result of Install, so calls can be chained. The generic forms pick the
 * logger factory type T, which the installer registers as the IInterceptorLoggerFactory singleton.
 * InstallExtensions runs the logging installer first and then the validation installer.
 */
using Welmeno.Castle.Extensions.Infrastructure;
using Welmeno.Castle.Extensions.Interceptors;

namespace Welmeno.Castle.Extensions;

using global::Castle.Windsor;

public static class ContainerExtensions
{
    public static IWindsorContainer InstallExtensions(this IWindsorContainer container) => 
        InstallExtensions<CastleInterceptorLoggerFactory>(container);
    
    public static IWindsorContainer InstallExtensions<T>(this IWindsorContainer container) where T : IInterceptorLoggerFactory =>
        InstallValidationExtensions(InstallLoggingExtensions<T>(container));
        
    /// <summary>
    /// The non-generic logging install falls back to CastleInterceptorLoggerFactory through the
    /// installer's parameterless constructor.
    /// </summary>
    public static IWindsorContainer InstallLoggingExtensions(this IWindsorContainer container) =>
        container.Install(new LoggingInterceptorInstaller());

    public static IWindsorContainer InstallLoggingExtensions<T>(this IWindsorContainer container) where T: IInterceptorLoggerFactory => 
        container.Install(new LoggingInterceptorInstaller(typeof(T)));

    public static IWindsorContainer InstallValidationExtensions(this IWindsorContainer container) =>
        container.Install(new ValidationInterceptorInstaller());
}
