/*
 * Extension helpers that scan assemblies and register matching classes in Windsor, with one
 * Register call per assembly. The first-interface variants expose each class under its first
 * interface as a singleton. The remaining variant exposes each class under its own type and one
 * given interface as a transient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Castle.MicroKernel.Registration;
using Castle.Windsor;

namespace Welmeno.CardManager.Infrastructure
{
    public static class WindsorInstallerExtensions
    {
        public static void RegisterComponentsFirstInterface(this IWindsorContainer container,
            IEnumerable<Assembly> autoRegisterAssemblies,
            IEnumerable<string> typeNamePostfixes)
        {
            // The match is case-sensitive: the suffix "Service" matches CardService but not
            // CardServices. A type the kernel already reports as a component is skipped, so
            // calling this after explicit registrations does not register those types again.
            container.RegisterComponentsServiceFirstInterface(autoRegisterAssemblies, t =>
                typeNamePostfixes.Any(p => t.Name.EndsWith(p)) && !container.Kernel.HasComponent(t));
        }

        public static void RegisterComponentsServiceFirstInterface(this IWindsorContainer container,
            IEnumerable<Assembly> autoRegisterAssemblies,
            Predicate<Type> typePredicate)
        {
            var assemblies = autoRegisterAssemblies;
            foreach (var assembly in assemblies)
            {
                container.Register(
                    Classes
                        .FromAssembly(assembly)
                        .Where(typePredicate)
                        .WithServiceFirstInterface()
                        .LifestyleSingleton()
                );
            }
        }

        public static void RegisterComponentsService(this IWindsorContainer container,
            IEnumerable<Assembly> autoRegisterAssemblies,
            Predicate<Type> typePredicate,
            Type serviceInterface)
        {
            var assemblies = autoRegisterAssemblies;
            foreach (var assembly in assemblies)
            {
                // WithServiceSelf followed by Select registers each class under both its own type
                // and serviceInterface. Either one resolves to a new transient instance.
                container.Register(
                    Classes
                        .FromAssembly(assembly)
                        .Where(typePredicate)
                        .WithServiceSelf()
                        .WithService.Select(new[] { serviceInterface })
                        .LifestyleTransient()
                );
            }
        }
    }
}
