/*
 * Builds one AutoMapper configuration in the Windsor container from every Profile subclass found
 * by scanning from three assemblies, and exposes a mapper on top of it. Profiles are registered
 * first under their Profile base. The shared IConfigurationProvider is built lazily on first
 * resolve by pulling all of them from the kernel, and IMapper wraps that configuration.
 */
using System.Linq;

using AutoMapper;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;

using Welmeno.CardManager;
using Welmeno.CardManager.Services;

namespace Welmeno.CardManager.Infrastructure
{
    /// <summary>
    /// Addes configured AutoMapper instance to container. Can resolve instance of AutoMapper with all registred maps.
    /// </summary>
    /// <remarks>
    /// Contains all maps/profiles from all assemblies in container.
    /// </remarks>
    public class AutoMapperInstaller : IWindsorInstaller
    {
        
        #region IWindsorInstaller Members

        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // WithServiceBase registers each found class under the Profile service, which is what
            // lets ResolveAll<Profile> below return every one of them.
            container.Register(Classes.FromAssemblyInThisApplication(typeof(AutoMapperInstaller).Assembly)
                                   .BasedOn<Profile>()
                                   .WithServiceBase());
            container.Register(Classes.FromAssemblyInThisApplication(typeof(Guard).Assembly)
                                   .BasedOn<Profile>()
                                   .WithServiceBase());
            container.Register(Classes.FromAssemblyInThisApplication(typeof(ViewModels.StartupContentViewModel).Assembly)
                                   .BasedOn<Profile>()
                                   .WithServiceBase());

            // The factory runs once, on the first resolve, because of the singleton lifestyle; a
            // Profile registered after that point is not added to the configuration.
            container.Register(Component.For<IConfigurationProvider>()
                                   .UsingFactoryMethod(kernel =>
                                                       new MapperConfiguration(configuration =>
                                                                                   {
                                                                                       // Resolves every registered Profile and adds each to
                                                                                       // the configuration; with none found, the
                                                                                       // configuration holds no maps.
                                                                                       kernel.ResolveAll<Profile>()
                                                                                             .ToList()
                                                                                             .ForEach(
                                                                                                 configuration.
                                                                                                     AddProfile);
                                                                                       
                                                                                   }))
                                   .LifestyleSingleton());

            // No lifestyle is given, so Windsor's default singleton applies; passing
            // kernel.Resolve lets the mapper create the types it instantiates through the
            // container.
            container.Register(Component.For<IMapper>()
                                   .UsingFactoryMethod(kernel =>
                                                       new Mapper(kernel.Resolve<IConfigurationProvider>(),
                                                               kernel.Resolve)));
        }

        #endregion
    }
}
