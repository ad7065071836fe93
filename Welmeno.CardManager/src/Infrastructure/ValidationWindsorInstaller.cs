/*
 * Wires FluentValidation into Windsor. It registers a singleton validator factory, plus every
 * IValidator<> implementation, public or not, found in the auto-register assemblies, each as a
 * singleton under all its interfaces. The factory answers validator lookups by asking the same
 * container.
 */
using System;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using FluentValidation;

namespace Welmeno.CardManager.Infrastructure
{
    public class ValidationWindsorInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(
                Component.For<IValidatorFactory>()
                    .ImplementedBy<WindsorValidatorFactory>()
                    .LifestyleSingleton()
                    );

            // This uses the same assembly list as DefaultWindsorInstaller, so validators in other
            // assemblies are never registered.
            foreach (var assembly in DefaultWindsorInstaller.AutoRegisterAssemblies)
            {
                container.Register(
                    Classes
                        .FromAssembly(assembly)
                        .IncludeNonPublicTypes()
                        .BasedOn(typeof(IValidator<>))
                        .WithServiceAllInterfaces()
                        .LifestyleSingleton()
                        );
            }
        }
    }

    public class WindsorValidatorFactory : ValidatorFactoryBase
    {
        private readonly IWindsorContainer container;

        public WindsorValidatorFactory(IWindsorContainer container)
        {
            this.container = container;
        }

        /// <inheritdoc />
        public override IValidator CreateInstance(Type validatorType)
        {
            // The check comes first because Resolve throws for a type with no registration.
            // Returning null instead signals that no validator exists for that type.
            if (this.container.Kernel.HasComponent(validatorType))
            {
                return container.Resolve(validatorType) as IValidator;
            }

            return null;
        }
    }
}
