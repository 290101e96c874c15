// Stands in for the loyalty back end ("PridaRo"): the routes the plug-in's PridaRoHttpClient calls.
// Answers are camelCase JSON computed from the request and the tenant's seed and state; every
// write is idempotent because the plug-in resends requests on errors.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;

namespace PridaRoBackEnd
{
    internal sealed class BackEndController : ApiController
    {
        private static readonly TimeSpan s_codeLifetime = TimeSpan.FromMinutes(5);

        private static readonly Random s_random = new Random();

        private PridaRoBackEndServer Server =>
            (PridaRoBackEndServer)Configuration.Properties[typeof(PridaRoBackEndServer)];

        /// <summary>The tenant of the Bearer token's CrmId (business routes only).</summary>
        private Tenant Tenant => Server.GetTenant((string)Request.Properties[PridaRoBackEndServer.CrmIdProperty]);

        #region Terminal

        [HttpPost, Route("api/v1/terminal/register")]
        public IHttpActionResult RegisterTerminal([FromBody] Terminal body)
        {
            string crmId = PridaRoBackEndServer.HeaderCrmId(Request) ?? body?.CrmId;
            if (body == null || string.IsNullOrEmpty(crmId) || string.IsNullOrEmpty(body.TerminalId) || string.IsNullOrEmpty(body.Secret))
            {
                return BadRequest();
            }

            lock (Server.Sync)
            {
                var known = Server.Terminals.FirstOrDefault(t => t.CrmId == crmId && t.TerminalId == body.TerminalId);
                if (known == null)
                {
                    Server.Terminals.Add(new Terminal { CrmId = crmId, TerminalId = body.TerminalId, Secret = body.Secret });
                }
                else if (known.Secret != body.Secret)
                {
                    return Conflict();
                }

                return NoContent();
            }
        }

        [HttpPost, Route("api/v1/terminal/login")]
        public IHttpActionResult LoginTerminal([FromBody] Terminal body)
        {
            string crmId = PridaRoBackEndServer.HeaderCrmId(Request) ?? body?.CrmId;
            lock (Server.Sync)
            {
                if (body == null ||
                    !Server.Terminals.Any(t => t.CrmId == crmId && t.TerminalId == body.TerminalId && t.Secret == body.Secret))
                {
                    return Unauthorized();
                }

                var token = new Token
                {
                    Value = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N"),
                    CrmId = crmId,
                    TerminalId = body.TerminalId,
                    ExpiresAt = DateTimeOffset.UtcNow + Server.TokenLifetime,
                };
                Server.Tokens[token.Value] = token;
                return Ok(new { accessToken = token.Value, expiresAt = token.ExpiresAt });
            }
        }

        #endregion

        #region Organization settings

        /// <summary>The licence is always None (0): nothing in the seed or state changes it.</summary>
        [HttpGet, Route("api/v2/front/license")]
        public IHttpActionResult License() => Ok(new { licenseType = 0 });

        [HttpPost, Route("api/v2/front/register-payment-type")]
        public IHttpActionResult RegisterPaymentType([FromBody] PaymentTypeRegistration body)
        {
            if (body == null)
            {
                return BadRequest();
            }

            lock (Server.Sync)
            {
                var tenant = Tenant;
                if (!tenant.RegisteredPaymentTypes.Any(p => p.PaymentSystemKey == body.PaymentSystemKey))
                {
                    tenant.RegisteredPaymentTypes.Add(body);
                }

                return Ok(new { paymentTypeCreated = true });
            }
        }

        [HttpGet, Route("api/v2/order-guest-addition-settings")]
        public IHttpActionResult GuestAdditionSettings() => Ok(Tenant.GuestAdditionSettings ?? new GuestAdditionSettings());

        [HttpGet, Route("api/v2/notification-settings/notification-channels-status")]
        public IHttpActionResult NotificationChannels() =>
            Ok(new { notificationChannelsStatus = Tenant.NotificationChannels ?? new Dictionary<string, bool>() });

        [HttpGet, Route("api/v2/organization-settings/receipt-qr/print-info")]
        public IHttpActionResult PrintInfo() => Ok(new { receiptRegistration = Tenant.ReceiptQr });

        #endregion

        #region Guests

        [HttpGet, Route("api/v2/guests-management/by-external-code")]
        public IHttpActionResult GuestByExternalCode()
        {
            string code = Query("ExternalCode")?.Trim();
            lock (Server.Sync)
            {
                var tenant = Tenant;
                var guest = string.IsNullOrEmpty(code) ? null : tenant.Guests.FirstOrDefault(g => g.CardCode == code);
                var sent = tenant.SentCodes.FirstOrDefault(c => c.Code == code && !c.Used && c.ExpiresAt > DateTimeOffset.UtcNow);
                if (guest == null && sent != null)
                {
                    sent.Used = true;
                    guest = FindGuest(tenant, sent.GuestId);
                }

                return guest == null ? (IHttpActionResult)NotFound() : Ok(GuestDto(tenant, guest));
            }
        }

        [HttpGet, Route("api/v2/guests-management/by-qr-code")]
        public IHttpActionResult GuestByQrCode()
        {
            string token = Query("GuestToken")?.Trim();
            lock (Server.Sync)
            {
                var tenant = Tenant;
                var guest = string.IsNullOrEmpty(token)
                    ? null
                    : tenant.Guests.FirstOrDefault(g => g.QrToken == token) ?? tenant.Guests.FirstOrDefault(g => g.CardCode == token);
                return guest == null ? (IHttpActionResult)NotFound() : Ok(GuestDto(tenant, guest));
            }
        }

        [HttpGet, Route("api/v2/guests-management/is-loyalty-member")]
        public IHttpActionResult IsLoyaltyMember()
        {
            string digits = Digits(Query("Phone"));
            lock (Server.Sync)
            {
                bool member = digits.Length > 0 && Tenant.Guests.Any(g => Digits(g.PhoneNumber) == digits);
                return Ok(new { isLoyaltyMember = member });
            }
        }

        [HttpGet, Route("api/v2/guests-management/by-phone-4-last-digits")]
        public IHttpActionResult GuestsByPhoneLastDigits()
        {
            string digits = Digits(Query("PhoneNumber"));
            lock (Server.Sync)
            {
                var found = Tenant.Guests
                    .Where(g => digits.Length > 0 && Digits(g.PhoneNumber).EndsWith(digits, StringComparison.Ordinal))
                    .Select(g => new { id = g.Id, phoneNumber = g.PhoneNumber, firstName = g.FirstName, lastName = g.LastName, middleName = g.MiddleName })
                    .ToList();
                return Ok(new { foundGuests = found });
            }
        }

        [HttpGet, Route("api/v2/guests-management/guest-info")]
        public IHttpActionResult GuestInfo()
        {
            Guid.TryParse(Query("GuestId"), out var guestId);
            lock (Server.Sync)
            {
                var tenant = Tenant;
                var guest = FindGuest(tenant, guestId);
                return guest == null ? (IHttpActionResult)NotFound() : Ok(new { guestInfo = GuestDto(tenant, guest) });
            }
        }

        [HttpPatch, Route("api/v2/guests-management/guest-comment")]
        public IHttpActionResult UpdateGuestComment([FromBody] GuestRequest body)
        {
            lock (Server.Sync)
            {
                var guest = FindGuest(Tenant, body?.GuestId);
                if (guest == null)
                {
                    return NotFound();
                }

                guest.Comment = body.Comment ?? string.Empty;
                return NoContent();
            }
        }

        [HttpPost, Route("api/v2/auth/sms/send-code")]
        public IHttpActionResult SendSmsCode([FromBody] GuestRequest body) => SendCode(body, "sms");

        [HttpPost, Route("api/v2/auth/vk/send-code")]
        public IHttpActionResult SendVkCode([FromBody] GuestRequest body) => SendCode(body, "vk");

        /// <summary>Makes a one-time 6-digit code for the guest and logs it; nothing is sent.</summary>
        private IHttpActionResult SendCode(GuestRequest body, string channel)
        {
            lock (Server.Sync)
            {
                var tenant = Tenant;
                var guest = FindGuest(tenant, body?.GuestId);
                if (guest == null)
                {
                    return NotFound();
                }

                string code;
                do
                {
                    code = s_random.Next(100000, 1000000).ToString();
                }
                while (tenant.Guests.Any(g => g.CardCode == code) || tenant.SentCodes.Any(c => c.Code == code && !c.Used));

                tenant.SentCodes.Add(new SentCode
                {
                    Code = code,
                    GuestId = guest.Id,
                    Channel = channel,
                    ExpiresAt = DateTimeOffset.UtcNow + s_codeLifetime,
                });
                Server.Log?.Invoke($"PridaRo {channel} code {code} for guest {guest.Id} ({guest.PhoneNumber})");
                return NoContent();
            }
        }

        #endregion

        #region Orders

        [HttpPost, Route("api/v2/frontorder")]
        public IHttpActionResult CreateOrder([FromBody] OrderRequest body)
        {
            if (body?.Order == null)
            {
                return BadRequest();
            }

            lock (Server.Sync)
            {
                var tenant = Tenant;
                var order = Upsert(tenant, body);
                order.GuestId = FindGuest(tenant, body.GuestId)?.Id;
                var (bonuses, rewards) = ApplyPreset(tenant, order);
                return Ok(new { loyaltyCalculationResult = LoyaltyCalculation(tenant, order), bonuses, appliedRewards = rewards });
            }
        }

        [HttpPut, Route("api/v2/frontorder/update")]
        public IHttpActionResult UpdateOrder([FromBody] OrderRequest body)
        {
            if (body?.Order == null)
            {
                return BadRequest();
            }

            lock (Server.Sync)
            {
                var tenant = Tenant;
                var order = Upsert(tenant, body);
                if (body.GuestId != null)
                {
                    order.GuestId = FindGuest(tenant, body.GuestId)?.Id;
                }

                foreach (var reward in body.SelectedRewards ?? new List<SelectedReward>())
                {
                    if (!order.Selections.Any(s => s.OrderItemPositionId == reward.OrderItemPositionId))
                    {
                        order.Selections.Add(reward);
                    }
                }

                return Ok(LoyaltyCalculation(tenant, order));
            }
        }

        [HttpGet, Route("api/v2/frontorder/guest-available-bonuses")]
        public IHttpActionResult GuestAvailableBonuses()
        {
            Guid.TryParse(Query("OrderId"), out var orderId);
            lock (Server.Sync)
            {
                var tenant = Tenant;
                tenant.Orders.TryGetValue(orderId, out var order);
                var guest = FindGuest(tenant, order?.GuestId);
                if (guest == null)
                {
                    return Ok(new { currentBalance = 0m, applicableMarketingCampaignInfos = new object[0] });
                }

                decimal available = Available(tenant, order, guest);
                var infos = new List<object>();
                var campaign = tenant.BonusCampaign;
                if (campaign != null)
                {
                    decimal limit = Money(Total(order.Order) * (guest.Rank?.WriteOffPercentage ?? 0) / 100m) - Debited(tenant, order);
                    infos.Add(new
                    {
                        id = campaign.Id,
                        walletId = campaign.WalletId,
                        programName = campaign.Name,
                        programType = 1,
                        paymentLimit = new { minSum = 0m, maxSum = Math.Max(0m, Math.Min(available, limit)) },
                        order = 0,
                        needVerifyGuest = false,
                    });
                }

                return Ok(new { currentBalance = available, applicableMarketingCampaignInfos = infos });
            }
        }

        [HttpPost, Route("api/v2/frontorder/pay")]
        public IHttpActionResult Pay([FromBody] PaymentRequest body)
        {
            if (body?.Payment == null)
            {
                return BadRequest();
            }

            lock (Server.Sync)
            {
                var tenant = Tenant;
                if (tenant.Payments.ContainsKey(body.TransactionId))
                {
                    return NoContent();
                }

                tenant.Orders.TryGetValue(body.OrderId, out var order);
                var guest = FindGuest(tenant, order?.GuestId);
                decimal sum = body.Payment.Sum;
                if (guest == null || tenant.BonusCampaign == null || body.Payment.WalletId != tenant.BonusCampaign.WalletId)
                {
                    return BadRequest("No guest or bonus wallet for this order.");
                }

                if (sum <= 0 || sum > Available(tenant, order, guest))
                {
                    return BadRequest("Not enough bonuses.");
                }

                guest.Balance -= sum;
                order.Reservation = Math.Max(0m, order.Reservation - sum);
                tenant.Payments[body.TransactionId] = new Payment
                {
                    TransactionId = body.TransactionId,
                    OrderId = order.Id,
                    GuestId = guest.Id,
                    WalletId = body.Payment.WalletId,
                    Sum = sum,
                    State = PaymentState.Debited,
                };
                return NoContent();
            }
        }

        [HttpPost, Route("api/v2/frontorder/cancel-payment")]
        public IHttpActionResult CancelPayment([FromBody] PaymentRequest body) => Reverse(body, PaymentState.Cancelled);

        [HttpPost, Route("api/v2/frontorder/refund")]
        public IHttpActionResult Refund([FromBody] PaymentRequest body) => Reverse(body, PaymentState.Refunded);

        /// <summary>Returns a debited payment to the guest; anything else is a no-op.</summary>
        private IHttpActionResult Reverse(PaymentRequest body, PaymentState state)
        {
            lock (Server.Sync)
            {
                var tenant = Tenant;
                if (body != null && tenant.Payments.TryGetValue(body.TransactionId, out var payment) && payment.State == PaymentState.Debited)
                {
                    var guest = FindGuest(tenant, payment.GuestId);
                    if (guest != null)
                    {
                        guest.Balance += payment.Sum;
                    }

                    payment.State = state;
                }

                return NoContent();
            }
        }

        [HttpPost, Route("api/v2/frontorder/close")]
        public IHttpActionResult CloseOrder([FromBody] OrderRequest body) => Close(body);

        [HttpPost, Route("api/v2/frontorder/abort")]
        public IHttpActionResult AbortOrder([FromBody] PaymentRequest body)
        {
            lock (Server.Sync)
            {
                if (body != null && Tenant.Orders.TryGetValue(body.OrderId, out var order))
                {
                    order.Reservation = 0;
                    order.Selections.Clear();
                    order.Aborted = true;
                }

                return NoContent();
            }
        }

        [HttpPost, Route("api/v2/frontorder/remove-guest-from-order")]
        public IHttpActionResult RemoveGuest([FromBody] PaymentRequest body)
        {
            lock (Server.Sync)
            {
                if (body != null && Tenant.Orders.TryGetValue(body.OrderId, out var order))
                {
                    order.GuestId = null;
                    order.Reservation = 0;
                    order.Selections.Clear();
                }

                return NoContent();
            }
        }

        #endregion

        #region Deliveries

        [HttpPost, Route("api/v2/frontdelivery/create-delivery-order")]
        public IHttpActionResult CreateDeliveryOrder([FromBody] OrderRequest body)
        {
            if (body?.Order == null)
            {
                return BadRequest();
            }

            lock (Server.Sync)
            {
                var tenant = Tenant;
                var order = Upsert(tenant, body);
                string digits = Digits(body.GuestPhoneNumber);
                var guest = tenant.Guests.FirstOrDefault(g => digits.Length > 0 && Digits(g.PhoneNumber) == digits);
                if (guest != null)
                {
                    order.GuestId = guest.Id;
                }

                var (bonuses, rewards) = ApplyPreset(tenant, order);
                return Ok(new { bonuses, appliedRewards = rewards });
            }
        }

        [HttpPatch, Route("api/v2/frontdelivery/update-delivery-status")]
        public IHttpActionResult UpdateDeliveryStatus([FromBody] DeliveryStatusRequest body)
        {
            lock (Server.Sync)
            {
                if (body != null && Tenant.Orders.TryGetValue(body.OrderId, out var order))
                {
                    order.DeliveryStatus = body.DeliveryStatus;
                    order.ActualDeliveryTime = body.ActualDeliveryTime ?? order.ActualDeliveryTime;
                    if (body.DeliveryStatus == 7)
                    {
                        order.Reservation = 0;
                    }
                }

                return NoContent();
            }
        }

        [HttpPut, Route("api/v2/frontdelivery/close-delivery-order")]
        public IHttpActionResult CloseDeliveryOrder([FromBody] OrderRequest body) => Close(body);

        #endregion

        /// <summary>
        /// Closes an order: on the first close only, accrues cashback on the order total less the
        /// bonuses paid, clears the hold and uses up the gifts still in the order.
        /// </summary>
        private IHttpActionResult Close(OrderRequest body)
        {
            if (body?.Order == null)
            {
                return BadRequest();
            }

            lock (Server.Sync)
            {
                var tenant = Tenant;
                var order = Upsert(tenant, body);
                if (!order.Closed)
                {
                    order.Closed = true;
                    var guest = FindGuest(tenant, order.GuestId);
                    if (guest != null)
                    {
                        decimal paid = Math.Max(0m, Total(body.Order) - Debited(tenant, order));
                        order.Accrued = Money(paid * (guest.Rank?.CashbackPercentage ?? 0) / 100m);
                        guest.Balance += order.Accrued;
                        foreach (var selection in order.Selections.Where(s => body.Order.Items.Any(i => i.Id == s.OrderItemPositionId)))
                        {
                            var campaign = tenant.GiftCampaigns.FirstOrDefault(c => c.RewardId == selection.Id);
                            if (campaign != null)
                            {
                                guest.GiftCounts = guest.GiftCounts ?? new Dictionary<Guid, int>();
                                guest.GiftCounts[campaign.Id] = Math.Max(0, Remaining(guest, campaign) - 1);
                            }
                        }
                    }

                    order.Reservation = 0;
                }

                return NoContent();
            }
        }

        private static OrderState Upsert(Tenant tenant, OrderRequest body)
        {
            if (!tenant.Orders.TryGetValue(body.Order.Id, out var order))
            {
                order = new OrderState { Id = body.Order.Id };
                tenant.Orders[order.Id] = order;
            }

            body.Order.Items = body.Order.Items ?? new List<OrderItemDto>();
            order.Order = body.Order;
            if (body.Delivery != null)
            {
                order.Delivery = body.Delivery;
                order.DeliveryStatus = (int?)body.Delivery.GetValue("DeliveryStatus", StringComparison.OrdinalIgnoreCase) ?? order.DeliveryStatus;
            }

            return order;
        }

        private static object LoyaltyCalculation(Tenant tenant, OrderState order) => new
        {
            loyaltyResult = new { programResults = ProgramResults(tenant, order), comboCategories = new object[0] },
            applicableMarketingCampaignInfos = new object[0],
        };

        /// <summary>
        /// For a bound order: each discount campaign with per-item discounts on the pre-discount
        /// cost, and each gift campaign with gifts left or a selected gift still in the order.
        /// </summary>
        private static List<object> ProgramResults(Tenant tenant, OrderState order)
        {
            var results = new List<object>();
            var guest = FindGuest(tenant, order.GuestId);
            if (guest == null)
            {
                return results;
            }

            var items = order.Order.Items;
            foreach (var campaign in tenant.DiscountCampaigns ?? new List<DiscountCampaign>())
            {
                if (items.Sum(i => i.Sum) < campaign.MinOrderSum)
                {
                    continue;
                }

                var discounts = items
                    .Where(i => (i.ItemType == 0 || i.ItemType == 1) && i.Sum > 0 && i.Id != null && Qualifies(campaign, i) &&
                                !order.Selections.Any(s => s.OrderItemPositionId == i.Id))
                    .Select(i => new { orderItemId = i.Id, discountSum = Money(i.Sum * campaign.Percent / 100m), amount = i.Amount })
                    .ToList();
                if (discounts.Count > 0)
                {
                    results.Add(CampaignResult(campaign.Id, campaign.Name, campaign.RmsDiscountTypeId, discounts, new object[0]));
                }
            }

            foreach (var campaign in tenant.GiftCampaigns ?? new List<GiftCampaign>())
            {
                int remaining = Remaining(guest, campaign);
                bool selected = order.Selections.Any(s => s.Id == campaign.RewardId && items.Any(i => i.Id == s.OrderItemPositionId));
                if (remaining <= 0 && !selected)
                {
                    continue;
                }

                var reward = new
                {
                    id = campaign.RewardId,
                    products = campaign.Products,
                    categories = campaign.Categories,
                    includeModifiers = false,
                    availableRewardsCount = remaining,
                };
                results.Add(CampaignResult(campaign.Id, campaign.Name, campaign.RmsDiscountTypeId, new object[0], new[] { reward }));
            }

            return results;
        }

        private static object CampaignResult(Guid id, string name, Guid rmsDiscountTypeId, object discounts, object rewards) => new
        {
            marketingCampaignId = id,
            name,
            marketingCampaignRmsDiscountId = rmsDiscountTypeId,
            discounts,
            availableRewards = rewards,
        };

        private static bool Qualifies(DiscountCampaign campaign, OrderItemDto item)
        {
            bool anyProduct = (campaign.ProductCodes?.Count ?? 0) == 0 && (campaign.Categories?.Count ?? 0) == 0;
            return anyProduct ||
                   campaign.ProductCodes?.Contains(item.ProductCode) == true ||
                   campaign.Categories?.Contains(item.ProductCategory) == true;
        }

        /// <summary>
        /// The preset of an external order (by Order.ExternalNumber) for a bound order: the bonus
        /// hold, capped by the guest's available balance, and its gifts on the order's rows.
        /// </summary>
        private static (decimal? Bonuses, List<object> Rewards) ApplyPreset(Tenant tenant, OrderState order)
        {
            var rewards = new List<object>();
            var guest = FindGuest(tenant, order.GuestId);
            var preset = tenant.OrderPresets?.FirstOrDefault(p =>
                !string.IsNullOrEmpty(p.ExternalNumber) && p.ExternalNumber == order.Order.ExternalNumber);
            if (guest == null || preset == null)
            {
                return (null, rewards);
            }

            decimal? bonuses = null;
            if (preset.Bonuses != null)
            {
                order.Reservation = Math.Max(0m, Math.Min(preset.Bonuses.Value, Available(tenant, order, guest)));
                bonuses = order.Reservation;
            }

            var items = order.Order.Items;
            foreach (var gift in preset.Gifts ?? new List<PresetGift>())
            {
                var campaign = tenant.GiftCampaigns?.FirstOrDefault(c => c.Id == gift.GiftCampaignId);
                var row = items.FirstOrDefault(i => (i.ItemType == 0 || i.ItemType == 1) && i.Id != null && i.ProductCode == gift.ProductCode);
                if (campaign == null || row == null)
                {
                    continue;
                }

                var children = items.Where(i => i.ParentId == row.Id && i.Id != null).Select(i => i.Id.Value).ToArray();
                rewards.Add(new
                {
                    braratroRmsDiscountId = campaign.RmsDiscountTypeId,
                    orderItemPositionId = row.Id.Value,
                    childItems = children.Length > 0 ? children : null,
                });
                if (!order.Selections.Any(s => s.OrderItemPositionId == row.Id))
                {
                    order.Selections.Add(new SelectedReward { Id = campaign.RewardId, OrderItemPositionId = row.Id.Value });
                }
            }

            return (bonuses, rewards);
        }

        private static object GuestDto(Tenant tenant, Guest guest) => new
        {
            id = guest.Id,
            firstName = guest.FirstName,
            lastName = guest.LastName,
            middleName = guest.MiddleName,
            phoneNumber = guest.PhoneNumber,
            birthDate = guest.BirthDate,
            comment = guest.Comment,
            currentBalance = guest.Balance - tenant.Orders.Values.Where(o => o.GuestId == guest.Id).Sum(o => o.Reservation),
            rank = guest.Rank == null
                ? null
                : new { rankName = guest.Rank.RankName, cashbackPercentage = guest.Rank.CashbackPercentage, writeOffPercentage = guest.Rank.WriteOffPercentage },
            consents = (guest.Consents ?? new List<Consent>()).Select(c => new { consentType = c.ConsentType, isAccepted = c.IsAccepted }).ToList(),
        };

        /// <summary>The guest's balance less the holds of the guest's other orders.</summary>
        private static decimal Available(Tenant tenant, OrderState order, Guest guest) =>
            guest.Balance - tenant.Orders.Values.Where(o => o.GuestId == guest.Id && o != order).Sum(o => o.Reservation);

        private static decimal Debited(Tenant tenant, OrderState order) =>
            tenant.Payments.Values.Where(p => p.OrderId == order.Id && p.State == PaymentState.Debited).Sum(p => p.Sum);

        private static decimal Total(OrderDto order) =>
            order.SumAfterAllDiscounts ?? order.Items.Sum(i => i.SumAfterAllDiscounts ?? i.Sum);

        private static int Remaining(Guest guest, GiftCampaign campaign) =>
            guest.GiftCounts != null && guest.GiftCounts.TryGetValue(campaign.Id, out int count) ? count : 0;

        private static Guest FindGuest(Tenant tenant, Guid? guestId) =>
            guestId == null ? null : tenant.Guests.FirstOrDefault(g => g.Id == guestId);

        private static decimal Money(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);

        private static string Digits(string value) => new string((value ?? string.Empty).Where(char.IsDigit).ToArray());

        /// <summary>A query value by case-insensitive name; empty pairs (the plug-in sends "&&") are skipped.</summary>
        private string Query(string name) =>
            Request.GetQueryNameValuePairs().FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;

        private IHttpActionResult NoContent() => StatusCode(HttpStatusCode.NoContent);
    }
}
