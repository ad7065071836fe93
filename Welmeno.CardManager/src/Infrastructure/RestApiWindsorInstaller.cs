/*
 * Registers the REST-related services in a Castle Windsor container. These are a singleton JSON
 * converter, two named transient IHttpClient implementations, a singleton HTTP client provider
 * built by a factory with fixed settings, and a transient support-service client built on each
 * resolve. The provider factory pulls IServiceLocator and the JSON converter from the kernel, so
 * IServiceLocator has to be resolvable when the provider is first requested. The support client
 * reads its URL from app settings at resolve time, so a missing setting fails only when that
 * client is requested, not during install.
 */
using System;
using System.Configuration;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Welmeno.CardManager.Net;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Services.ApiGateways;

namespace Welmeno.CardManager.Infrastructure
{
    public class RestApiWindsorInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(
                Component.For<IJsonConvertService>()
                    .ImplementedBy<JsonConvertService>()
                    .LifestyleSingleton());
            // Both IHttpClient components share one service type, so each carries a name for
            // selection. An unnamed resolve of IHttpClient gets the first one registered,
            // ResilientHttpClient.
            container.Register(
                Component.For<IHttpClient>()
                    .ImplementedBy<ResilientHttpClient>()
                    .Named("ResilientHttpClient")
                    .LifestyleTransient());
            container.Register(
                Component.For<IHttpClient>()
                    .ImplementedBy<StandardHttpClient>()
                    .Named("StandardHttpClient")
                    .LifestyleTransient());
            container.Register(
                Component.For<IHttpClientProvider>().ImplementedBy<HttpClientProvider>().UsingFactoryMethod<HttpClientProvider>(k =>
                {
                    // The settings are fixed in code: 3 retries, a timeout of 30 and the resilient
                    // client switched on. None of them come from configuration.
                    var httpConfig = new HttpClientConfiguration
                    {
                        RetryCount = 3,
                        Timeout = 30,
                        UseResilientHttp = true,
                    };
                    var loc = k.Resolve<IServiceLocator>();
                    var jsonConvertService = k.Resolve<IJsonConvertService>();
                    var httpClientProvider = new HttpClientProvider(loc, jsonConvertService, httpConfig);
                    return httpClientProvider;
                }).LifestyleSingleton());
            container.Register(
                Component.For<ISupportServiceClient>().
                ImplementedBy<SupportServiceClient>()
                .UsingFactoryMethod(k =>
                {
                    var httpClientProvider = k.Resolve<IHttpClientProvider>();
                    var jsonConvertService = k.Resolve<IJsonConvertService>();
                    // This is read on every resolve because the component is transient. An absent
                    // or empty key throws before any client is built.
                    var supportServiceUrl = ConfigurationManager.AppSettings["SupportServiceUrl"];
                    if (string.IsNullOrEmpty(supportServiceUrl))
                    {
                        throw new InvalidOperationException("Parameter SupportServiceUrl not found in configuration file");
                    }
                    var supportServiceClient = new SupportServiceClient(httpClientProvider, jsonConvertService, supportServiceUrl);
                    return supportServiceClient;
                })
                .LifestyleTransient());
        }
    }
}
