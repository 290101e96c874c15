/*
 * Runs the waiter HTTP API over OWIN at Settings.Default.BraratroWaiterHost with the fixture's
 * services, and drives it with HttpClient. Check-in posts a guest code for an order and check-out
 * sends DELETE to the same path. Loyalty and payment-limit reads are GETs under the order's URL.
 * Successful commands answer 204, refusals come as 200 with a JSON WaiterMessage, and the server
 * is disposed before the final state is checked.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.FenviLix.Core.Contracts;
using Resto.Front.Api.FenviLix.HostedService;
using Resto.Front.Api.FenviLix.Models.PluginModels;
using Resto.Front.Api.FenviLix.Properties;
using Xunit;

namespace Resto.Front.Api.FenviLix.Tests
{
    [Collection(PluginCollection.Name)]
    public sealed class WaiterApiTests
    {
        /// <summary>
        /// Card code of the fixture guest Сидорова, whose write-off share is 50%.
        /// </summary>
        private const string SidorovaCard = "100300";

        private readonly PluginFixture _fixture;

        public WaiterApiTests(PluginFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task WaiterApi_ChecksInReportsAndChecksOutAGuest()
        {
            _fixture.ResetHost();
            var order = _fixture.Host.AddOrder();
            order.AddProductItem(_fixture.Latte);
            var orderUrl = OrderUrl(order);

            using (StartServer())
            using (var client = new HttpClient())
            {
                // The ping endpoint answers 204 No Content.
                Assert.Equal(HttpStatusCode.NoContent, (await client.GetAsync(Settings.Default.BraratroWaiterHost + "ping")).StatusCode);

                Assert.Equal(HttpStatusCode.NoContent, (await CheckInAsync(client, order, SidorovaCard)).StatusCode);
                Assert.True(_fixture.Get<IPridaRoService>().OrderHasGuest(order.Id));
                Assert.Single(order.CustomerIds);

                var second = await CheckInAsync(client, order, SidorovaCard);
                Assert.Equal(MessageConstants.GuestIsAlreadyExistsInOrderMessage, (string)(await ReadAsync(second))["WaiterMessage"]);

                var loyalty = await ReadAsync(await client.GetAsync(orderUrl + "/loyalty"));
                Assert.Equal(MessageConstants.WalletName, (string)loyalty["UserWallets"][0]["Name"]);
                // The single wallet shows a positive balance.
                Assert.True((decimal)loyalty["UserWallets"][0]["Balance"] > 0);

                // Latte 200 with Сидорова's 50% write-off.
                var limits = await ReadAsync(await client.GetAsync(orderUrl + "/paymentLimits"));
                // 50% of the latte's 200 gives 100.
                Assert.Equal(100m, (decimal)limits["BonusSum"]);

                Assert.Equal(HttpStatusCode.NoContent, (await CheckOutAsync(client, order)).StatusCode);
            }

            // After check-out the guest is unbound on the host, in the plug-in and in the back-end
            // order.
            Assert.False(_fixture.Get<IPridaRoService>().OrderHasGuest(order.Id));
            Assert.Empty(order.CustomerIds);
            lock (_fixture.BackEnd.Sync)
            {
                Assert.Null(_fixture.Tenant.Orders[order.Id].GuestId);
            }
        }

        [Fact]
        public async Task WaiterApi_OrderWithoutAGuest_GetsMessagesAndNoBonuses()
        {
            _fixture.ResetHost();
            var order = _fixture.Host.AddOrder();
            order.AddProductItem(_fixture.Latte);

            using (StartServer())
            using (var client = new HttpClient())
            {
                var unknownCode = await ReadAsync(await CheckInAsync(client, order, "999999"));
                Assert.Equal(MessageConstants.GuestNotFoundMessage, (string)unknownCode["WaiterMessage"]);
                var checkout = await ReadAsync(await CheckOutAsync(client, order));
                Assert.Equal(MessageConstants.NoGuestInOrderExceptionMessage, (string)checkout["WaiterMessage"]);
                // Without a guest, loyalty answers 204 without a body and the bonus limit is 0.
                Assert.Equal(HttpStatusCode.NoContent, (await client.GetAsync(OrderUrl(order) + "/loyalty")).StatusCode);
                var limits = await ReadAsync(await client.GetAsync(OrderUrl(order) + "/paymentLimits"));
                Assert.Equal(0m, (decimal)limits["BonusSum"]);
            }
        }

        [Fact]
        public async Task WaiterApi_CheckOutWhileTheOrderIsEditedOnTheTill_AsksToRetryAndKeepsTheGuest()
        {
            _fixture.ResetHost();
            var order = _fixture.Host.AddOrder();
            order.AddProductItem(_fixture.Latte);

            using (StartServer())
            using (var client = new HttpClient())
            {
                Assert.Equal(HttpStatusCode.NoContent, (await CheckInAsync(client, order, SidorovaCard)).StatusCode);
                // Marks the order as being edited on the till, which makes check-out answer with
                // the order-in-use message.
                order.EditedElsewhere = true;
                var checkout = await ReadAsync(await CheckOutAsync(client, order));
                Assert.Equal(MessageConstants.OrderInUseExceptionMessage, (string)checkout["WaiterMessage"]);
            }

            Assert.True(_fixture.Get<IPridaRoService>().OrderHasGuest(order.Id));
            Assert.Single(order.CustomerIds);
        }

        // As FenviLix.StartBraratroWaiterServer starts it.
        private IDisposable StartServer() =>
            WebApp.Start(Settings.Default.BraratroWaiterHost, builder => new Startup(_fixture.Services).Configuration(builder));

        private static string OrderUrl(IOrder order) => Settings.Default.BraratroWaiterHost + "orders/" + order.Id;

        /// <summary>
        /// Both requests carry WaiterPin "1"; check-in also sends the card or QR code as Value.
        /// </summary>
        private static Task<HttpResponseMessage> CheckInAsync(HttpClient client, IOrder order, string code) =>
            client.PostAsync(OrderUrl(order) + "/checkin", Json(new { Value = code, WaiterPin = "1" }));

        private static Task<HttpResponseMessage> CheckOutAsync(HttpClient client, IOrder order) =>
            client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, OrderUrl(order) + "/checkin") { Content = Json(new { WaiterPin = "1" }) });

        /// <summary>
        /// Serialises the anonymous object with Json.NET and sends it as UTF-8 application/json.
        /// </summary>
        private static StringContent Json(object body) =>
            new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json");

        private static async Task<JObject> ReadAsync(HttpResponseMessage response)
        {
            // Only 200 responses carry a body here; this check makes a 204 or an error fail the
            // test before parsing.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }
    }
}
