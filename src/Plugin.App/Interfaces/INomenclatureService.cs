using System;
using Clients.Bellissimo.Models;

namespace Plugin.App.Interfaces
{
    public interface INomenclatureService
    {
        /// <summary>Loads the menu from the Bellissimo menu service.</summary>
        void Start();

        /// <summary>The menu's product, null when the menu does not know it.</summary>
        ProductDto GetProduct(Guid productId);
    }
}
