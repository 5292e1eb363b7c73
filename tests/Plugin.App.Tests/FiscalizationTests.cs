using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Plugin.App.Services;
using Resto.Front.Api.Data.Orders;
using Xunit;
using static Plugin.App.Tests.Terminal;

namespace Plugin.App.Tests
{
    public class FiscalizationTests
    {
        /// <summary>
        /// Both cover exactly 80000, which is the cost of a single Item(x, 80000) and also the
        /// total of Mixed, 50000 + 30000.
        /// </summary>
        private static readonly IPaymentItem[] Cash80000 = { Pay(PaymentTypeKind.Cash, 80000) };
        private static readonly IPaymentItem[] Card80000 = { Pay(PaymentTypeKind.Card, 80000) };

        // P1 carries the economic activity code, P2 does not.
        private static OrderProductItem[] Mixed => new[] { Item(1, 50000, code: "56.10"), Item(2, 30000) };

        /// <summary>
        /// Only orders built here carry a service type and an origin name, while a plain new
        /// Order() is what the windows test uses as dine-in.
        /// </summary>
        private static DeliveryOrder Delivery(OrderServiceTypes type, string origin = "Site")
            => new DeliveryOrder { OriginName = origin, OrderType = new OrderType { OrderServiceType = type } };

        /// <summary>
        /// Gives the cheque's line names in order, where Terminal.Product names each product P plus
        /// its number.
        /// </summary>
        private static string[] Names(UniversalCommunicatorClientLibrary.Models.SaleRequest sale)
            => sale.SaleParams.Items.Select(item => item.Name).ToArray();

        [Fact]
        public void ClosedOrderIsFiscalized()
        {
            using (var terminal = new Terminal())
            {
                var pizza = Item(1, 80000, 72000);
                // The zero-cost modifier P3 is expected to stay off the cheque, while both P2
                // modifiers go on it.
                pizza.AssignedModifiers = new[] { Item(2, 10000), Item(3, 0) };
                var combo = new OrderCompoundItem
                {
                    PrimaryComponent = Item(4, 30000),
                    SecondaryComponent = Item(5, 30000),
                    CommonModifiers = new[] { Item(2, 5000) }
                };
                // The payments total 150000, against 147000 on the cheque lines (72000 + 10000 +
                // 30000 + 30000 + 5000).
                var sale = terminal.Close(Build(new Order(),
                    new[] { Pay(PaymentTypeKind.Card, 100000), Pay(PaymentTypeKind.Cash, 50000) }, pizza, combo));

                Assert.Equal(("301234567", "Bellissimo Chilanzar", "Tashkent, Chilanzar 1"),
                    (sale.CompanyInn, sale.CompanyName, sale.CompanyAddress));
                Assert.Equal(new[] { "P1", "P2", "P4", "P5", "P2" }, Names(sale));
                var line = sale.SaleParams.Items[0];
                // For the pizza, Price is 80000 × 100 and Discount is (80000 − 72000) × 100. Vat
                // is 7200000 × 12 / 112 = 771428.57, rounded to 771429, and Amount is 1000 for one
                // unit.
                Assert.Equal((1000u, 8000000L, 800000L, 771429L, 0L, 12u, "1500001", "4780000000011", "10901001001000000"),
                    (line.Amount, line.Price, line.Discount, line.Vat, line.Other, line.VatPercent, line.PackageCode, line.Barcode, line.ClassCode));
                // Card keeps 100000 × 100, but cash drops to 47000 × 100 because the 3000 paid
                // above the cheque's 147000 comes off the cash.
                Assert.Equal((10000000L, 4700000L), (sale.SaleParams.ReceivedCard, sale.SaleParams.ReceivedCash));
            }
        }

        [Fact]
        public void CertificateBonusAndNegativeDiscountAreSpread()
        {
            using (var terminal = new Terminal())
            {
                // The lines total 60000 + 40000 + 12000 = 112000, which a 30000 certificate, a
                // 20000 SailPlay bonus and 62000 by card cover exactly. The third line's result
                // sum is above its cost.
                var sale = terminal.Close(Build(new Order(), new[]
                {
                    Pay(PaymentTypeKind.Unknown, 30000, "Сертификат #1"),
                    Pay(PaymentTypeKind.External, 20000, "SailPlay"),
                    Pay(PaymentTypeKind.Card, 62000)
                }, Item(1, 60000), Item(2, 40000), Item(4, 10000, 12000)));

                var items = sale.SaleParams.Items;
                // The certificate's 3000000 goes into Other by each line's share of 112000. Here
                // 60/112 gives 1607142.86 (1607143) and 40/112 gives 1071428.57 (1071429), and the
                // last line takes the remainder 321428, so the three add up exactly.
                Assert.Equal(new[] { 1607143L, 1071429L, 321428L }, items.Select(item => item.Other));
                // The bonus's 2000000 is shared in the same 60:40:12 ratio into Discount, and the
                // last line again takes the remainder, 2000000 − 1071428 − 714285 = 214287.
                Assert.Equal(new[] { 1071428L, 714285L, 214287L }, items.Select(item => item.Discount));
                // Price is the result sum 12000 × 100, not the lower cost, so the third line's
                // Discount holds only its bonus share.
                Assert.Equal(1200000L, items[2].Price);

                // Price is the line's whole cost: a weighed half and two units of the same cost share the bonus equally.
                var weighed = Item(1, 20000);
                weighed.Amount = 0.5m;
                var twoUnits = Item(2, 20000);
                twoUnits.Amount = 2;
                sale = terminal.Close(Build(new Order(), new[] { Pay(PaymentTypeKind.External, 10000, "SailPlay"), Pay(PaymentTypeKind.Cash, 30000) }, weighed, twoUnits));
                // Both lines cost 20000 whatever their amounts, so each takes half of the 10000 ×
                // 100 bonus.
                Assert.Equal(new[] { 500000L, 500000L }, sale.SaleParams.Items.Select(item => item.Discount));

                // A certificate is shared by what each line costs after its discount, so no line goes below zero.
                sale = terminal.Close(Build(new Order(), new[] { Pay(PaymentTypeKind.Unknown, 11000, "Сертификат #2") }, Item(1, 10000, 1000), Item(2, 10000)));
                // The after-discount sums, 1000 and 10000, add up to the certificate's 11000, so
                // each line gets exactly its own sum × 100.
                Assert.Equal(new[] { 100000L, 1000000L }, sale.SaleParams.Items.Select(item => item.Other));
            }
        }

        [Fact]
        public void RefusedOrdersAreLoggedAndNothingIsSent()
        {
            using (var terminal = new Terminal())
            {
                // There are six closes, each expected to be refused for one reason: no payments,
                // product P9, 70000 paid for 80000, no items, a wrong token, and no server.
                terminal.Close(Build(new Order(), new IPaymentItem[0], Item(1, 80000)));
                terminal.Close(Build(new Order(), Card80000, Item(9, 80000)));
                terminal.Close(Build(new Order(), new[] { Pay(PaymentTypeKind.Card, 70000) }, Item(1, 80000)));
                terminal.Close(Build(new Order(), Card80000));
                terminal.Resolve<UniversalCommunicatorPluginConfigurationService>().Save(terminal.Communicator("wrong-token"));
                terminal.Close(Build(new Order(), Card80000, Item(1, 80000)));
                terminal.Server.Stop();
                terminal.Close(Build(new Order(), Card80000, Item(1, 80000)));

                Assert.Empty(terminal.Server.Sales);
                var log = terminal.ReadLog();
                // The log gets one marker per refused close; the messages below are checked only
                // for presence, not for which close wrote them.
                Assert.Equal(6, Regex.Matches(log, "не фискализирован:").Count);
                Assert.Contains("ни один из типов оплаты", log);
                Assert.Contains("Не удалось получить данные для P9", log);
                Assert.Contains("Типы оплат должны полностью покрывать стоимость заказа", log);
                Assert.Contains("Чек не содержит позиций для фискализации", log);
                Assert.Contains("Неверный токен", log);
            }
        }

        [Fact]
        public void FiscalWindowsDecideWhatGoesOnTheCheque()
        {
            // Dine-in and pick-up windows closed, delivery window open.
            using (var terminal = new Terminal("delivery-terminal"))
            {
                // This dine-in order holds only P2, which has no economic activity code, so
                // nothing is left to fiscalize and no cheque is sent.
                Assert.Null(terminal.Close(Build(new Order(), Cash80000, Item(2, 80000))));
                Assert.Contains("Заказ не был фискализирован", terminal.ReadLog());

                var dineIn = terminal.Close(Build(new Order(), Cash80000, Mixed));
                // In the closed dine-in window only P1, the line with an activity code, goes on
                // the cheque.
                Assert.Equal(new[] { "P1" }, Names(dineIn));
                // ReceivedCash is cut to P1's 50000 × 100, though 80000 was paid.
                Assert.Equal(5000000L, dineIn.SaleParams.ReceivedCash);
                // Courier delivery falls in the open window and keeps both lines, while pick-up is
                // closed and keeps only P1.
                Assert.Equal(new[] { "P1", "P2" }, Names(terminal.Close(Build(Delivery(OrderServiceTypes.DeliveryByCourier), Card80000, Mixed))));
                Assert.Equal(new[] { "P1" }, Names(terminal.Close(Build(Delivery(OrderServiceTypes.ForWhenPickUp), Cash80000, Mixed))));
            }
        }

        [Fact]
        public void SavedSettingsReachTheNextOrder()
        {
            using (var terminal = new Terminal("delivery-terminal"))
            {
                // Before the save, FeatureFlag is off and no source is excluded, so dine-in keeps
                // only P1 and a Wolt delivery is sent.
                Assert.Equal(new[] { "P1" }, Names(terminal.Close(Build(new Order(), Card80000, Mixed))));
                Assert.NotNull(terminal.Close(Build(Delivery(OrderServiceTypes.DeliveryByCourier, "Wolt"), Card80000, Mixed)));

                terminal.Resolve<UniversalCommunicatorPluginConfigurationService>()
                    .Save(terminal.Communicator("communicator-token", featureFlag: true, notFiscalSource: "Yandex;wolt"));
                // This gives the saved settings time to reach the running plugin before the next
                // close.
                Thread.Sleep(1500);

                // With the flag on, the closed dine-in window keeps both lines.
                Assert.Equal(new[] { "P1", "P2" }, Names(terminal.Close(Build(new Order(), Card80000, Mixed))));
                // The origin Wolt matches the listed wolt despite the different case, so the
                // delivery is refused and logged.
                Assert.Null(terminal.Close(Build(Delivery(OrderServiceTypes.DeliveryByCourier, "Wolt"), Card80000, Mixed)));
                Assert.Contains("не из фискализируемого источника", terminal.ReadLog());
            }
        }
    }
}
