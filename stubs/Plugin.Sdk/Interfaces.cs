// Replacement for the maker's plugin SDK: what a plugin gives the SDK.
using System.Collections.Generic;
using System.Reactive.Disposables;
using Autofac;

namespace Plugin.Sdk.Interfaces
{
    public interface IFrontPlugin
    {
        void Configuration(ContainerBuilder builder);

        void Run(IContainer container, CompositeDisposable subscription);

        void Stop(IContainer container);

        Dictionary<string, string> GetTags(IComponentContext context);
    }

    /// <summary>What the SDK reads of the plugin.</summary>
    public interface IGeneralConstants
    {
        /// <summary>Names the log file and the plugins-menu button.</summary>
        string PluginName { get; }
    }
}

namespace Plugin.Sdk.Models
{
    public class GeneralTerminalInfo
    {
        public GeneralTerminalInfo(string configsDirectoryPath) => ConfigsDirectoryPath = configsDirectoryPath;

        public string ConfigsDirectoryPath { get; }
    }
}
