using LazyCache;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using Serilog;
using UniversalCommunicatorClientLibrary.Models;

namespace Plugin.App.Services
{
    public class UniversalCommunicatorPluginConfigurationService : ConfigurationService<UniversalCommutatorConfig>
    {
        public UniversalCommunicatorPluginConfigurationService(GeneralTerminalInfo generalTerminal, IAppCache appCache, ILogger logger) : base(generalTerminal, appCache, logger)
        {
        }

        protected override UniversalCommutatorConfig GetDefaultConfig()
        {
            return new UniversalCommutatorConfig
            {
                Token = "_",
                Server = "http://localhost:5080",
                NotFiscalSource = string.Empty,
                FeatureFlag = false
            };
        }

        protected override string BaseConfigFileName => "base.universal_communicator_config.xml";

        protected override string ConfigFileName => "universal_communicator_config.xml";
    }
}
