using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Responses;
using Resto.Front.Api.FenviLix.Models.PluginModels;
using Resto.Front.Api.FenviLix.Models.PluginModels.Settings;

namespace Resto.Front.Api.FenviLix.Core.Contracts;

/// <summary>
/// Facade the plugin uses for the loyalty service, local order storage and Front.Api order
/// operations. The payment processor uses it only through SetWalletIdAsync, PayOrderAsync and
/// CancelPaymentAsync.
/// </summary>
public interface IPridaRoService
{
    #region Delivery methods

    /// <summary>
    /// Create a new delivery order on the DH side
    /// </summary>
    /// <param name="deliveryOrder">Front.Api delivery order</param>
    /// <returns>Completed task</returns>
    Task CreateDeliveryOrderAsync(IDeliveryOrder deliveryOrder);

        /// <summary>
    /// Update the status of the order on the DH side
    /// </summary>
    /// <param name="deliveryOrder">Front.Api delivery order</param>
    /// <returns></returns>
    Task UpdateDeliveryOrderStatusAsync(IDeliveryOrder deliveryOrder);

    /// <summary>
    /// Close delivery order
    /// </summary>
    /// <param name="deliveryOrder">Front.Api delivery order</param>
    /// <returns></returns>
    Task CloseDeliveryOrderAsync(IDeliveryOrder deliveryOrder);

    #endregion

    #region Guest methods

    /// <summary>
    /// Get info for matched guests by LastFourDigits (RestoGuestAPI)
    /// </summary>
    /// <param name="phoneNumber"></param>
    /// <returns></returns>
    Task<List<SimplifiedGuestInfo>?> GetGuestsByPhone4LastDigitsAsync(string phoneNumber);

    /// <summary>
    /// Send a message to the VK client with a confirmation code
    /// </summary>
    /// <param name="guestId">Resto guest ID</param>
    Task SendVkCodeToGuestAsync(Guid guestId);

    /// <summary>
    /// Send a message to the Sms client with a confirmation code
    /// </summary>
    /// <param name="guestId">Resto guest ID</param>
    Task SendSmsCodeToGuestAsync(Guid guestId);

    /// <summary>
    /// Clear front plugin storage
    /// </summary>
    void ClearData();

    /// <summary>
    /// Set the payment processor of the wallet type linked to the guest of the order
    /// </summary>
    /// <param name="orderId">Order id</param>
    /// <returns></returns>
    Task SetWalletIdAsync(Guid orderId);

    /// <summary>
    /// Get the guest's balance
    /// </summary>
    /// <param name="orderId">Order id</param>
    /// <returns></returns>
    Task<BalanceInfo?> GetGuestBonusBalanceAsync(Guid orderId);

    /// <summary>
    /// Get a list of available guest accruals
    /// </summary>
    /// <param name="orderId">Order id</param>
    /// <returns></returns>
    Task<GetGuestAvailableBonusesResponse?> GetGuestAvailableBonusesByOrderIdAsync(Guid orderId);

    /// <summary>
    /// Update the comment for the guest
    /// </summary>
    /// <param name="guestInfo">Guest data</param>
    /// <param name="comment">New comment for the guest</param>
    Task UpdateGuestCommentAsync(GuestInfo guestInfo, string comment);

    /// <summary>
    /// Pay for the order using bonuses from the loyalty program's electronic wallet
    /// </summary>
    /// <param name="orderId">Front.Api order id</param>
    /// <param name="transactionId">Front.Api transaction id</param>
    /// <param name="sum">Order amount</param>
    /// <returns></returns>
    Task PayOrderAsync(Guid orderId, Guid transactionId, decimal sum);

    /// <summary>
    /// Abort order on DH side
    /// </summary>
    /// <param name="order">Front.Api order</param>
    /// <returns></returns>
    Task DeleteOrderAsync(IOrder order);

    /// <summary>
    /// Cancel the payment for the order on the DH side
    /// </summary>
    /// <param name="orderId">Front.Api order id</param>
    /// <returns></returns>
    Task CancelPaymentAsync(Guid orderId);

    /// <summary>
    /// Searches for a guest by the provided attribute by guest code (RestoGuestAPI)
    /// </summary>
    /// <param name="guestCode">Guest code</param>
    Task<GuestInfo?> FindGuestByCodeAsync(string guestCode);

    /// <summary>
    /// Save guest data along with order data
    /// </summary>
    /// <param name="order">Front.Api order</param>
    /// <param name="guestInfo">Guest data</param>
    void SaveGuestWithOrder(IOrder order, GuestInfo guestInfo);

    /// <summary>
    /// Get guest data by Front.Api order id
    /// </summary>
    /// <param name="orderId"></param>
    /// <returns></returns>
    GuestInfo? GetGuestInfoByOrderId(Guid orderId);

    /// <summary>
    /// Check for guest data by order id
    /// </summary>
    /// <param name="orderId">Order id</param>
    /// <returns></returns>
    bool OrderHasGuest(Guid orderId);

    /// <summary>
    /// Bind guest to order
    /// </summary>
    /// <param name="orderId">Front.Api order id</param>
    /// <param name="guestInfo">Guest data</param>
    /// <param name="operationService">Service for performing actions on the Front.Api order</param>
    Task<bool> UpsertOrderWithGuestAsync(Guid orderId, GuestInfo guestInfo, IOperationService operationService);

    /// <summary>
    /// Add DhBonus payment type in Front.Api order
    /// </summary>
    /// <param name="orderId">Order id</param>
    /// <param name="bonusSum">Sum for payment by bonuses</param>
    /// <param name="operationService">Service for performing actions on the Front.Api order</param>
    /// <returns></returns>
    void AddPaymentType(Guid orderId, decimal bonusSum, IOperationService operationService);

    /// <summary>
    /// Work wiith offline Front.Api order. Updates offline order data on the DH side
    /// </summary>
    /// <param name="order">Front.Api order</param>
    Task ProcessOfflineOrderAsync(IOrder order);

    /// <summary>
    /// Close front order
    /// </summary>
    /// <param name="order">Front.Api order</param>
    Task CloseOrderAsync(IOrder order);

    /// <summary>
    /// Check if the order is made on the new Front.Api platform 
    /// </summary>
    /// <param name="orderId">Order id</param>
    /// <returns></returns>
    bool? IsOrderExternal(Guid orderId);

    /// <summary>
    /// Check if the DH type of payment is in the order
    /// </summary>
    /// <param name="orderId">Order id</param>
    /// <returns></returns>
    bool? IsPaymentTypeAdded(Guid orderId);

    /// <summary>
    /// Delete guest data from order
    /// </summary>
    /// <param name="order">Front.Api order</param>
    /// <param name="operationService">Service for performing actions on the order in Front.Api</param>
    /// <returns></returns>
    Task<bool> RemoveGuestWithRewardsAsync(IOrder order, IOperationService operationService);

    /// <summary>
    /// Get prize items for the order
    /// </summary>
    /// <param name="orderId">Order id</param>
    /// <returns></returns>
    List<MarketingCampaignRewardInfo> GetGuestRewards(Guid orderId);

    /// <summary>
    /// Get the rewards that were applied to the order
    /// </summary>
    /// <param name="orderId">Order id</param>
    /// <returns></returns>
    List<PluginRewardInfo> GetSelectedRewards(Guid orderId);

    /// <summary>
    /// Apply RestoGuest rewards to the Front.Api order
    /// </summary>
    /// <param name="order">Front.Api order</param>
    /// <param name="operationService">Front.Api order action service</param>
    /// <param name="selectedRewards">Selected awards for the order</param>
    /// <returns></returns>
    bool ApplyRewards(IOrder order, IOperationService operationService, List<PluginRewardInfo> selectedRewards);

    /// <summary>
    /// Get information about the guest
    /// </summary>
    /// <param name="guestId">Resto guest ID</param>
    /// <returns>Guest data</returns>
    Task<GuestInfo?> GetGuestInfoAsync(Guid guestId);

    /// <summary>
    /// Get data for order with a guest
    /// </summary>
    /// <returns></returns>
    Task<OrderGuestAdditionSettings?> GetGuestVerificationSettingsAsync();

    /// <summary>
    /// Получить параметры каналов отправки уведомлений
    /// </summary>
    /// <returns>Возвращает параметры каналов</returns>
    NotificationChannelsInfo GetNotificationChannels();

    #endregion

    #region Order methods

    /// <summary>
    /// Handle available order events
    /// </summary>
    /// <param name="order">Front.Api order</param>
    /// <returns></returns>
    Task ProcessFrontOrderAsync(IOrder order);

    /// <summary>
    /// Handle delivery order events
    /// </summary>
    /// <param name="deliveryOrder">Front.Api delivery order</param>
    /// <returns></returns>
    Task ProcessDeliveryAsync(IDeliveryOrder deliveryOrder);
    #endregion
}
