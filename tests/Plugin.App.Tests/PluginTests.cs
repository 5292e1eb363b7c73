/*
 * Starts the plugin through the test terminal and checks what it exposes. Then it disposes the
 * plugin and checks that no more cheques are sent and that the host's plugin menu is empty.
 */
using System;
using System.Linq;
using Plugin.App.Interfaces;
using Resto.Front.Api.Data.Orders;
using Xunit;
using static Plugin.App.Tests.Terminal;

namespace Plugin.App.Tests
{
    public class PluginTests
    {
        private static readonly IPaymentItem[] Card50000 = { Pay(PaymentTypeKind.Card, 50000) };

        [Fact]
        public void PluginStartsInTheHostAndStops()
        {
            using (var terminal = new Terminal())
            {
                var nomenclature = terminal.Resolve<INomenclatureService>();
                var pizza = nomenclature.GetProduct(Product(1).Id);
                Assert.Equal(("1500001", "4780000000011", "10901001001000000"), (pizza.PackageCode, pizza.Barcode, pizza.Ikpu));
                Assert.Null(nomenclature.GetProduct(Guid.NewGuid()));
                Assert.Equal("Bellissimo", Assert.Single(terminal.Host.PluginsMenu).Key);
                Assert.NotNull(terminal.Close(Build(new Order(), Card50000, Item(1, 50000))));

                terminal.Plugin.Dispose();
                // After Dispose, a closed order produces no cheque, so Close returns null.
                Assert.Null(terminal.Close(Build(new Order(), Card50000, Item(1, 50000))));
                Assert.Empty(terminal.Host.PluginsMenu);
                Assert.Contains("Плагин Bellissimo запущен", terminal.ReadLog());
            }
        }
    }
}
