/*
 * Provides the Bellissimo settings used by the generic ConfigurationService<BellissimoConfig>: the
 * default values and the names of the base and working XML files. The base class receives the
 * terminal info, the cache and the logger.
 */
using Clients.Bellissimo.Models;
using LazyCache;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using Serilog;

namespace Plugin.App.Services
{
    public class BellissimoPluginConfigurationService : ConfigurationService<BellissimoConfig>
    {
        public BellissimoPluginConfigurationService(GeneralTerminalInfo generalTerminal, IAppCache appCache, ILogger logger) : base(generalTerminal, appCache, logger)
        {
        }

        protected override BellissimoConfig GetDefaultConfig()
        {
            // TerminalId is not set here, so it keeps the BellissimoConfig default. Both tokens
            // default to a single underscore.
            return new BellissimoConfig
            {
                OrganizationToken = "_",
                OrganizationUrl = "https://branch.pizzeria.example",
                MenuToken = "_",
                MenuUrl = "https://delivery.pizzeria.example"
            };
        }

        protected override string BaseConfigFileName => "base.bellissimo_config.xml";

        protected override string ConfigFileName => "bellissimo_config.xml";
    }
}
