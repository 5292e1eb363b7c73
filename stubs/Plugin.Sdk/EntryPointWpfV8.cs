// Replacement for the maker's plugin SDK: the class the host creates; builds the plugin's container and runs it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using Autofac;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models;
using Plugin.Sdk.Wpf;
using ReactiveUI;
using Resto.Front.Api;
using Serilog;

namespace Plugin.Sdk
{
    public abstract class EntryPointWpfV8<TPlugin, TConstants> : Resto.Front.Api.IFrontPlugin
        where TPlugin : Interfaces.IFrontPlugin, new()
        where TConstants : class, IGeneralConstants, new()
    {
        private readonly CompositeDisposable _subscription = new CompositeDisposable();
        private readonly TPlugin _plugin = new TPlugin();

        protected EntryPointWpfV8()
        {
            var constants = new TConstants();
            var terminal = new GeneralTerminalInfo(PluginContext.Integration.GetConfigsDirectoryPath());
            var logger = GetLoggerConfiguration()
                .WriteTo.File(Path.Combine(terminal.ConfigsDirectoryPath, "Logs", constants.PluginName + ".log"))
                .CreateLogger();

            var assembly = GetType().Assembly;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(logger).As<ILogger>();
            builder.RegisterInstance(PluginContext.Operations).As<IOperationService>();
            builder.RegisterInstance(PluginContext.Notifications).As<INotificationService>();
            builder.RegisterInstance(terminal);
            builder.RegisterInstance(constants);
            _plugin.Configuration(builder);
            Container = PreBuild(builder, assembly).Build();

            _plugin.Run(Container, _subscription);
            logger.Information("Плагин {Plugin} запущен, теги {@Tags}", constants.PluginName, _plugin.GetTags(Container));
            _subscription.Add(PluginContext.Operations.AddButtonToPluginsMenu(constants.PluginName,
                viewManager => SettingsWindow.Show(Container, viewManager, assembly, constants.PluginName)));
        }

        public IContainer Container { get; }

        protected virtual LoggerConfiguration GetLoggerConfiguration() => new LoggerConfiguration();

        /// <summary>Registers the assembly's view models, resolved by the settings window.</summary>
        public virtual ContainerBuilder PreBuild(ContainerBuilder builder, Assembly assembly)
        {
            builder.RegisterTypes(LoadableTypes(assembly).Where(IsViewModel).ToArray())
                .As<IRoutableViewModel>();
            return builder;
        }

        // Where WPF is missing (Mono) the views and view models don't load: there is no settings screen to register.
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { return ex.Types.Where(type => type != null); }
        }

        private static bool IsViewModel(Type type)
        {
            try { return typeof(IRoutableViewModel).IsAssignableFrom(type); }
            catch (TypeLoadException) { return false; }
        }

        public void Dispose()
        {
            _plugin.Stop(Container);
            _subscription.Dispose();
            Container.Dispose();
        }
    }
}
