// Example host: does iikoFront's part in loading the plugin, the licence check first.
using System;
using System.IO;
using System.Reflection;
using Plugin;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Host;

namespace FrontHost
{
    internal static class Program
    {
        private static int Main()
        {
            var moduleId = typeof(EntryPoint).GetCustomAttribute<PluginLicenseModuleIdAttribute>().ModuleId;
            if (!LicenseStandIn.IsModuleLicensed(moduleId))
            {
                Console.WriteLine($"Module {moduleId} is not licensed: plugin {typeof(EntryPoint).FullName} is not loaded.");
                return 1;
            }

            var host = new HostStandIn(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configs"));
            PluginContext.Operations = host;
            PluginContext.Notifications = host;
            PluginContext.Integration = host;
            using (new EntryPoint())
                Console.ReadLine();
            return 0;
        }
    }
}
