/*
 * Connects restaurant-front order and delivery events with an external loyalty service over HTTP.
 * Order lifecycle calls go to the order service and reward selection to the reward service. Guest
 * lookup, verification codes, comments, bonus balances and guest removal call the HTTP client
 * directly. Per-order state lives in a storage keyed by order id, and many methods behave
 * differently when that record or its GuestInfo is absent. For the bonus methods, the order must
 * already be stored with a guest; otherwise SetWalletIdAsync does nothing and
 * GetGuestBonusBalanceAsync returns null. ProcessFrontOrderAsync and ProcessDeliveryAsync pick the
 * handler by status and log any exception instead of rethrowing it.
 */
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.FenviLix.Core.Contracts;
using Resto.Front.Api.FenviLix.Core.Services.Contracts;
using Resto.Front.Api.FenviLix.Extensions;
using Resto.Front.Api.FenviLix.Infrastructure.Contracts;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using Resto.Front.Api.FenviLix.Mapper;
using Resto.Front.Api.FenviLix.Models.GuestManager;
using Resto.Front.Api.FenviLix.Models.GuestManager.Requests;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Requests;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Responses;
using Resto.Front.Api.FenviLix.Models.PluginModels;
using Resto.Front.Api.FenviLix.Models.PluginModels.Exceptions;
using Resto.Front.Api.FenviLix.Models.PluginModels.Settings;
using Resto.Front.Api.FenviLix.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Resto.Front.Api.FenviLix.Core
{
    /// <summary>
    /// PridaRo Service
    /// </summary>
    public sealed class PridaRoService : IPridaRoService
    {
        private readonly IPridaRoHttpClient _httpClient;
        private readonly IStorage _storage;
        /// <summary>
        /// Unwrapped once from CrmId in the constructor. It is sent with the phone, VK code,
        /// external-code and QR lookups, but not with the SMS code, bonus, comment or removal
        /// requests.
        /// </summary>
        private readonly string _crmId;

        private readonly IOrderService _orderService;
        private readonly IRewardService _rewardService;
        private readonly IPluginContextService _pluginContextService;

        /// <summary>
        /// Returned unchanged by GetNotificationChannels; nothing in this class modifies it.
        /// </summary>
        private readonly NotificationChannelsInfo _notificationChannelsInfo;

        private readonly IPluginLogger _logger;
        public PridaRoService(
            IPridaRoHttpClient httpClient,
            IStorage storage,
            CrmId crmId,
            IPluginLogger logger,
            IOrderService orderService,
            IRewardService rewardService,
            IPluginContextService pluginContextService,
            NotificationChannelsInfo notificationChannelsInfo)
        {
            _httpClient = httpClient;
            _storage = storage;
            _crmId = crmId.Value;
            _logger = logger;

            _orderService = orderService;
            _rewardService = rewardService;
            _pluginContextService = pluginContextService;

            _notificationChannelsInfo = notificationChannelsInfo;
        }

        /// <summary>
        /// The delivery methods below only forward to the order service; ProcessDeliveryAsync
        /// decides which one runs for a given delivery status.
        /// </summary>
        public Task CreateDeliveryOrderAsync(IDeliveryOrder deliveryOrder)
        {
            return _orderService.CreateDeliveryOrderAsync(deliveryOrder);
        }

        public Task UpdateDeliveryOrderStatusAsync(IDeliveryOrder deliveryOrder)
        {
            return _orderService.UpdateDeliveryOrderStatusAsync(deliveryOrder);
        }

        public Task CloseDeliveryOrderAsync(IDeliveryOrder deliveryOrder)
        {
            return _orderService.CloseDeliveryOrderAsync(deliveryOrder);
        }

        /// <summary>
        /// Returns null when the HTTP client returns no response, not an empty list, so callers
        /// must check for null.
        /// </summary>
        public async Task<List<SimplifiedGuestInfo>> GetGuestsByPhone4LastDigitsAsync(string phoneNumber)
        {
            var request = new GetByPhone4LastDigitsRequest
            {
                PhoneNumber = phoneNumber,
                CrmId = _crmId
            };

            // The timeout setting is parsed as a number of seconds with double.Parse, so a value
            // of "30" cancels the request after 30 seconds and a non-numeric setting throws before
            // any request is made. The token source is disposed when the method ends, after the
            // awaited call.
            using var cancellationTokenSource = new CancellationTokenSource(
                TimeSpan.FromSeconds(double.Parse(Settings.Default.RequestTimeoutSeconds)));

            var result = await _httpClient.GetGuestsByPhone4LastDigitsAsync(request, cancellationTokenSource.Token);

            return result?.FoundGuests.Select(g => g.MapToSimplifiedGuestInfo()).ToList();
        }

        public Task SendVkCodeToGuestAsync(Guid guestId)
        {
            // Unlike the SMS request below, the VK request also carries the CRM id; neither call
            // is given a timeout token.
            var request = new VkSendCodeRequest { CrmId = _crmId, GuestId = guestId };
            return _httpClient.SendVkCodeAsync(request);
        }

        public Task SendSmsCodeToGuestAsync(Guid guestId)
        {
            var request = new SmsSendCodeRequest { GuestId = guestId };
            return _httpClient.SendSmsCodeAsync(request);
        }

        public void ClearData()
        {
            // Drops the cached order records, so later lookups such as OrderHasGuest or
            // IsOrderExternal see no record until the order is stored again.
            _storage.ClearData();
        }

        public async Task SetWalletIdAsync(Guid orderId)
        {
            var cachedData = _storage.GetById(orderId);

            if (cachedData == null || cachedData.GuestInfo == null)
            {
                return;
            }

            var availableBonuses = await GetGuestAvailableBonusesByOrderIdAsync(orderId);
            // Only the first campaign in the list is considered; a later campaign with a wallet is
            // ignored even when the first has none.
            var applicableMarketingCampaign = availableBonuses?.ApplicableMarketingCampaignInfos?
                .FirstOrDefault();

            // Bonus payment needs three things at once: a first applicable campaign, a non-empty
            // wallet id on that campaign, and a positive spend limit. If any is missing, or
            // GetGuestAvailableBonusesByOrderIdAsync gave no response, the method throws instead
            // of storing a wallet.
            if (applicableMarketingCampaign == null
                || applicableMarketingCampaign.WalletId == Guid.Empty
                || GetMaxSpendSum(availableBonuses) <= decimal.Zero)
            {
                _logger.LogWarning($"Bonus payment is unavailable for order: [{orderId}]. "
                    + $"Applicable marketing campaigns count: {availableBonuses?.ApplicableMarketingCampaignInfos?.Count ?? 0}, "
                    + $"wallet id: [{applicableMarketingCampaign?.WalletId}], "
                    + $"max spend sum: {GetMaxSpendSum(availableBonuses)}, "
                    + $"current balance: {availableBonuses?.CurrentBalance}");
                throw new BonusPaymentUnavailableException();
            }

            // The stored wallet always belongs to the first campaign, even when the spend limit
            // checked above came from a later campaign with a PaymentLimit.
            _storage.SetWalletId(orderId, applicableMarketingCampaign.WalletId);
        }

        /// <summary>
        /// Returns null when the order has no cached guest, and throws a plain Exception when the
        /// loyalty response is null. SetWalletIdAsync handles the same null response by throwing
        /// BonusPaymentUnavailableException instead.
        /// </summary>
        public async Task<BalanceInfo> GetGuestBonusBalanceAsync(Guid orderId)
        {
            var cachedData = _storage.GetById(orderId);

            if (cachedData == null || cachedData.GuestInfo == null)
            {
                return null;
            }

            var availableBonuses = await GetGuestAvailableBonusesByOrderIdAsync(orderId);

            if (availableBonuses == null)
            {
                var message = $"{nameof(GetGuestAvailableBonusesByOrderIdAsync)} returns null. Order id : {orderId}";
                _logger.LogError(message);
                throw new Exception(message);
            }

            // The cached balance is refreshed and written back only after a non-null response, so
            // a failed lookup leaves storage unchanged. For example, a balance of 500 with a first
            // limited campaign whose MaxSum is 200 stores 500 and returns {500, 200}.
            cachedData.GuestInfo.CurrentBalance = availableBonuses.CurrentBalance;
            _storage.UpdateData(cachedData);

            return new BalanceInfo()
            {
                CurrentBalance = availableBonuses.CurrentBalance,
                MaxSpentSum = GetMaxSpendSum(availableBonuses)
            };
        }

        /// <summary>
        /// Only logs when the response is null and still returns it, leaving callers to decide
        /// whether to throw. The request carries just the order id.
        /// </summary>
        public async Task<GetGuestAvailableBonusesResponse> GetGuestAvailableBonusesByOrderIdAsync(Guid orderId)
        {
            var request = new GetGuestAvailableBonusesRequest()
            {
                OrderId = orderId
            };

            var infoResponse = await _httpClient.GetGuestAvailableBonusesAsync(request);

            if (infoResponse == null)
            {
                _logger.LogError($"Loyalty was not found for order: [{orderId}]");
            }

            return infoResponse;
        }

        public async Task UpdateGuestCommentAsync(GuestInfo guestInfo, string comment)
        {
            // The comparison is ordinal, so a change only in letter case, such as "vip" to "VIP",
            // still sends an update.
            if (string.Equals(comment, guestInfo.Comment, StringComparison.Ordinal))
            {
                return;
            }

            try
            {
                var request = new UpdateGuestCommentRequest()
                {
                    Comment = comment,
                    GuestId = guestInfo.GuestId.Value
                };

                await _httpClient.UpdateGuestCommentAsync(request);
                // The local comment changes only after the HTTP call completes without throwing.
                // Any failure is logged and swallowed, so the caller cannot tell whether the
                // update happened.
                guestInfo.Comment = comment;
            }
            catch (Exception e)
            {
                _logger.LogError($"Fail to update guest comment with following exception: {e.Message}");
            }

        }

        public Task PayOrderAsync(Guid orderId, Guid transactionId, decimal sum)
        {
            return _orderService.PayOrderAsync(orderId, transactionId, sum);
        }

        public Task CancelPaymentAsync(Guid orderId)
        {
            return _orderService.CancelPaymentAsync(orderId);
        }

        public Task DeleteOrderAsync(IOrder order)
        {

            return _orderService.DeleteOrderAsync(order);
        }

        public async Task<GuestInfo> FindGuestByCodeAsync(string guestCode)
        {

            try
            {
                GuestDto guest = null;

                // Codes that parse as an int go to the external-code lookup, and everything else
                // goes to the QR lookup. For example, "12345" and "-5" are external codes, while
                // "abc" and "12345678901" (beyond int range) are treated as QR tokens.
                if (int.TryParse(guestCode, out int _))
                {
                    guest = await GetGuestByExternalCodeAsync(guestCode);
                }
                else
                {
                    guest = await GetGuestByQrCodeAsync(guestCode);
                }

                return guest.MapToGuestInfo();
            }
            catch (Exception e)
            {
                // Any exception, from either lookup or from the mapping, becomes a logged error
                // and a null result, so not-found and transport failures look the same to callers.
                _logger.LogError($"Guest was not found with following exception: {e.Message}");
                return null;
            }
        }

        public void SaveGuestWithOrder(IOrder order, GuestInfo guestInfo)
        {
            _orderService.SaveGuestWithOrder(order, guestInfo);
        }

        public GuestInfo GetGuestInfoByOrderId(Guid orderId)
        {
            // Expects a cached record for the order; unlike OrderHasGuest, there is no null check
            // on the record here.
            return _storage.GetById(orderId).GuestInfo;
        }

        public bool OrderHasGuest(Guid orderId)
        {
            var cachedRecord = _storage.GetById(orderId);
            // True only when a record exists, it yields a guest id, and that guest is marked
            // IsAdded; any missing piece gives false.
            return cachedRecord != null
                && cachedRecord.GetGuestId() != null
                && cachedRecord.GuestInfo.IsAdded;

        }

        public Task<bool> UpsertOrderWithGuestAsync(Guid orderId, GuestInfo guestInfo, IOperationService operationService)
        {
            return _orderService.UpsertOrderWithGuestAsync(orderId, guestInfo, operationService);
        }

        public void AddPaymentType(Guid orderId, decimal bonusSum, IOperationService operationService)
        {
            _orderService.AddPaymentType(orderId, bonusSum, operationService);
        }

        public Task ProcessOfflineOrderAsync(IOrder order)
        {
            return _orderService.ProcessOfflineOrderAsync(order);
        }

        public Task CloseOrderAsync(IOrder order)
        {
            return _orderService.CloseOrderAsync(order);
        }

        public bool? IsOrderExternal(Guid orderId)
        {
            // Read from the plugin's storage rather than from the live order. The result is null
            // when the order has no cached record.
            return _storage.GetById(orderId)?.OrderInfo.IsExternalOrder;
        }

        public bool? IsPaymentTypeAdded(Guid orderId)
        {
            // Inspects the live order from the front instead of storage. It returns null when the
            // order cannot be found, and matches the payment by exact type name.
            var order = _pluginContextService.TryGetOrderById(orderId);
            return order?.Payments.Any(p => p.Type.Name == Constants.PridaRoPaymentTypeName);
        }

        public async Task<bool> RemoveGuestWithRewardsAsync(IOrder order, IOperationService operationService)
        {
            // Returns false without touching storage or the server when the order was never
            // cached.
            var cachedRecord = _storage.GetById(order.Id);

            if (cachedRecord == null)
            {
                return false;
            }

            _logger.LogInformation($"Trying to remove guest from order: [{order.Id}] with rewards.");

            IClient client = null;
            // Looks for the cached guest id among the order's customers. When it is absent,
            // FirstOrDefault yields Guid.Empty, which the else branch treats as the front having
            // already removed the client.
            var clientGuid = order.CustomerIds
                .FirstOrDefault(c => c == cachedRecord.GetGuestId());

            if (clientGuid != Guid.Empty)
            {
                client = _pluginContextService.TryGetClientById(clientGuid);

                // A guest present on the order but unknown to RMS stops the removal, leaving
                // storage and the server unchanged.
                if (client == null)
                {
                    _logger.LogError($"Guest: [{cachedRecord.GetGuestId()}] was not found in RMS");
                    return false;
                }

                var result = false;

                // Applied loyalty is removed before the client, inside one continuous operation.
                // The result variable is set from inside the lambda and read after the operation
                // returns.
                _pluginContextService.ExecuteContinuousOperation(operations =>
                {
                    _rewardService.RemoveAppliedLoyalty(cachedRecord, order, operationService);
                    result = operationService.RemoveOrderClient(
                        order,
                        client,
                        _pluginContextService.GetDefaultCredentials());
                });

                // On failure the method returns before the storage and server updates, so the
                // cached guest record stays in place.
                if (!result)
                {
                    _logger.LogError($"Failed to remove guest: [{client.Id}] " +
                        $"from order: [{order.Id}]");
                    return false;
                }
            }
            else
            {
                _logger.LogInformation($"Guest [{cachedRecord.GetGuestId()}] "
                    + $"was already removed by BraratroFront from order: [{order.Id}]");
            }

            // The local record is cleared before the server call, so an exception from
            // RemoveGuestAsync propagates with the guest already gone from storage.
            _storage.RemoveGuestFromOrder(cachedRecord);

            var request = new RemoveGuestFromOrderRequest()
            {
                OrderId = order.Id
            };

            await _httpClient.RemoveGuestAsync(request);
            return true;

        }

        public List<MarketingCampaignRewardInfo> GetGuestRewards(Guid orderId)
        {
            return _rewardService.GetGuestRewards(orderId);
        }

        public List<PluginRewardInfo> GetSelectedRewards(Guid orderId)
        {
            // Like GetGuestInfoByOrderId, this expects a cached record and reads its
            // AppliedRewards directly.
            return _storage.GetById(orderId).AppliedRewards;
        }

        public bool ApplyRewards(
            IOrder order,
            IOperationService operationService,
            List<PluginRewardInfo> selectedRewards)
        {
            return _rewardService.ApplyRewards(
                order,
                operationService,
                selectedRewards);
        }

        public NotificationChannelsInfo GetNotificationChannels()
        {
            return _notificationChannelsInfo;
        }

        /// <summary>
        /// No null check or try/catch here, so a missing response or a failed call propagates to
        /// the caller, unlike FindGuestByCodeAsync.
        /// </summary>
        public async Task<GuestInfo> GetGuestInfoAsync(Guid guestId)
        {
            var response = await _httpClient.GetGuestInfoAsync(new GetGuestInfoRequest { GuestId = guestId });
            return response.GuestInfo.MapToGuestInfo();
        }

        public async Task<OrderGuestAdditionSettings> GetGuestVerificationSettingsAsync()
        {
            _logger.LogInformation("Getting guest verification settings...");

            var response = await _httpClient.GetGuestVerificationSettingsAsync();
            return response.MapToSettings();
        }

        public async Task ProcessFrontOrderAsync(IOrder order)
        {
            try
            {
                // Deleted orders are handled first and never reach the switch below.
                if (order.Status == OrderStatus.Deleted)
                {
                    await DeleteOrderAsync(order);
                    return;
                }

                switch (order.Status)
                {
                    // New and Bill orders both go through offline processing; for example, an
                    // order in Bill status calls ProcessOfflineOrderAsync.
                    case OrderStatus.New:
                    case OrderStatus.Bill:
                        {
                            await ProcessOfflineOrderAsync(order);
                            return;
                        }
                    case OrderStatus.Closed:
                        {
                            await CloseOrderAsync(order);
                            return;
                        }
                    default:
                        // This exception is caught by the handler below and only logged, so
                        // unsupported statuses never reach the caller.
                        throw new NotImplementedException($"Processing of {order.Status} is not implemented.");
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message, e);
            }
        }

        public async Task ProcessDeliveryAsync(IDeliveryOrder deliveryOrder)
        {
            try
            {
                // Deleted deliveries are handled before the status switch and never reach it.
                if (deliveryOrder.Status == OrderStatus.Deleted)
                {
                    await DeleteOrderAsync(deliveryOrder);
                    return;
                }

                // The switch uses the extended status from GetExtendedDeliveryStatus, while the
                // message for unknown values shows the raw DeliveryStatus.
                switch (deliveryOrder.GetExtendedDeliveryStatus())
                {
                    case Models.OrderProcessing.Enums.DhDeliveryStatus.Unconfirmed:
                    case Models.OrderProcessing.Enums.DhDeliveryStatus.Created:
                        {
                            await CreateDeliveryOrderAsync(deliveryOrder);
                            return;
                        }
                    case Models.OrderProcessing.Enums.DhDeliveryStatus.CookingStarted:
                    case Models.OrderProcessing.Enums.DhDeliveryStatus.Pending:
                    case Models.OrderProcessing.Enums.DhDeliveryStatus.OnTheWay:
                    case Models.OrderProcessing.Enums.DhDeliveryStatus.Delivered:
                    case Models.OrderProcessing.Enums.DhDeliveryStatus.Cancelled:
                        {
                            await UpdateDeliveryOrderStatusAsync(deliveryOrder);
                            return;
                        }
                    case Models.OrderProcessing.Enums.DhDeliveryStatus.Closed:
                        {
                            await CloseDeliveryOrderAsync(deliveryOrder);
                            return;
                        }
                    default:
                        throw new NotImplementedException($"Processing of {deliveryOrder.DeliveryStatus} is not implemented.");
                }
            }
            catch (Exception e)
            {
                // All exceptions from the delete, create, update and close paths end here and are
                // logged, not rethrown.
                _logger.LogError(e.Message, e);
            }
        }

        /// <summary>
        /// Takes the first campaign that has a payment limit, which need not be the campaign used
        /// for the wallet in SetWalletIdAsync. If the response or its list is null, or no campaign has
        /// a limit, the result is 0, so bonus payment is treated as unavailable.
        /// </summary>
        private static decimal GetMaxSpendSum(GetGuestAvailableBonusesResponse bonuses)
        {
            var applicableMarketingCampaign = bonuses?.ApplicableMarketingCampaignInfos?
                .FirstOrDefault(marketingCampaign => marketingCampaign.PaymentLimit != null);

            // For example, with campaigns [A with no limit, B with MaxSum 150], the result is 150.
            return applicableMarketingCampaign?.PaymentLimit.MaxSum ?? 0;
        }

        private Task<GuestDto> GetGuestByExternalCodeAsync(string guestCode)
        {
            // The external code is sent as the original string, not as the int parsed in
            // FindGuestByCodeAsync.
            var request = new GetByExternalCodeRequest
            {
                CrmId = _crmId,
                ExternalCode = guestCode
            };

            return _httpClient.GetGuestByExternalCodeAsync(request);
        }

        private Task<GuestDto> GetGuestByQrCodeAsync(string qrCode)
        {
            // The QR input is sent unchanged as the guest token together with the CRM id.
            var request = new GetByQrCodeRequest
            {
                GuestToken = qrCode,
                CrmId = _crmId
            };

            return _httpClient.GetByQrCodeAsync(request);
        }
    }
}
