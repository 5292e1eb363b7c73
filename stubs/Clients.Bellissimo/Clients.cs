// Replacement for the maker's Bellissimo client: the organization and menu services over HTTP, answers cached.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Clients.Bellissimo.Interfaces;
using Clients.Bellissimo.Models;
using LazyCache;
using Newtonsoft.Json;
using Serilog;

namespace Clients.Bellissimo.Interfaces
{
    public interface IOrganizationClient
    {
        OrganizationDto GetOrganization(string terminalId);
    }

    public interface IMenuItemsClient
    {
        List<ProductDto> GetMenuItems();
    }
}

namespace Clients.Bellissimo.Clients
{
    public abstract class BellissimoClient
    {
        protected readonly BellissimoConfig Config;
        private readonly ILogger _logger;
        private readonly IAppCache _cache;

        protected BellissimoClient(BellissimoConfig config, ILogger logger, IAppCache cache)
        {
            Config = config;
            _logger = logger;
            _cache = cache;
        }

        /// <summary>GET of a Bellissimo service; a failed call is logged and gives null.</summary>
        protected T Get<T>(string url, string token) where T : class
        {
            try
            {
                return _cache.GetOrAdd($"{url}|{token}", () =>
                {
                    using (var client = new WebClient { Encoding = Encoding.UTF8 })
                    {
                        client.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
                        return JsonConvert.DeserializeObject<T>(client.DownloadString(url));
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Сервис Bellissimo {Url} не ответил", url);
                return null;
            }
        }
    }

    public class OrganizationClient : BellissimoClient, IOrganizationClient
    {
        public OrganizationClient(BellissimoConfig config, ILogger logger, IAppCache cache) : base(config, logger, cache)
        {
        }

        public OrganizationDto GetOrganization() => GetOrganization(Config.TerminalId);

        public OrganizationDto GetOrganization(string terminalId)
            => Get<OrganizationDto>($"{Config.OrganizationUrl?.TrimEnd('/')}/organizations/{terminalId}", Config.OrganizationToken);
    }

    public class MenuItemsClient : BellissimoClient, IMenuItemsClient
    {
        public MenuItemsClient(BellissimoConfig config, ILogger logger, IAppCache cache) : base(config, logger, cache)
        {
        }

        public List<ProductDto> GetMenuItems()
            => Get<List<ProductDto>>($"{Config.MenuUrl?.TrimEnd('/')}/menu-items", Config.MenuToken) ?? new List<ProductDto>();
    }
}
