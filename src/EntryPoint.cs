/*
 * Wires FrontPlugin and GeneralConstantsService into the SDK's WPF entry-point base class. The
 * overrides only supply a blank logger configuration and hand container pre-building to the base.
 */
using Autofac;
using Plugin.Sdk;
using Resto.Front.Api.Attributes;
using Serilog;
using System.Reflection;

namespace Plugin
{
    [PluginLicenseModuleId(21016318)]
    public sealed class EntryPoint : EntryPointWpfV8<FrontPlugin, 
        App.Services.GeneralConstantsService>
    {
        /// <summary>
        /// Возможность донастроить logger configuration для отдельного плагина
        /// </summary>
        protected override LoggerConfiguration GetLoggerConfiguration()
            => new LoggerConfiguration();

        public override ContainerBuilder PreBuild(ContainerBuilder builder, Assembly assembly)
            => base.PreBuild(builder, assembly);
    }
}
