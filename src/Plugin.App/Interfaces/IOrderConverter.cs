using Resto.Front.Api.Data.Orders;
using UniversalCommunicatorClientLibrary.Models;

namespace Plugin.App.Interfaces
{
    public interface IOrderConverter
    {
        /// <summary>The order's fiscal cheque; throws when the order is not to be fiscalized.</summary>
        SaleRequest GetSaleRequest(ref IOrder order, bool isForce = false);
    }
}
