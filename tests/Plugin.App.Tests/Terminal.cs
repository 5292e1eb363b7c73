using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Autofac;
using Clients.Bellissimo.Models;
using LazyCache;
using Plugin.App.Services;
using Plugin.Sdk.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Host;
using Servers;
using UniversalCommunicatorClientLibrary.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.App.Tests
{
    /// <summary>A terminal as a new user sets it up: the services' stand-in, settings saved in a configs folder, the plugin started by the host.</summary>
    internal sealed class Terminal : IDisposable
    {
        public readonly string ConfigsPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        public readonly Server Server;
        public readonly HostStandIn Host;
        public readonly EntryPoint Plugin;

        public Terminal(string terminalId = "open-terminal")
        {
            // Port 0 makes the OS pick a free port, and the listener is stopped so the server can
            // bind that same port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Server = new Server(((IPEndPoint)listener.LocalEndpoint).Port);
            listener.Stop();
            Server.Start();
            Host = new HostStandIn(ConfigsPath);
            PluginContext.Operations = Host;
            PluginContext.Notifications = Host;
            PluginContext.Integration = Host;
            var terminal = new GeneralTerminalInfo(ConfigsPath);
            new BellissimoPluginConfigurationService(terminal, new CachingService(), Serilog.Log.Logger).Save(new BellissimoConfig
            {
                TerminalId = terminalId,
                MenuUrl = Server.Url,
                MenuToken = "menu-token",
                OrganizationUrl = Server.Url,
                OrganizationToken = "organization-token"
            });
            new UniversalCommunicatorPluginConfigurationService(terminal, new CachingService(), Serilog.Log.Logger)
                .Save(Communicator("communicator-token"));
            Plugin = new EntryPoint();
        }

        public UniversalCommutatorConfig Communicator(string token, bool featureFlag = false, string notFiscalSource = "")
            => new UniversalCommutatorConfig { Server = Server.Url, Token = token, FeatureFlag = featureFlag, NotFiscalSource = notFiscalSource };

        public T Resolve<T>() => Plugin.Container.Resolve<T>();

        /// <summary>Closes the order in the host; the cheque the communicator kept for it, or null.</summary>
        public SaleRequest Close(IOrder order)
        {
            // This relies on CloseOrder finishing the send before it returns; a cheque sent later
            // would be missed, and null would be returned.
            var before = Server.Sales.Count;
            Host.CloseOrder(order);
            return Server.Sales.Count > before ? Server.Sales.Last() : null;
        }

        public string ReadLog()
        {
            // FileShare.ReadWrite lets the log be read while another handle still has it open for
            // writing.
            using (var stream = new FileStream(Path.Combine(ConfigsPath, "Logs", "Bellissimo.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        public void Dispose()
        {
            // The plugin is disposed before the folder holding its log and settings is deleted.
            Plugin.Dispose();
            Server.Dispose();
            Directory.Delete(ConfigsPath, true);
        }

        /// <summary>
        /// ResultSum defaults to the cost, so only a given resultSum makes a line go below or above
        /// its cost. TaxPercent is always 12.
        /// </summary>
        public static OrderProductItem Item(int product, decimal cost, decimal? resultSum = null, string code = null) => new OrderProductItem
        {
            Product = Product(product, code),
            Cost = cost,
            ResultSum = resultSum ?? cost,
            TaxPercent = 12
        };

        public static Product Product(int number, string code = null)
            => new Product { Id = new Guid($"00000000-0000-0000-0000-{number:D12}"), Name = "P" + number, OuterEconomicActivityNomenclatureCode = code };

        public static PaymentItem Pay(PaymentTypeKind kind, decimal sum, string name = null)
            => new PaymentItem { Type = new PaymentType { Kind = kind, Name = name ?? kind.ToString() }, Sum = sum };

        public static T Build<T>(T order, IPaymentItem[] payments, params IOrderRootItem[] items) where T : Order
        {
            order.Items = items;
            order.Payments = payments;
            // Only top-level product items count here, and modifiers and compound items are left
            // out. For example, the order in ClosedOrderIsFiscalized totals 72000.
            order.ResultSum = items.OfType<OrderProductItem>().Sum(item => item.ResultSum);
            return order;
        }
    }
}
