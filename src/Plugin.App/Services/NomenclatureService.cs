/*
 * Keeps the menu items fetched from the menu-items client in memory, keyed by product id, and
 * answers product lookups from that cache.
 */
using System;
using System.Collections.Generic;
using Clients.Bellissimo.Interfaces;
using Clients.Bellissimo.Models;
using Plugin.App.Interfaces;
using Serilog;

namespace Plugin.App.Services
{
    public class NomenclatureService : INomenclatureService
    {
        private readonly IMenuItemsClient _menuItemsClient;
        private readonly ILogger _logger;
        private readonly Dictionary<Guid, ProductDto> _products = new Dictionary<Guid, ProductDto>();

        public NomenclatureService(IMenuItemsClient menuItemsClient, ILogger logger)
        {
            _menuItemsClient = menuItemsClient;
            _logger = logger;
        }

        public void Start()
        {
            // A repeated id keeps the last item, and the dictionary is never cleared, so calling
            // Start again only adds or overwrites entries.
            foreach (var product in _menuItemsClient.GetMenuItems())
                _products[product.Id] = product;
            _logger.Information("Из сервиса Беллисимо загружено позиций меню: {Count}", _products.Count);
        }

        /// <summary>
        /// Gives null for an unknown id, and for every id before Start has loaded.
        /// </summary>
        public ProductDto GetProduct(Guid productId)
            => _products.TryGetValue(productId, out var product) ? product : null;
    }
}
