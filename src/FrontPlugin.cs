/*
 * Registers the plugin's shared cache, configuration services, long-running services and clients
 * with Autofac, then starts two services once the container exists. Configuration wires everything
 * into the builder. The three clients are built by factory lambdas that pull settings from the
 * configuration services each time they are resolved. Run needs a container built from this
 * Configuration, and starts the nomenclature service before the fiscalization service. Stop does
 * nothing and GetTags returns an empty dictionary.
 */
using Autofac;
using Autofac.Builder;
using Autofac.Core;
using Clients.Bellissimo.Clients;
using Clients.Bellissimo.Interfaces;
using LazyCache;
using Plugin.App.Interfaces;
using Plugin.App.Services;
using Plugin.Sdk.Interfaces;
using Serilog;
using System.Collections.Generic;
using System.Reactive.Disposables;
using UniversalCommunicatorClientLibrary;

namespace Plugin
{
    public class FrontPlugin : IFrontPlugin
    {
        public void Configuration(ContainerBuilder builder)
        {            
            // One CachingService instance is registered as IAppCache, so every client resolved
            // below receives the same cache object.
            builder.Register(_ => new CachingService())
                .As<IAppCache>()
                .SingleInstance();

            builder.RegisterType<UniversalCommunicatorPluginConfigurationService>()
                .AsSelf();

            builder.RegisterType<BellissimoPluginConfigurationService>()
                .AsSelf();

            // Single instances, so the service started in Run is the same object any other
            // component resolving it receives.
            builder.RegisterType<FiscalizationService>()
                .As<IFiscalizationService>() 
                .SingleInstance();

            builder.RegisterType<NomenclatureService>()
                .As<INomenclatureService>()   
                .SingleInstance();

            builder.RegisterType<OrderConverter>()
                .As<IOrderConverter>();

            // No lifetime is given, so Autofac builds a new client, re-reading the Bellissimo
            // settings through Get, on every resolve; settings saved later reach clients resolved
            // afterwards.
            builder.Register(ctx => new MenuItemsClient(
                    ctx.Resolve<BellissimoPluginConfigurationService>().Get(),
                    ctx.Resolve<ILogger>(),
                    ctx.Resolve<IAppCache>()))
                .As<IMenuItemsClient>();

            builder.Register(ctx => new OrganizationClient(
                    ctx.Resolve<BellissimoPluginConfigurationService>().Get(),
                    ctx.Resolve<ILogger>(),
                    ctx.Resolve<IAppCache>()))
                .As<IOrganizationClient>();

            builder.Register(ctx => new UniversalCommunicatorClient(
                    ctx.Resolve<ILogger>(),
                    ctx.Resolve<UniversalCommunicatorPluginConfigurationService>().Get()))
                .As<IUniversalCommunicatorClient>();
        }

        public void Run(IContainer container, CompositeDisposable subscription)
        {
            // The subscription argument is not used, so nothing started here is tied to its
            // disposal.
            container.Resolve<INomenclatureService>().Start();
            container.Resolve<IFiscalizationService>().Start();
        }

        public void Stop(IContainer container)
        { }

        public Dictionary<string, string> GetTags(IComponentContext context)
            => new Dictionary<string, string>();
    }
}
