/*
 * Checks that the plugin's two configuration services start from defaults, publish each save to
 * subscribers, and keep saved values for a new container. Each container is built the way the
 * plugin registers itself, plus terminal info pointing at a temporary configs folder and the
 * global Serilog logger. The second container gets a fresh LazyCache default cache, so its values
 * are expected to come from what was saved on disk rather than from memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autofac;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Plugin.App.Services;
using Plugin.Sdk.Models;
using Serilog;
using UniversalCommunicatorClientLibrary.Models;
using Xunit;

namespace Plugin.App.Tests
{
    public class SettingsTests
    {
        private static IContainer Container(string configsPath)
        {
            var builder = new ContainerBuilder();
            new FrontPlugin().Configuration(builder);
            builder.RegisterInstance(new GeneralTerminalInfo(configsPath));
            builder.RegisterInstance(Log.Logger);
            return builder.Build();
        }

        [Fact]
        public void SettingsAreKeptAndChangesReachEveryInstance()
        {
            var configsPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // With nothing saved, the Bellissimo settings are expected to fall back to this file,
            // as the TerminalId assertion checks. The file is deleted in finally so that it cannot
            // affect other tests.
            var baseFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "base.bellissimo_config.xml");
            File.WriteAllText(baseFile, "<BellissimoConfig><TerminalId>base-terminal</TerminalId></BellissimoConfig>");
            try
            {
                using (var container = Container(configsPath))
                {
                    var communicator = container.Resolve<UniversalCommunicatorPluginConfigurationService>();
                    // Nothing has been saved yet, so the communicator settings are the defaults:
                    // token "_", an empty NotFiscalSource and FeatureFlag off.
                    Assert.Equal(("_", "", false), (communicator.Get().Token, communicator.Get().NotFiscalSource, communicator.Get().FeatureFlag));
                    Assert.Equal("base-terminal", container.Resolve<BellissimoPluginConfigurationService>().Get().TerminalId);

                    var heard = new List<UniversalCommutatorConfig>();
                    // The subscription is taken through a separate Resolve and disposed right
                    // after Save, so heard holds exactly what that one Save published.
                    using (container.Resolve<UniversalCommunicatorPluginConfigurationService>().Changed.Subscribe(heard.Add))
                        communicator.Save(new UniversalCommutatorConfig { Token = "saved", Server = "http://127.0.0.1:1", NotFiscalSource = "Wolt" });
                    Assert.Equal("saved", Assert.Single(heard).Token);
                }

                // As after the host restarts: LazyCache's default cache is the process's.
                CachingService.DefaultCacheProvider = new Lazy<ICacheProvider>(() => new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions())));
                using (var container = Container(configsPath))
                {
                    var saved = container.Resolve<UniversalCommunicatorPluginConfigurationService>().Get();
                    Assert.Equal(("saved", "http://127.0.0.1:1", "Wolt"), (saved.Token, saved.Server, saved.NotFiscalSource));
                }
            }
            finally
            {
                File.Delete(baseFile);
                // Directory.Delete throws on a missing folder, and the folder may not exist if the
                // test fails before anything is saved.
                if (Directory.Exists(configsPath)) Directory.Delete(configsPath, true);
            }
        }
    }
}
