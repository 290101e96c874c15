/*
 * Exercises reward selection, bonus write-off and the bonus payment processor through
 * IPridaRoService, IPaymentService, IDiscountService and PridaRoPaymentProcessor, against fixture
 * guests found by card or QR code. The constructor resets the host and registers a fresh
 * processor. Each test binds an order to a guest with BoundOrderAsync and then calls the services
 * the way a window or the host would. Back-end balances and payments are read under BackEnd.Sync.
 * The last two tests check DiscountInfo equality and the diffing of back-end discounts against an
 * order cache, without any host order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FrontHostStandIn;
using Newtonsoft.Json;
using PridaRoBackEnd;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.FenviLix.Core.Contracts;
using Resto.Front.Api.FenviLix.Core.Processors;
using Resto.Front.Api.FenviLix.Core.Services.Contracts;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using Resto.Front.Api.FenviLix.Models.PluginModels;
using Resto.Front.Api.FenviLix.Models.PluginModels.Exceptions;
using Xunit;

namespace Resto.Front.Api.FenviLix.Tests
{
    /// <summary>
    /// Jobs 5, 7 and 8: rewards chosen for a bound guest, the bonus write-off on the payment
    /// screen and the bonus payment processor, through the services the windows and the host call.
    /// </summary>
    [Collection(PluginCollection.Name)]
    public sealed class RewardPaymentTests
    {
        /// <summary>
        /// Card code of the fixture guest called Petrov; it is passed to FindGuestByCodeAsync and
        /// matched against Guest.CardCode in Balance.
        /// </summary>
        private const string Petrov = "100200";

        private readonly PluginFixture _fixture;
        private readonly IPridaRoService _service;
        private readonly PridaRoPaymentProcessor _processor;

        public RewardPaymentTests(PluginFixture fixture)
        {
            _fixture = fixture;
            _fixture.ResetHost();

            _service = fixture.Get<IPridaRoService>();
            // As the plug-in's start does; the host's "DH Bonus" payment type is new after a reset.
            _processor = new PridaRoPaymentProcessor(_service, fixture.Get<IPluginLogger>());
            // Done for every test after the reset; the AddPaymentType test calls
            // SetPaymentProcessor once more after changing the type.
            fixture.Get<IPaymentService>().SetPaymentProcessor(_processor);
        }


        [Fact]
        public async Task Job5_ChosenGiftIsAddedToTheOrderAndMadeFreeWithTheCampaignDiscount()
        {
            var (order, _) = await BoundOrderAsync(Petrov, _fixture.Cappuccino);

            // For this cappuccino order Petrov has one campaign with one offered gift.
            var campaign = Assert.Single(_service.GetGuestRewards(order.Id));
            var gift = Assert.Single(campaign.Rewards);
            // ApplyRewards returns true here because the order changes; it returns false when
            // nothing new is added.
            Assert.True(_service.ApplyRewards(order, PluginContext.Operations, new List<PluginRewardInfo> { gift }));

            // The gift is the product numbered "201", added as a new line whose id becomes the
            // reward's ItemId.
            var item = order.Items.OfType<HostProductItem>().Single(i => i.Product.Number == "201");
            Assert.Equal(gift.ItemId, item.Id);
            var discount = order.AppliedDiscounts.Single(d => d.DiscountSumByOrderItemId.ContainsKey(item.Id));
            Assert.Equal(PluginFixture.GiftDiscountTypeId, discount.DiscountType.Id);
            // The gift discount covers the whole line, so its result sum is 0.
            Assert.Equal(0m, item.ResultSum);
            Assert.Equal(new[] { gift }, _service.GetSelectedRewards(order.Id));

            // The cashier deletes the gift before the order is next sent: it goes out without it.
            order.Items.Remove(item);
            await _service.ProcessFrontOrderAsync(order);
            // With the gift line gone, the cached order has no rewards to add.
            Assert.Null(_fixture.Get<IStorage>().GetById(order.Id).RewardsToAdd);
        }

        [Theory]
        [InlineData(Petrov)]
        [InlineData("QR-SMIRNOV-5D1E")]
        public async Task RewardsOffered_CarryTheGuestsGiftsLeftAsTheCampaignLimit(string code)
        {
            var (order, guest) = await BoundOrderAsync(code, _fixture.Cappuccino);
            int giftsLeft;
            lock (_fixture.BackEnd.Sync)
            {
                var campaignId = _fixture.Tenant.GiftCampaigns.Single().Id;
                // TryGetValue leaves giftsLeft at 0 when the guest has no count for the campaign.
                _fixture.Tenant.Guests.Single(g => g.Id == guest.GuestId).GiftCounts.TryGetValue(campaignId, out giftsLeft);
            }

            var rewards = _service.GetGuestRewards(order.Id);

            // The offered limits add up to the gifts left, and no campaign is offered when none
            // are left.
            Assert.Equal(giftsLeft, rewards.Sum(c => c.PossibleRewardsCount));
            Assert.Equal(giftsLeft > 0, rewards.Any());
        }

        [Fact]
        public async Task ApplyRewards_AddsOnlyNewGiftsAndRemovesTheUnselected()
        {
            var (order, _) = await BoundOrderAsync(Petrov, _fixture.Cappuccino);
            var gift = _service.GetGuestRewards(order.Id).Single().Rewards.Single();
            var ops = PluginContext.Operations;
            _service.ApplyRewards(order, ops, new List<PluginRewardInfo> { gift });

            // Applying the same selection again returns false and does not add a second line.
            Assert.False(_service.ApplyRewards(order, ops, new List<PluginRewardInfo> { gift }));
            Assert.Single(order.Items, i => i.Id == gift.ItemId);

            // An empty selection removes the gift line and clears the selected rewards.
            _service.ApplyRewards(order, ops, new List<PluginRewardInfo>());
            Assert.DoesNotContain(order.Items, i => i.Id == gift.ItemId);
            Assert.Empty(_service.GetSelectedRewards(order.Id));
        }

        [Fact]
        public async Task Job7_AllowedWriteOffIsAddedAsDhBonusPayment()
        {
            var (order, guest) = await BoundOrderAsync(Petrov, _fixture.Cappuccino);
            Assert.False(_service.IsPaymentTypeAdded(order.Id));

            var balance = await _service.GetGuestBonusBalanceAsync(order.Id);
            Assert.Equal(guest.CurrentBalance, balance.CurrentBalance);
            // Petrov may write off 30% of the 150 order.
            Assert.Equal(Math.Min(45m, guest.CurrentBalance), balance.MaxSpentSum);

            // Adds the whole allowed write-off as a payment of the host's bonus type.
            _service.AddPaymentType(order.Id, balance.MaxSpentSum.Value, PluginContext.Operations);

            var payment = Assert.Single(order.Payments);
            Assert.Equal(StandInHost.BonusPaymentTypeName, payment.Type.Name);
            Assert.Equal(balance.MaxSpentSum, ((HostPaymentItem)payment).Sum);
            Assert.True(_service.IsPaymentTypeAdded(order.Id));
        }

        [Fact]
        public async Task AddPaymentType_WithoutAnActiveDhBonusType_FailsUntilTheTypeIsRegistered()
        {
            // Deactivates the host's only payment type and sets the processor again, so the
            // service finds no active bonus type.
            _fixture.Host.PaymentTypes.Single().IsActive = false;
            _fixture.Get<IPaymentService>().SetPaymentProcessor(_processor);
            var (order, _) = await BoundOrderAsync(Petrov, _fixture.Cappuccino);

            // Adding fails with FailToAddPaymentTypeException and leaves the order without
            // payments.
            Assert.Throws<FailToAddPaymentTypeException>(() =>
                _service.AddPaymentType(order.Id, 10m, PluginContext.Operations));
            Assert.Empty(order.Payments);

            // The start registers the type, which the host then has.
            _fixture.Host.PaymentTypes.Single().IsActive = true;
            // Once the type is active again, registration reports success and the same 10 can be
            // added.
            Assert.True(await _fixture.Get<IPaymentService>().EnsurePaymentTypeRegisteredAsync());
            _service.AddPaymentType(order.Id, 10m, PluginContext.Operations);
            Assert.Single(order.Payments);
        }

        /// <summary>
        /// The payment button refuses bonus write-off for delivery orders from an external origin.
        /// </summary>
        [Theory]
        [InlineData(null, false)]
        [InlineData("Сайт", true)]
        public async Task IsOrderExternal_TellsDeliveriesFromAnExternalOrigin(string originName, bool external)
        {
            var client = _fixture.Host.AddClient("Мария", "+79035554567");
            var delivery = _fixture.Host.AddDeliveryOrder(client: client);
            delivery.OriginName = originName;
            delivery.AddProductItem(_fixture.Latte);
            // Before the delivery is processed the service knows nothing of it and answers null.
            Assert.Null(_service.IsOrderExternal(delivery.Id));

            await _service.ProcessDeliveryAsync(delivery);

            // After processing, the delivery with origin "Сайт" counts as external and the one
            // without an origin does not.
            Assert.Equal(external, _service.IsOrderExternal(delivery.Id));
        }

        [Fact]
        public async Task Job8_PaySilentlyDebitsBonusesAndEmergencyCancelRestoresThem()
        {
            var (order, _) = await BoundOrderAsync(Petrov, _fixture.Cappuccino);
            var transactionId = Guid.NewGuid();
            var before = Balance(Petrov);

            // Debits 40 bonuses for the bound order: the back end records a Debited payment under
            // the transaction id, and the balance drops by 40.
            _processor.PaySilently(40m, order, null, transactionId, null, null, null, null);
            lock (_fixture.BackEnd.Sync)
            {
                var payment = _fixture.Tenant.Payments[transactionId];
                Assert.Equal((order.Id, 40m, PaymentState.Debited), (payment.OrderId, payment.Sum, payment.State));
            }

            Assert.Equal(before - 40m, Balance(Petrov));

            // An emergency cancel with the same transaction id brings the balance back.
            _processor.EmergencyCancelPaymentSilently(40m, order.Id, Guid.Empty, transactionId, null, null, null, null);
            Assert.Equal(before, Balance(Petrov));

            // CollectData refuses with a message containing "ЛОЯЛЬНОСТЬ".
            var refusal = Assert.Throws<PaymentActionFailedException>(() =>
                _processor.CollectData(order.Id, Guid.Empty, null, null, null, null));
            Assert.Contains("ЛОЯЛЬНОСТЬ", refusal.Message);
        }

        [Fact]
        public async Task PaySilently_WithNothingToWriteOff_FailsWithTheBonusUnavailableMessage()
        {
            // No products are added, so the order has nothing to write off.
            var (order, _) = await BoundOrderAsync(Petrov);
            var before = Balance(Petrov);

            var failure = Assert.Throws<PaymentActionFailedException>(() =>
                _processor.PaySilently(10m, order, null, Guid.NewGuid(), null, null, null, null));

            // The failure carries the BonusPaymentUnavailableException message, and the balance
            // stays unchanged.
            Assert.Equal(new BonusPaymentUnavailableException().Message, failure.Message);
            Assert.Equal(before, Balance(Petrov));
        }

        [Fact]
        public void DiscountInfo_EqualByTypeAndLines_AlsoAfterAJsonRoundTrip()
        {
            var info = Info(Guid.NewGuid(), 15m, 5m);
            var copy = JsonConvert.DeserializeObject<DiscountInfo>(JsonConvert.SerializeObject(info));

            Assert.Equal(info, copy);
            Assert.Equal(20m, copy.TotalSum);
            Assert.NotEqual(info, Info(info.BraratroRmsDiscountId, 15m, 6m));
            Assert.NotEqual(info, Info(Guid.NewGuid(), 15m, 5m));
            Assert.Equal(0m, new DiscountInfo().TotalSum);
            Assert.Equal(new DiscountInfo(), new DiscountInfo { Discounts = new List<Discount>() });
        }

        [Fact]
        public void GetDiscountActions_ComparesTheBackEndsDiscountsWithTheCachedOnes()
        {
            var discounts = _fixture.Get<IDiscountService>();
            // foreign is cached but is not among the loyalty discount types.
            Guid kept = Guid.NewGuid(), changed = Guid.NewGuid(), gone = Guid.NewGuid(), foreign = Guid.NewGuid();
            var cache = new OrderCache
            {
                OrderInfo = new OrderInfo { OrderId = Guid.NewGuid() },
                AppliedDiscounts = new List<DiscountInfo>
                {
                    Info(kept, 10m), Info(changed, 10m), Info(gone, 10m), Info(foreign, 10m),
                },
                LoyaltyDiscountTypeIds = new HashSet<Guid> { kept, changed, gone },
            };
            var fresh = Info(Guid.NewGuid(), 5m);
            var active = new List<DiscountInfo> { Info(kept, 10m), Info(changed, 12m), fresh };

            // Only loyalty types are diffed: gone is removed, fresh is added and changed is
            // updated to 12, while kept stays and foreign is kept though the back end lacks it.
            var actions = discounts.GetDiscountActions(cache, active);

            Assert.Equal(new[] { gone }, actions.DiscountsToRemove.Select(d => d.BraratroRmsDiscountId));
            Assert.Equal(new[] { fresh }, actions.DiscountsToAdd);
            Assert.Equal(new[] { active[1] }, actions.DiscountsToUpdate);

            cache.AppliedDiscounts = null;
            // With no cached discounts, every active one is to be added.
            Assert.Equal(active, discounts.GetDiscountActions(cache, active).DiscountsToAdd);
        }

        /// <summary>
        /// Line i always gets order item id new Guid(i + 1, 0, 0, ...), so two infos with the same
        /// number of lines match line by line.
        /// </summary>
        private static DiscountInfo Info(Guid discountTypeId, params decimal[] sums) => new DiscountInfo
        {
            BraratroRmsDiscountId = discountTypeId,
            Discounts = sums.Select((sum, i) => new Discount { OrderItemId = new Guid(i + 1, 0, 0, new byte[8]), DiscountSum = sum, Amount = 1 }).ToList(),
        };

        /// <summary>
        /// Products are added before binding, so the bound order already holds them.
        /// </summary>
        private async Task<(HostOrder Order, GuestInfo Guest)> BoundOrderAsync(string code, params HostProduct[] products)
        {
            var order = _fixture.Host.AddOrder();
            foreach (var product in products)
            {
                order.AddProductItem(product);
            }

            var guest = await _service.FindGuestByCodeAsync(code);
            Assert.True(await _service.UpsertOrderWithGuestAsync(order.Id, guest, PluginContext.Operations));
            return (order, guest);
        }

        private decimal Balance(string cardCode)
        {
            lock (_fixture.BackEnd.Sync)
            {
                // Finds the guest by card code and reads its balance under the back-end lock.
                return _fixture.Tenant.Guests.Single(g => g.CardCode == cardCode).Balance;
            }
        }
    }
}
