/*
 * Fiscalizes each order as it closes. Start subscribes to the notification service's OrderClosed
 * stream, and Dispose ends that subscription. Each order pushed there is turned into a sale
 * request by the order converter, then sent through a communicator client. A failure in either
 * step is logged with the order's number and id and caught here, so the exception does not escape
 * into the OrderClosed subscription.
 */
using System;
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Serilog;
using UniversalCommunicatorClientLibrary;

namespace Plugin.App.Services
{
    public class FiscalizationService : IFiscalizationService, IDisposable
    {
        private readonly INotificationService _notificationService;
        private readonly IOrderConverter _orderConverter;
        private readonly Func<IUniversalCommunicatorClient> _universalCommunicatorClient;
        private readonly ILogger _logger;
        private IDisposable _subscription;

        public FiscalizationService(INotificationService notificationService, IOrderConverter orderConverter,
            Func<IUniversalCommunicatorClient> universalCommunicatorClient, ILogger logger)
        {
            _notificationService = notificationService;
            _orderConverter = orderConverter;
            _universalCommunicatorClient = universalCommunicatorClient;
            _logger = logger;
        }

        public void Start()
            => _subscription = _notificationService.OrderClosed.Subscribe(Fiscalize);

        private void Fiscalize(IOrder order)
        {
            try
            {
                var cheque = _orderConverter.GetSaleRequest(ref order);
                // The factory is called again for each order, so a client is requested per sale
                // rather than held by the service.
                var receipt = _universalCommunicatorClient().Sale(cheque);
                _logger.Information("Заказ [{OrderNum}:{OrderId}] фискализирован, чек {Receipt}", order.Number, order.Id, receipt);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Заказ [{OrderNum}:{OrderId}] не фискализирован: {Message}", order.Number, order.Id, ex.Message);
            }
        }

        public void Dispose() => _subscription?.Dispose();
    }
}
