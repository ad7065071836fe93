/*
 * Windsor installer for validation. It adds the contributor that attaches ValidatorInterceptor to
 * classes marked with ValidationAspectAttribute and registers that interceptor as a singleton,
 * which gets the kernel so it can resolve validators.
 */
using Welmeno.Castle.Extensions.Interceptors;

namespace Welmeno.Castle.Extensions.Infrastructure;

using global::Castle.MicroKernel.Registration;
using global::Castle.MicroKernel.SubSystems.Configuration;
using global::Castle.Windsor;

public class ValidationInterceptorInstaller : IWindsorInstaller
{
    public void Install(IWindsorContainer container, IConfigurationStore store)
    {
        container.Kernel.ComponentModelBuilder.AddContributor(
            new ValidationInterceptorsContributeComponentConstruct());

        container.Register(Component.For<ValidatorInterceptor>().LifestyleSingleton());
    }
}
