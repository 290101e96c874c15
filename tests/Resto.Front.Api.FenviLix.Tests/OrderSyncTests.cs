using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using FrontHostStandIn;
using PridaRoBackEnd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.FenviLix.Core.Contracts;
using Resto.Front.Api.FenviLix.Core.Processors;
using Resto.Front.Api.FenviLix.Core.Services.Contracts;
using Resto.Front.Api.FenviLix.Extensions;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using Resto.Front.Api.FenviLix.Models.Enums;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Enums;
using Resto.Front.Api.FenviLix.Models.PluginModels;
using Xunit;

namespace Resto.Front.Api.FenviLix.Tests
{
    /// <summary>
    /// Jobs 9–11: order changes as FenviLix.OnNext passes them to IPridaRoService, and the QR block
    /// of ChequeService. Each test adds its own back-end guest and removes it afterwards.
    /// </summary>
    [Collection(PluginCollection.Name)]
    public sealed class OrderSyncTests : IDisposable
    {
        /// <summary>
        /// Expected QR markup, compared with the element's unformatted string, so any difference in
        /// whitespace fails the comparison.
        /// </summary>
        private const string QrSection =
            "<center><qrcode>https://loyalty.example/join</qrcode>Вступайте в программу лояльности</center>";

        /// <summary>
        /// One generator serves every instance; it only supplies the seven digits of each test
        /// guest's phone number.
        /// </summary>
        private static readonly Random s_random = new Random();
        private readonly PluginFixture _fixture;
        private readonly IPridaRoService _service;
        /// <summary>
        /// Guests this test instance added to the shared tenant; Dispose removes exactly these and
        /// no others.
        /// </summary>
        private readonly List<Guest> _guests = new List<Guest>();

        public OrderSyncTests(PluginFixture fixture)
        {
            _fixture = fixture;
            // xUnit builds a new instance for every test, so every test starts from a freshly
            // reset host while the fixture and back end stay shared.
            _fixture.ResetHost();
            _service = fixture.Get<IPridaRoService>();
        }

        private StandInHost Host => _fixture.Host;

        [Fact]
        public async Task TableOrder_GetsDiscountsOnChangeAndAccruesCashbackOnceOnClose()
        {
            var guest = NewGuest();
            var order = await BoundOrderAsync(guest);

            order.AddProductItem(_fixture.Latte);
            await _service.ProcessFrontOrderAsync(order);
            // Processing the changed order brings the guest's discounts onto it: exactly one, of
            // the coffee discount type, worth 35 for the latte plus cappuccino order.
            var discount = Assert.Single(order.AppliedDiscounts);
            Assert.Equal(PluginFixture.CoffeeDiscountTypeId, discount.DiscountType.Id);
            Assert.Equal(35m, discount.Total);

            // The guest's client has lost its main phone by the time the order closes.
            Host.Clients.Single(c => c.Id == guest.Id).Phones.Clear();
            // Closing the order triggers the cashback accrual; it is processed twice to show that
            // the second call does not accrue again.
            order.Status = OrderStatus.Closed;
            await _service.ProcessFrontOrderAsync(order);
            await _service.ProcessFrontOrderAsync(order);
            lock (_fixture.BackEnd.Sync)
            {
                // Balance 1000 plus 5% cashback of the discounted total: latte 200 plus cappuccino
                // 150 is 350, less the 35 discount is 315, and 5% of 315 is 15.75; a second
                // accrual would give 1031.5.
                Assert.Equal(1000m + 15.75m, guest.Balance);
            }

            // The cached copy of the order records when it closed.
            Assert.NotNull(_fixture.Get<IStorage>().GetById(order.Id).ClosedAt);
        }

        [Fact]
        public async Task DeletedOrder_RefundsTheStornedBonusPaymentAndAborts()
        {
            var guest = NewGuest();
            var order = await BoundOrderAsync(guest);
            var transactionId = Guid.NewGuid();
            // A wallet is set and 40 bonuses are paid in the back end, then the host order gets a
            // storned 40 payment item, so the deletion has a bonus payment to refund.
            await _service.SetWalletIdAsync(order.Id);
            await _service.PayOrderAsync(order.Id, transactionId, 40m);
            order.Payments.Add(new HostPaymentItem { Sum = 40m, Type = Host.PaymentTypes[0], Status = PaymentStatus.Storned });

            order.Status = OrderStatus.Deleted;
            await _service.ProcessFrontOrderAsync(order);

            lock (_fixture.BackEnd.Sync)
            {
                // Deletion refunds the back-end payment, returns the balance to the starting 1000
                // and marks the back-end order aborted.
                Assert.Equal(PaymentState.Refunded, _fixture.Tenant.Payments[transactionId].State);
                Assert.Equal(1000m, guest.Balance);
                Assert.True(_fixture.Tenant.Orders[order.Id].Aborted);
            }
        }

        [Fact]
        public async Task ExternalOrder_IsCreatedWithItsPresetBonusesAndGift()
        {
            var guest = NewGuest();
            // Sets the bonus payment processor as the start would, before the external order is
            // processed and its preset bonus payment is added.
            UsePaymentProcessor();
            // The host client reuses the guest's name, phone and id.
            var client = Host.AddClient(guest.FirstName, guest.PhoneNumber, guest.Id);
            var order = Host.AddOrder();
            order.OriginName = "Сайт";
            order.ExternalNumber = "EXT-1001";
            order.CustomerIds.Add(client.Id);
            order.AddProductItem(_fixture.Cappuccino);
            var gift = order.AddProductItem(_fixture.Cheesecake);

            await _service.ProcessFrontOrderAsync(order);

            // Processing adds one payment of 100 with the "DH Bonus" type, plus one gift discount
            // that takes 250 off the cheesecake line.
            var payment = (HostPaymentItem)Assert.Single(order.Payments);
            Assert.Equal(("DH Bonus", 100m), (payment.Type.Name, payment.Sum));
            Assert.Equal(PluginFixture.GiftDiscountTypeId, Assert.Single(order.AppliedDiscounts).DiscountType.Id);
            Assert.Equal(250m, order.DiscountOn(gift.Id));

            // A customer without a main phone is no member: the order is only cached.
            var withoutPhone = Host.AddClient("Клиент", null);
            withoutPhone.Phones.Clear();
            var plain = Host.AddOrder();
            plain.OriginName = "Сайт";
            plain.CustomerIds.Add(withoutPhone.Id);
            plain.AddProductItem(_fixture.Cappuccino);
            await _service.ProcessFrontOrderAsync(plain);
            // Nothing goes to the back end for this order, yet it is present in the local cache.
            Assert.NotNull(_fixture.Get<IStorage>().GetById(plain.Id));
        }

        // An order is sent again only when something its hash covers has changed.
        [Theory]
        [InlineData(false, 0)]
        [InlineData(true, 1)]
        public async Task TableOrder_IsSentAgainOnlyWhenChanged(bool changed, int expectedSends)
        {
            var order = await BoundOrderAsync(NewGuest());
            // Counts the update requests already logged, including any from binding, so only sends
            // made by the next call are measured.
            var sent = UpdatesSent();
            if (changed)
            {
                ((HostProductItem)order.Items[0]).Amount = 2;
            }

            await _service.ProcessFrontOrderAsync(order);

            // An unchanged order produces no new UpdateOrderRequest log entry; raising the
            // cappuccino amount to 2 produces exactly one.
            Assert.Equal(expectedSends, UpdatesSent() - sent);
        }

        [Fact]
        public async Task DeliveryOrder_IsCreatedUpdatedAndClosedInTheBackEnd()
        {
            var guest = NewGuest();
            var delivery = NewDelivery(guest.PhoneNumber);

            await _service.ProcessDeliveryAsync(delivery);
            // Creating the delivery links it to the guest found by the client's phone; the
            // back-end status value read by BackEndDelivery is 1 while New and 4 after OnWay.
            Assert.Equal((guest.Id, 1), BackEndDelivery(delivery));
            delivery.DeliveryStatus = DeliveryStatus.OnWay;
            await _service.ProcessDeliveryAsync(delivery);
            Assert.Equal((guest.Id, 4), BackEndDelivery(delivery));
            delivery.DeliveryStatus = DeliveryStatus.Closed;
            // Closing the delivery accrues 5% cashback on the cappuccino's 150, hence the 7.5
            // checked below.
            await _service.ProcessDeliveryAsync(delivery);

            // A still-new delivery that the host deletes is not created in the back end.
            var deleted = NewDelivery(guest.PhoneNumber);
            deleted.Status = OrderStatus.Deleted;
            await _service.ProcessDeliveryAsync(deleted);

            lock (_fixture.BackEnd.Sync)
            {
                Assert.True(_fixture.Tenant.Orders[delivery.Id].Closed);
                Assert.Equal(1000m + 7.5m, guest.Balance);
                // The deleted delivery never reaches the tenant.
                Assert.False(_fixture.Tenant.Orders.ContainsKey(deleted.Id));
            }
        }

        [Fact]
        public async Task DeliveryOrder_OfANonMember_IsNotSent()
        {
            // Neither client matches a back-end guest, so both deliveries are expected to stay
            // local.
            var delivery = NewDelivery("+79990001122");
            // A client without a main phone is no member either.
            var withoutPhone = NewDelivery(null);
            ((HostClient)withoutPhone.Client).Phones.Clear();

            foreach (var order in new[] { delivery, withoutPhone })
            {
                await _service.ProcessDeliveryAsync(order);
                order.DeliveryStatus = DeliveryStatus.Closed;
                await _service.ProcessDeliveryAsync(order);

                // After both status changes each delivery is still cached locally by delivery id,
                // while the tenant has no order for it.
                Assert.NotNull(_fixture.Get<IStorage>().GetByDeliveryId(order.DeliveryId));
                lock (_fixture.BackEnd.Sync)
                {
                    Assert.False(_fixture.Tenant.Orders.ContainsKey(order.Id));
                }
            }
        }

        // The main-terminal flag is set only by the licensed start, which never runs here; the
        // plug-in's OnNext must then leave delivery changes alone (its services are not even built).
        [Fact]
        public void DeliveryChange_OnATerminalThatIsNotMain_IsNotSent()
        {
            Host.Terminal.IsMainTerminal = false;
            var delivery = NewDelivery(NewGuest().PhoneNumber);

            // The using block disposes the plug-in right after the single change has been passed
            // to it.
            using (var plugin = new FenviLix())
            {
                plugin.OnNext(new EntityChangedEventArgs<IOrder>(delivery));
            }

            lock (_fixture.BackEnd.Sync)
            {
                Assert.False(_fixture.Tenant.Orders.ContainsKey(delivery.Id));
            }
        }

        [Theory]
        [InlineData(DeliveryStatus.Unconfirmed, OrderItemStatus.Added, DhDeliveryStatus.Unconfirmed)]
        [InlineData(DeliveryStatus.New, OrderItemStatus.Added, DhDeliveryStatus.Created)]
        [InlineData(DeliveryStatus.New, OrderItemStatus.PrintedNotCooking, DhDeliveryStatus.CookingStarted)]
        [InlineData(DeliveryStatus.New, OrderItemStatus.Served, DhDeliveryStatus.CookingStarted)]
        [InlineData(DeliveryStatus.Waiting, OrderItemStatus.Served, DhDeliveryStatus.Pending)]
        [InlineData(DeliveryStatus.OnWay, OrderItemStatus.Served, DhDeliveryStatus.OnTheWay)]
        [InlineData(DeliveryStatus.Delivered, OrderItemStatus.Served, DhDeliveryStatus.Delivered)]
        [InlineData(DeliveryStatus.Closed, OrderItemStatus.Served, DhDeliveryStatus.Closed)]
        [InlineData(DeliveryStatus.Cancelled, OrderItemStatus.Added, DhDeliveryStatus.Cancelled)]
        [InlineData((DeliveryStatus)99, OrderItemStatus.Added, null)]
        public void DeliveryStatus_MapsToTheBackEndStatus(DeliveryStatus status, OrderItemStatus itemStatus, DhDeliveryStatus? expected)
        {
            // Maps the host delivery status and the live item's state to the extended status; for
            // New, Added gives Created while PrintedNotCooking or Served give CookingStarted.
            var delivery = Host.AddDeliveryOrder(status);
            delivery.AddProductItem(_fixture.Latte).Status = itemStatus;
            // A deleted item that started cooking does not count.
            var deleted = delivery.AddProductItem(_fixture.Cappuccino);
            deleted.Status = OrderItemStatus.CookingStarted;
            // If this deleted CookingStarted line counted, the New/Added case would give
            // CookingStarted instead of Created.
            deleted.Deleted = true;

            if (expected == null)
            {
                // 99 is not one of the enum's named values and is rejected with
                // NotSupportedException instead of being mapped.
                Assert.Throws<NotSupportedException>(() => delivery.GetExtendedDeliveryStatus());
            }
            else
            {
                Assert.Equal(expected, delivery.GetExtendedDeliveryStatus());
            }
        }

        [Fact]
        public async Task BillCheque_GetsTheQrCallToActionOnlyWithoutALoyaltyMember()
        {
            var cheques = _fixture.Get<IChequeService>();
            // The cheque service handles pre-cheques and fiscal cheques, in that order.
            Assert.Equal(new[] { ReceiptType.Precheque, ReceiptType.FiscalCheque }, cheques.ReceiptTypes);
            // Subscribes the service's handler to bill-cheque printing, so Host.PrintBillCheque
            // runs it.
            _fixture.Get<IPluginContextService>().SubscribeBillChequePrinting(cheques.BillChequePrinting);
            var plain = Host.AddOrder();
            plain.AddProductItem(_fixture.Latte);
            // This order is bound to a back-end guest; plain has no guest.
            var member = await BoundOrderAsync(NewGuest());

            // The bill of the order without a member gets the QR section after the footer, while
            // the member's bill has no after-footer block.
            var qr = Assert.Single(Host.PrintBillCheque(plain.Id)).AfterFooter;
            Assert.Equal(QrSection, qr.ToString(SaveOptions.DisableFormatting));
            Assert.Null(Assert.Single(Host.PrintBillCheque(member.Id)).AfterFooter);
        }

        [Theory]
        [InlineData(OrderStatus.Closed, QrSection)]
        [InlineData(OrderStatus.Deleted, null)]
        public void CashCheque_GetsTheQrUnlessTheOrderIsDeleted(OrderStatus status, string expected)
        {
            var order = Host.AddOrder(status);
            order.AddProductItem(_fixture.Latte);

            // Cash cheques are built directly by the service: a closed order gets the QR after the
            // cheque, and a deleted one gets none, so AfterCheque is null.
            var cheque = _fixture.Get<IChequeService>().CashChequePrinting(order.Id);

            Assert.Equal(expected, cheque.AfterCheque?.ToString(SaveOptions.DisableFormatting));
        }

        public void Dispose()
        {
            lock (_fixture.BackEnd.Sync)
            {
                // Removes only this instance's guests, under the same lock the tests use, and
                // leaves the rest of the shared tenant untouched.
                _fixture.Tenant.Guests.RemoveAll(_guests.Contains);
            }
        }

        // A New order with a cappuccino, open on the order-edit screen, with the guest bound.
        private async Task<HostOrder> BoundOrderAsync(Guest guest)
        {
            var order = Host.AddOrder();
            order.AddProductItem(_fixture.Cappuccino);
            // Makes the order the one open on the host's edit screen before the guest is bound.
            Host.CurrentOrder = order;
            // Looks the guest up by its QR token and binds it through the plug-in's operations;
            // the bind must report success.
            Assert.True(await _service.UpsertOrderWithGuestAsync(order.Id,
                await _service.FindGuestByCodeAsync(guest.QrToken), PluginContext.Operations));
            return order;
        }

        // A New delivery of a cappuccino for a client with this main phone.
        private HostDeliveryOrder NewDelivery(string phone)
        {
            // The client is added with the given phone, which may be null.
            var delivery = Host.AddDeliveryOrder(DeliveryStatus.New, Host.AddClient("Клиент", phone));
            delivery.AddProductItem(_fixture.Cappuccino);
            return delivery;
        }

        /// <summary>
        /// Returns the back-end guest id and status value of the delivery, both nullable, read
        /// under the back-end lock.
        /// </summary>
        private (Guid?, int?) BackEndDelivery(IOrder delivery)
        {
            lock (_fixture.BackEnd.Sync)
            {
                var state = _fixture.Tenant.Orders[delivery.Id];
                return (state.GuestId, state.DeliveryStatus);
            }
        }

        /// <summary>
        /// Each update sent to the back end leaves a log entry whose message ends with
        /// ".UpdateOrderRequest request"; counting those gives the number of sends.
        /// </summary>
        private int UpdatesSent() => Host.Log.Entries.Count(e => e.Message.EndsWith(".UpdateOrderRequest request"));

        // The bonus payment type as the licensed start sets it up.
        private void UsePaymentProcessor() =>
            _fixture.Get<IPaymentService>().SetPaymentProcessor(new PridaRoPaymentProcessor(_service, _fixture.Get<IPluginLogger>()));

        // A back-end guest of this test only: 1000 bonuses, 5% cashback, 30% write-off.
        private Guest NewGuest()
        {
            // The phone is "+7925" plus a number from 1000000 to 9999999, because Next excludes
            // its upper bound, and each guest gets its own QR token; the 5% cashback drives the
            // 15.75 and 7.5 sums above.
            var guest = new Guest
            {
                Id = Guid.NewGuid(),
                FirstName = "Анна",
                PhoneNumber = "+7925" + s_random.Next(1000000, 10000000),
                QrToken = "QR-" + Guid.NewGuid().ToString("N"),
                Balance = 1000m,
                Rank = new Rank { RankName = "Тест", CashbackPercentage = 5, WriteOffPercentage = 30 },
            };
            lock (_fixture.BackEnd.Sync)
            {
                _fixture.Tenant.Guests.Add(guest);
            }

            // Recorded after the tenant add so that Dispose can remove it.
            _guests.Add(guest);
            return guest;
        }
    }
}
