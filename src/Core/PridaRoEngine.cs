/*
 * Connects the point-of-sale front with the loyalty service. Guest and bonus lookups go out
 * through the HTTP client and are matched against per-order records kept in storage. Order
 * lifecycle, payment and reward work is forwarded to the order and reward services. The front
 * context is used to read live orders and clients and to run combined edits. Most methods read the
 * cached record for an order first and return null or false when it is absent. The balance and
 * wallet methods only act after a guest has been saved against the order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.FenviLix.Core.Contracts;
using Resto.Front.Api.FenviLix.Core.Services.Contracts;
using Resto.Front.Api.FenviLix.Infrastructure.Contracts;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using Resto.Front.Api.FenviLix.Mapper;
using Resto.Front.Api.FenviLix.Models.GuestManager;
using Resto.Front.Api.FenviLix.Models.GuestManager.Requests;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Requests;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Responses;
using Resto.Front.Api.FenviLix.Models.PluginModels;
using Resto.Front.Api.FenviLix.Properties;

namespace Resto.Front.Api.FenviLix.Core
{
    public sealed class PridaRoEngine : IPridaRoEngine
    {
        private readonly IPridaRoHttpClient _httpClient;
        private readonly IStorage _storage;
        /// <summary>
        /// Unwrapped once from CrmId and attached to each phone, external-code, QR-code and VK
        /// request so the service can scope the lookup.
        /// </summary>
        private readonly string _crmId;
        private readonly IOrderService _orderService;
        private readonly IRewardService _rewardService;
        private readonly IPluginContextService _pluginContextService;
        private readonly IPluginLogger _logger;

        public PridaRoEngine(IPridaRoHttpClient httpClient,IStorage storage,CrmId crmId,IPluginLogger logger,IOrderService orderService,IRewardService rewardService,IPluginContextService pluginContextService)
        {
            _httpClient = httpClient;
            _storage = storage;
            _crmId = crmId.Value;
            _logger = logger;
            _orderService = orderService;
            _rewardService = rewardService;
            _pluginContextService = pluginContextService;
        }
        public Task CreateDeliveryOrderAsync(IDeliveryOrder deliveryOrder) => _orderService.CreateDeliveryOrderAsync(deliveryOrder);
        public Task UpdateDeliveryOrderStatusAsync(IDeliveryOrder deliveryOrder) => _orderService.UpdateDeliveryOrderStatusAsync(deliveryOrder);
        public Task CloseDeliveryOrderAsync(IDeliveryOrder deliveryOrder) => _orderService.CloseDeliveryOrderAsync(deliveryOrder);

        /// <summary>
        /// The timeout setting is stored as text and parsed on each call, so a setting of "15"
        /// cancels the request after 15 seconds and a non-numeric setting throws before any request
        /// is sent.
        /// </summary>
        public async Task<List<SimplifiedGuestInfo>> GetGuestsByPhone4LastDigitsAsync(string phoneNumber)
        {
            var request = new GetByPhone4LastDigitsRequest()
            {
                PhoneNumber = phoneNumber,
                CrmId = _crmId
            };
            
            using (var timeoutToken = new CancellationTokenSource(TimeSpan.FromSeconds(double.Parse(Settings.Default.RequestTimeoutSeconds))))
            {
                var guestsResult = await _httpClient.GetGuestsByPhone4LastDigitsAsync(request, timeoutToken.Token);
                // A null service answer gives a null list rather than an empty one, so callers
                // must check for null.
                return guestsResult?.FoundGuests.Select(g=>g.MapToSimplifiedGuestInfo()).ToList();
            }
        }
        public Task SendVkCodeToGuestAsync(Guid guestId)
        {
            var request = new VkSendCodeRequest()
            {
                CrmId = _crmId,
                GuestId = guestId
            };
            return _httpClient.SendVkCodeAsync(request);
        }
        public void ClearData() => _storage.ClearData();

        /// <summary>
        /// Does nothing unless the order already has a cached guest, so it must run after the guest
        /// has been saved with the order.
        /// </summary>
        public async Task SetWalletIdAsync(Guid orderId)
        {
            var cachedData = _storage.GetById(orderId);

            if (cachedData is{GuestInfo: not null})
            {
                var availableBonuses = await GetGuestAvailableBonusesByOrderIdAsync(orderId);
                // Takes the wallet of the first applicable campaign, or null when there are none or
                // no answer came.
                _storage.SetWalletId(orderId, availableBonuses?.ApplicableMarketingCampaignInfos?.FirstOrDefault()?.WalletId);
            }
        }
        /// <summary>
        /// Queries the service each time instead of trusting the cached balance, then writes the
        /// fresh balance back into the cached guest so later readers see it.
        /// </summary>
        public async Task<BalanceInfo> GetGuestBonusBalanceAsync(Guid orderId)
        {
            var cachedData = _storage.GetById(orderId);
            if (cachedData is null or {GuestInfo: null}) return null;
            
            var response = await GetGuestAvailableBonusesByOrderIdAsync(orderId);

            if (response == null)
            {
                var errorMessage =
                    $"{nameof(GetGuestAvailableBonusesByOrderIdAsync)} returns null. Order id : {orderId}";
                _logger.LogError(errorMessage);
                throw new Exception(errorMessage);
            }

            cachedData.GuestInfo.CurrentBalance = response.CurrentBalance;
            _storage.UpdateData(cachedData);

            return new BalanceInfo()
            {
                CurrentBalance = response.CurrentBalance,
                MaxSpentSum = response.ApplicableMarketingCampaignInfos?.FirstOrDefault(b => b.PaymentLimit != null)?.PaymentLimit.MaxSum
            };
        }
        /// <summary>
        /// Logs a missing answer but still returns null, leaving each caller to choose between
        /// skipping and throwing.
        /// </summary>
        public async Task<GetGuestAvailableBonusesResponse> GetGuestAvailableBonusesByOrderIdAsync(Guid orderId)
        {
            var request = new GetGuestAvailableBonusesRequest()
            {
                OrderId = orderId
            };

            var response = await _httpClient.GetGuestAvailableBonusesAsync(request);

            if (response == null)
            {
                _logger.LogError($"Loyalty was not found for order: [{orderId}]");
            }

            return response;
        }
        public async Task UpdateGuestCommentAsync(GuestInfo guestInfo, string comment)
        {
            // Ordinal comparison, so a change in letter case alone still counts as an edit and is
            // sent.
            if (string.Equals(comment, guestInfo.Comment, StringComparison.Ordinal))
            {
                return;
            }

            try
            {
                await _httpClient.UpdateGuestCommentAsync(new UpdateGuestCommentRequest()
                {
                    Comment = comment, GuestId = guestInfo.GuestId.Value
                });

                // The local copy changes only after the remote update succeeds, so on failure the
                // guest keeps the old comment. A guest without an id also fails inside the try
                // block and is only logged.
                guestInfo.Comment = comment;
            }
            catch (Exception e)
            {
                _logger.LogError($"Fail to update guest comment with following exception: {e.Message}");
            }
        }
        public Task PayOrderAsync(Guid orderId, Guid transactionId, decimal sum) => _orderService.PayOrderAsync(orderId, transactionId, sum);
        public Task CancelPaymentAsync(Guid orderId) => _orderService.CancelPaymentAsync(orderId);
        public Task RefundOrderAsync(Guid orderId) => _orderService.RefundOrderAsync(orderId);
        public Task AbortOrderAsync(Guid orderId) => _orderService.AbortOrderAsync(orderId);

        public async Task<GuestInfo> FindGuestByCodeAsync(string guestCode)
        {
            try
            {
                GuestDto guestRecord = null;

                // Codes that parse as a 32-bit integer go to the external-code lookup and all
                // others are treated as QR tokens. For example "12345" is an external code, while
                // "12345678901" exceeds the int range and goes to the QR lookup.
                if (int.TryParse(guestCode, out _))
                {
                    guestRecord = await GetGuestByExternalCodeAsync(guestCode);
                }
                else
                {
                    guestRecord = await GetGuestByQrCodeAsync(guestCode);
                }

                // Any failure, including in mapping the record, is caught below and turned into a
                // null result.
                return guestRecord.MapToGuestInfo();
            }
            catch (Exception e)
            {
                _logger.LogError($"Guest was not found with following exception: {e.Message}");
                return null;
            }
        }
        public void SaveGuestWithOrder(IOrder order, GuestInfo guestInfo) => _orderService.SaveGuestWithOrder(order, guestInfo);
        /// <summary>
        /// Expects a cached record for the order; an unknown order throws rather than returning
        /// null.
        /// </summary>
        public GuestInfo GetGuestInfoByOrderId(Guid orderId) => _storage.GetById(orderId).GuestInfo;

        public bool OrderHasGuest(Guid orderId)
        {
            var cachedData = _storage.GetById(orderId);
            if (cachedData == null) return false;
            if (cachedData.GetGuestId() == null) return false;
            // A guest id alone is not enough; the cached guest must also be flagged as added to
            // the order.
            return cachedData.GuestInfo.IsAdded;
        }
        public Task<bool> UpsertOrderWithGuestAsync(Guid orderId, GuestInfo guestInfo, IOperationService operationService) => _orderService.UpsertOrderWithGuestAsync(orderId,guestInfo, operationService);
        public void AddPaymentType(Guid orderId, decimal bonusSum, IOperationService operationService) => _orderService.AddPaymentType(orderId, bonusSum, operationService);
        public Task ProcessOfflineOrderAsync(IOrder order) => _orderService.ProcessOfflineOrderAsync(order);
        public Task CloseOrderAsync(IOrder order) => _orderService?.CloseOrderAsync(order);
        public bool? IsOrderExternal(Guid orderId) => _storage.GetById(orderId)?.OrderInfo.IsExternalOrder;

        public bool? IsPaymentTypeAdded(Guid orderId)
        {
            var order = _pluginContextService.TryGetOrderById(orderId);
            if (order == null) return null;
            
            // Recognises the loyalty payment by matching its payment type name to the plugin
            // constant.
            return order.Payments.Any(p => p.Type.Name == Constants.PridaRoPaymentTypeName);
        }
        public bool RemoveGuestWithRewards(IOrder order, IOperationService operationService)
        {
            var cachedRecord = _storage.GetById(order.Id);
            if (cachedRecord == null) return false;

            IClient client = null;
            // When the cached guest is not among the order's customers, FirstOrDefault yields
            // Guid.Empty, which marks the guest as already removed on the front side.
            var guestId = order.CustomerIds.FirstOrDefault(c => c == cachedRecord.GetGuestId());
            
            if (guestId != Guid.Empty)
            {
                client = _pluginContextService.TryGetClientById(guestId);
                if (client == null)
                {
                    _logger.LogError($"Guest: [{cachedRecord.GetGuestId()}] was not found in RMS");
                    return false;
                }

                var removeClientResult = false;
                // Reward removal and client removal run in one continuous operation, and the
                // result is passed out through the captured local.
                _pluginContextService.ExecuteContinuousOperation(operations =>
                {
                    _rewardService.RemoveAppliedRewards(cachedRecord, order, operationService);
                    removeClientResult = operationService.RemoveOrderClient(order, client, _pluginContextService.GetDefaultCredentials());

                });
                // On failure the method returns before clearing storage, so the cached guest and
                // rewards stay for a retry.
                if (!removeClientResult)
                {
                    _logger.LogError($"Failed to remove guest: [{client.Id}] from order: [{order.Id}]");
                    return false;
                }
            }
            else
            {
                _logger.LogInformation($"Guest [{cachedRecord.GetGuestId()}] " +
                                       $"was already removed by BraratroFront from order: [{order.Id}]");
            }
            
            
            // Reached on success and when the guest was already gone, so the cache always ends up
            // without the guest in both cases.
            _storage.RemoveGuestFromOrder(cachedRecord);
            return true;
        }
        public List<MarketingCampaignRewardInfo> GetGuestRewards(Guid orderId) => _rewardService.GetGuestRewards(orderId);
        /// <summary>
        /// Returns the cached list itself, not a copy, and throws when the order has no cached
        /// record.
        /// </summary>
        public List<PluginRewardInfo> GetSelectedRewards(Guid orderId)
        {
            var cachedData = _storage.GetById(orderId);
            return cachedData.AppliedRewards;
        }
        public bool ApplyRewards(IOrder order, IOperationService operationService, List<PluginRewardInfo> selectedRewards) => _rewardService.ApplyRewards(order, operationService, selectedRewards);
        /// <summary>
        /// Asks the service directly by guest id without going through the order cache.
        /// </summary>
        public async Task<GuestInfo> GetGuestInfoAsync(Guid guestId)
        {
            var response = await _httpClient.GetGuestInfoAsync(new GetGuestInfoRequest() { GuestId = guestId });
            
            return response.GuestInfo.MapToGuestInfo();
        }
        
        /// <summary>
        /// Builds the external-code request with the CRM id; used for codes that parse as integers.
        /// </summary>
        private Task<GuestDto> GetGuestByExternalCodeAsync(string guestCode)
        {
            var request = new GetByExternalCodeRequest()
            {
                CrmId = _crmId,
                ExternalCode = guestCode
            };
            return _httpClient.GetGuestByExternalCodeAsync(request);
        }
        /// <summary>
        /// Sends the non-numeric code as a guest token for QR lookup.
        /// </summary>
        private Task<GuestDto> GetGuestByQrCodeAsync(string qrCode)
        {
            var request = new GetByQrCodeRequest()
            {
                GuestToken = qrCode,
                CrmId = _crmId
            };
            return _httpClient.GetByQrCodeAsync(request);
        }
    }
}
