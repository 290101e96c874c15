/*
 * Declares the loyalty engine contract that order screens and event handlers call. It covers
 * delivery-order sync, guest lookup by phone digits, code or id, VK code sending, bonus balance
 * and wallet lookup, loyalty payment, cancel, refund and abort, and attaching or removing guests
 * and rewards on an order. Several members return nullable or null results to signal "not known"
 * rather than throwing, as the shown implementation demonstrates.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Responses;
using Resto.Front.Api.FenviLix.Models.PluginModels;

namespace Resto.Front.Api.FenviLix.Core.Contracts
{
    public interface IPridaRoEngine
    {
        Task CreateDeliveryOrderAsync(IDeliveryOrder deliveryOrder);
        Task UpdateDeliveryOrderStatusAsync(IDeliveryOrder deliveryOrder);
        Task CloseDeliveryOrderAsync(IDeliveryOrder deliveryOrder);
        /// <summary>
        /// Yields null when the lookup service returns no answer.
        /// </summary>
        Task<List<SimplifiedGuestInfo>> GetGuestsByPhone4LastDigitsAsync(string phoneNumber);
        Task SendVkCodeToGuestAsync(Guid guestId);
        /// <summary>
        /// Wipes every cached order record held in local storage, not only one order.
        /// </summary>
        void ClearData();
        Task SetWalletIdAsync(Guid orderId);   
        /// <summary>
        /// Returns null when the order has no cached record or no guest, and throws when the bonus
        /// lookup returns nothing.
        /// </summary>
        Task<BalanceInfo> GetGuestBonusBalanceAsync(Guid orderId);
        Task<GetGuestAvailableBonusesResponse> GetGuestAvailableBonusesByOrderIdAsync(Guid orderId);
        Task UpdateGuestCommentAsync(GuestInfo guestInfo, string comment);    
        Task PayOrderAsync(Guid orderId, Guid transactionId, decimal sum);
        Task CancelPaymentAsync(Guid orderId);
        Task RefundOrderAsync(Guid orderId);
        Task AbortOrderAsync(Guid orderId);    
        /// <summary>
        /// Returns null instead of throwing when the guest cannot be found or the lookup fails.
        /// </summary>
        Task<GuestInfo> FindGuestByCodeAsync(string guestCode);
        void SaveGuestWithOrder(IOrder order, GuestInfo guestInfo);
        GuestInfo GetGuestInfoByOrderId(Guid orderId);
        bool OrderHasGuest(Guid orderId);
        Task<bool> UpsertOrderWithGuestAsync(Guid orderId, GuestInfo guestInfo, IOperationService operationService);
        void AddPaymentType(Guid orderId, decimal bonusSum, IOperationService operationService);
        Task ProcessOfflineOrderAsync(IOrder order);
        Task CloseOrderAsync(IOrder order);    
        /// <summary>
        /// Null means the order has no cached record.
        /// </summary>
        bool? IsOrderExternal(Guid orderId);
        /// <summary>
        /// Null means the order is unknown to the front context, not that no loyalty payment
        /// exists.
        /// </summary>
        bool? IsPaymentTypeAdded(Guid orderId);
        bool RemoveGuestWithRewards(IOrder order, IOperationService operationService);
        List<MarketingCampaignRewardInfo> GetGuestRewards(Guid orderId);
        List<PluginRewardInfo> GetSelectedRewards(Guid orderId);
        bool ApplyRewards(IOrder order, IOperationService operationService, List<PluginRewardInfo> selectedRewards);

        /// <summary>
        /// Получить информацию о госте по идентификатору
        /// </summary>
        /// <param name="guestId">Идентификатор гостя</param>
        /// <returns>Информация о госте</returns>
        Task<GuestInfo> GetGuestInfoAsync(Guid guestId);
    }
}
