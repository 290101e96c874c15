using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FrontHostStandIn;
using PridaRoBackEnd;
using Resto.Front.Api.FenviLix.Core.Contracts;
using Resto.Front.Api.FenviLix.Models.GuestManager;
using Resto.Front.Api.FenviLix.Models.GuestManager.Enums;
using Resto.Front.Api.FenviLix.Models.PluginModels;
using Resto.Front.Api.FenviLix.Models.PluginModels.Settings.ScreenSettings;
using Resto.Front.Api.FenviLix.Utils;
using Xunit;

namespace Resto.Front.Api.FenviLix.Tests
{
    /// <summary>
    /// Jobs 2, 3, 4 and 6: what the loyalty menu, the phone search and the guest window call to
    /// find a guest, bind them to an order, save their comment and remove them again.
    /// </summary>
    [Collection(PluginCollection.Name)]
    public sealed class GuestTests
    {
        private static readonly Guid Petrov = new Guid("9e570000-0000-4000-8000-000000000001");
        private static readonly Guid Sidorova = new Guid("9e570000-0000-4000-8000-000000000002");
        private static readonly Guid Smirnov = new Guid("9e570000-0000-4000-8000-000000000003");

        private readonly PluginFixture _fixture;
        private readonly IPridaRoService _service;

        /// <summary>
        /// xUnit builds a new instance for every test, so ResetHost here gives each test an empty
        /// host with no orders, clients or registrations left from the previous one.
        /// </summary>
        public GuestTests(PluginFixture fixture)
        {
            _fixture = fixture;
            _service = fixture.Get<IPridaRoService>();
            _fixture.ResetHost();
        }

        private IOperationService Operations => _fixture.Host.Operations;

        [Theory]
        [InlineData(0, false)]
        [InlineData(2, true)]
        public async Task MainMenu_OffersWhatTheBackEndsGuestAdditionSettingsAllow(int rewardsCount, bool hasGuest)
        {
            // Under the back end's verification settings the add-guest button and phone search
            // stay on with either pair of inputs, while the reward and delete buttons follow only
            // whether a guest is bound (rewardsCount 0 with no guest, 2 with one).
            var settings = new LoyaltyScreenSettings(
                await _service.GetGuestVerificationSettingsAsync(), rewardsCount, hasGuest);

            Assert.True(settings.IsAddGuestButtonVisible);
            Assert.True(settings.CanAddGuestByPhoneNumber);
            Assert.Equal(hasGuest, settings.IsRewardButtonVisible);
            Assert.Equal(hasGuest, settings.IsDeleteGuestButtonVisible);
        }

        [Theory]
        [InlineData("100200")]
        [InlineData("QR-PETROV-7F3A")]
        public async Task AddGuestByCode_BindsGuestToHostOrderAndBackEnd(string code)
        {
            // A fresh order with one cappuccino line, so the bind works on a non-empty order that
            // no earlier test touched.
            var order = NewCoffeeOrder();

            // Both the numeric card code and the QR token must resolve to the Petrov guest.
            var guest = await _service.FindGuestByCodeAsync(code);

            // One bind must show up everywhere: the host order's customer ids, a host client
            // created with the guest's name, the service's cache and the back end's order record.
            Assert.True(await _service.UpsertOrderWithGuestAsync(order.Id, guest, Operations));
            Assert.Equal(new[] { Petrov }, order.CustomerIds);
            Assert.Contains(_fixture.Host.Clients, c => c.Id == Petrov && c.Name == "Иван");
            Assert.True(_service.OrderHasGuest(order.Id));
            Assert.Equal(Petrov, BackEnd(t => t.Orders[order.Id].GuestId));
        }

        [Fact]
        public async Task PhoneSearch_FindsGuestsAndAddsByDirectChoiceOrSentCode()
        {
            // The search by the last four digits matches two guests; the ids are sorted before
            // comparing, so the order in which the service returns them does not matter.
            var found = await _service.GetGuestsByPhone4LastDigitsAsync("4567");
            Assert.Equal(new[] { Petrov, Sidorova }, found.Select(g => g.Id).OrderBy(id => id));
            // The back end hands out phone numbers masked, so the test compares the masked form.
            Assert.Contains(found, g => g.Name == "Мария С." && g.PhoneNumber == "+ 7 XXX 5554567");
            Assert.Equal(1200m, (await _service.GetGuestInfoAsync(Sidorova)).CurrentBalance);

            // Each send makes the back end record a code per channel and guest; LastCode reads
            // that code back, and looking it up must lead to the guest it was sent to.
            await _service.SendSmsCodeToGuestAsync(Sidorova);
            await _service.SendVkCodeToGuestAsync(Petrov);

            Assert.Equal(Sidorova, (await _service.FindGuestByCodeAsync(LastCode("sms", Sidorova))).GuestId);
            Assert.Equal(Petrov, (await _service.FindGuestByCodeAsync(LastCode("vk", Petrov))).GuestId);
        }

        [Fact]
        public async Task GuestComment_ChangedOneReachesBackEndUnchangedOneSendsNothing()
        {
            var guest = await _service.GetGuestInfoAsync(Smirnov);
            // The Guid suffix makes the new comment differ from any comment the guest already has,
            // so the first call always has a change to send.
            var comment = "Без сахара " + Guid.NewGuid();

            // A successful update also writes the new comment into the passed GuestInfo.
            await _service.UpdateGuestCommentAsync(guest, comment);
            Assert.Equal(comment, guest.Comment);
            Assert.Equal(comment, BackEnd(t => t.Guests.Single(g => g.Id == Smirnov).Comment));

            // A GuestInfo whose comment already equals the new text counts as unchanged: nothing
            // is sent, so the back end keeps the comment from the first call.
            var stale = new GuestInfo { GuestId = Smirnov, Comment = "старый" };
            await _service.UpdateGuestCommentAsync(stale, "старый");
            Assert.Equal(comment, BackEnd(t => t.Guests.Single(g => g.Id == Smirnov).Comment));
        }

        [Fact]
        public async Task RemoveGuest_RemovesClientAndDiscountsAndUnbindsInBackEnd()
        {
            var order = NewCoffeeOrder();
            var guest = await _service.FindGuestByCodeAsync("100200");
            Assert.True(await _service.UpsertOrderWithGuestAsync(order.Id, guest, Operations));
            // The bound guest has one reward list with one gift; applying it adds a discount of
            // the fixture's gift type, which the removal must then take off.
            var gift = _service.GetGuestRewards(order.Id).Single().Rewards.Single();
            Assert.True(_service.ApplyRewards(order, Operations, new List<PluginRewardInfo> { gift }));
            Assert.Contains(order.AppliedDiscounts, d => d.DiscountType.Id == PluginFixture.GiftDiscountTypeId);

            // Removal undoes the bind and the reward together: customer ids and applied discounts
            // empty, the cache entry gone and the back-end order unbound.
            Assert.True(await _service.RemoveGuestWithRewardsAsync(order, Operations));

            Assert.Empty(order.CustomerIds);
            Assert.Empty(order.AppliedDiscounts);
            Assert.False(_service.OrderHasGuest(order.Id));
            Assert.Null(BackEnd(t => t.Orders[order.Id].GuestId));
        }

        // A numeric code too long for an int is looked up as a QR token; unknown codes give null.
        [Theory]
        [InlineData("1234567890123", "9e570000-0000-4000-8000-000000000003")]
        [InlineData("999999", null)]
        public async Task FindGuestByCode_LongCardGoesByQrAndUnknownCodeGivesNull(string code, string guestId)
        {
            // A 13-digit code is beyond Int32.MaxValue (10 digits); the null-conditional chain
            // turns an unknown code into a null string to compare with the null InlineData.
            Assert.Equal(guestId, (await _service.FindGuestByCodeAsync(code))?.GuestId?.ToString());
        }

        [Fact]
        public async Task GuestWithoutPersonalDataConsent_IsFoundButNotConsenting()
        {
            var guest = await _service.FindGuestByCodeAsync("QR-SMIRNOV-5D1E");

            Assert.Equal(Smirnov, guest.GuestId);
            Assert.False(guest.IsPersonalDataConsentAccepted());
        }

        // Consents as "type+" (accepted) or "type-" (refused); null for no list.
        [Theory]
        [InlineData(null, false, false)]
        [InlineData("0+,2+", true, false)]
        [InlineData("0-,1+", false, true)]
        public void Consents_CountOnlyWhenPresentAndAccepted(string consents, bool personalData, bool marketing)
        {
            // Each entry is a digit cast to ConsentType and a sign: "0+,2+" gives personal-data
            // consent only and "0-,1+" gives marketing only, so in these checks type 0 counts for
            // personal data and type 1 for marketing, and a null list leaves both false.
            var guest = new GuestInfo
            {
                Consents = consents?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(c => new ConsentDto { ConsentType = (ConsentType)(c[0] - '0'), IsAccepted = c[1] == '+' })
                    .ToList()
            };

            Assert.Equal(personalData, guest.IsPersonalDataConsentAccepted());
            Assert.Equal(marketing, guest.IsMarketingCommunicationsAccepted());
        }

        [Theory]
        [InlineData("+7 916 123-45-67", "+79161234567", "79161234567", true)]
        [InlineData("8 (916) 123-45-67", "", "89161234567", false)]
        [InlineData("+7 123", "", "7123", false)]
        [InlineData(null, "", "", false)]
        public void PhoneUtils_NormaliseAndValidate(string phone, string universal, string digits, bool valid)
        {
            // In these cases the universal form is filled only for the +7 number with the full
            // digit count ("+7 916 123-45-67" gives "+79161234567"); the digits form just drops
            // non-digits and keeps a leading 8; null gives empty strings and invalid.
            Assert.Equal(universal, PhoneUtils.NormalizeUniversalPhoneNumber(phone));
            Assert.Equal(digits, PhoneUtils.NormalizePhoneNumber(phone));
            Assert.Equal(valid, PhoneUtils.IsNumberValid(phone));
        }

        [Fact]
        public async Task BindRefusedByHost_LeavesOrderWithoutGuest()
        {
            var order = NewCoffeeOrder();
            order.EditedElsewhere = true;

            // The service must report the refusal as false and cache no guest for an order the
            // host never changed.
            Assert.False(await _service.UpsertOrderWithGuestAsync(order.Id, await _service.GetGuestInfoAsync(Petrov), Operations));

            Assert.Empty(order.CustomerIds);
            Assert.False(_service.OrderHasGuest(order.Id));
        }

        [Fact]
        public async Task BindAfterRemoval_UpdatesTheCachedOrderWithTheNewGuest()
        {
            var order = NewCoffeeOrder();
            Assert.True(await _service.UpsertOrderWithGuestAsync(order.Id, await _service.GetGuestInfoAsync(Petrov), Operations));
            // Bind, remove and bind again on the same order: the second bind must replace the
            // cached guest rather than keep the first one.
            Assert.True(await _service.RemoveGuestWithRewardsAsync(order, Operations));

            Assert.True(await _service.UpsertOrderWithGuestAsync(order.Id, await _service.GetGuestInfoAsync(Sidorova), Operations));

            Assert.Equal(new[] { Sidorova }, order.CustomerIds);
            Assert.Equal(Sidorova, _service.GetGuestInfoByOrderId(order.Id).GuestId);
            Assert.Equal(Sidorova, BackEnd(t => t.Orders[order.Id].GuestId));
        }

        // The host may have dropped the client from the order already (still unbound in the back
        // end); a client the host does not know stops the removal.
        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public async Task RemoveGuest_ClientGoneFromOrderOrFromHost(bool goneFromOrder, bool removed)
        {
            // goneFromOrder true clears the order's customer ids as if the host had dropped the
            // client; false empties the host's client list instead.
            var order = NewCoffeeOrder();
            Assert.True(await _service.UpsertOrderWithGuestAsync(order.Id, await _service.GetGuestInfoAsync(Petrov), Operations));
            if (goneFromOrder)
            {
                order.CustomerIds.Clear();
            }
            else
            {
                _fixture.Host.Clients.Clear();
            }

            // removed follows goneFromOrder; a failed removal leaves both the service cache and
            // the back end still bound to Petrov.
            Assert.Equal(removed, await _service.RemoveGuestWithRewardsAsync(order, Operations));

            Assert.Equal(!removed, _service.OrderHasGuest(order.Id));
            Assert.Equal(removed ? (Guid?)null : Petrov, BackEnd(t => t.Orders[order.Id].GuestId));
        }

        [Fact]
        public async Task RemoveGuest_FromOrderNeverBound_ReturnsFalse()
        {
            // A fresh order never had a guest, so there is nothing to remove and the call answers
            // false.
            Assert.False(await _service.RemoveGuestWithRewardsAsync(NewCoffeeOrder(), Operations));
        }

        [Fact]
        public async Task GuestComment_BackEndRefusal_KeepsOldComment()
        {
            // A random guest id is unknown to the back end, so the update is refused and the
            // object keeps its old comment.
            var guest = new GuestInfo { GuestId = Guid.NewGuid(), Comment = "старый" };

            await _service.UpdateGuestCommentAsync(guest, "новый");

            Assert.Equal("старый", guest.Comment);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task SendCode_ToUnknownGuest_Fails(bool vk)
        {
            var guestId = Guid.NewGuid();

            // ThrowsAnyAsync accepts any exception type, so the test fixes only that sending to an
            // unknown guest fails, not how it fails.
            await Assert.ThrowsAnyAsync<Exception>(() =>
                vk ? _service.SendVkCodeToGuestAsync(guestId) : _service.SendSmsCodeToGuestAsync(guestId));
        }

        private HostOrder NewCoffeeOrder()
        {
            // AddOrder numbers the order and stores it in the host, so FindOrder and the service's
            // host calls can reach it.
            var order = _fixture.Host.AddOrder();
            order.AddProductItem(_fixture.Cappuccino);
            return order;
        }

        private string LastCode(string channel, Guid guestId) =>
            BackEnd(t => t.SentCodes.Last(c => c.Channel == channel && c.GuestId == guestId).Code);

        private T BackEnd<T>(Func<Tenant, T> read)
        {
            // Locks the back end's Sync object, so the read of the fixture's tenant does not run
            // alongside code holding the same lock.
            lock (_fixture.BackEnd.Sync)
            {
                return read(_fixture.Tenant);
            }
        }
    }
}
