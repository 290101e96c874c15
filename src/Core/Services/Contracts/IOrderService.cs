using System;
using System.Threading.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.FenviLix.Models.PluginModels;

namespace Resto.Front.Api.FenviLix.Core.Services.Contracts;

/// <summary>
/// Order handling service
/// </summary>
public interface IOrderService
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

    /// <summary>
    /// Pay for the order using bonuses from the loyalty program's electronic wallet
    /// </summary>
    /// <param name="orderId">Front.Api order id</param>
    /// <param name="transactionId">Transaction id</param>
    /// <param name="sum">Order amount</param>
    /// <returns></returns>
    Task PayOrderAsync(Guid orderId, Guid transactionId, decimal sum);

    /// <summary>
    /// Cancel the payment for the order on the DH side 
    /// </summary>
    /// <param name="orderId">Front.Api order id</param>
    /// <returns></returns>
    Task CancelPaymentAsync(Guid orderId);
    
    /// <summary>
    /// Optimized method for refunding an order
    /// </summary>
    /// <param name="orderId"></param>
    /// <returns></returns>
    Task RefundOrderAsync(Guid orderId);

    /// <summary>
    /// Abort the order on the DH side
    /// </summary>
    /// <param name="orderId">Front.Api order id</param>
    /// <returns></returns>
    Task AbortOrderAsync(Guid orderId);

    /// <summary>
    /// Привязывает гостя к заказу
    /// </summary>
    /// <param name="orderId">Id заказа</param>
    /// <param name="guestInfo">Информация о госте</param>
    /// <param name="operationService">Сервис действий с заказом</param>
    /// <returns></returns>
    Task<bool> UpsertOrderWithGuestAsync(Guid orderId, GuestInfo guestInfo, IOperationService operationService);

    /// <summary>
    /// Save data for order with a guest
    /// </summary>
    /// <param name="order"></param>
    /// <param name="guestInfo"></param>
    void SaveGuestWithOrder(IOrder order, GuestInfo guestInfo);

    /// <summary>
    /// Work wiith offline Front.Api order. Updates offline order data
    /// </summary>
    /// <param name="order">Front.Api order</param>
    /// <returns></returns>
    Task ProcessOfflineOrderAsync(IOrder order);

    /// <summary>
    /// Create a dine-in order on the the DH side
    /// </summary>
    /// <param name="order">Front.Api order</param>
    /// <returns></returns>
    Task CreateTableOrderAsync(IOrder order);

    /// <summary>
    /// Add DhBonus payment type in Front.Api order
    /// </summary>
    /// <param name="orderId">Id заказа</param>
    /// <param name="bonusSum">Сумма для оплаты бонусами</param>
    /// <param name="operationService">Service for performing actions on the order in Front.Api</param>
    /// <returns></returns>
    void AddPaymentType(Guid orderId, decimal bonusSum, IOperationService operationService);

    /// <summary>
    /// Close any front order
    /// </summary>
    /// <param name="order">Front.Api order</param>
    /// <returns></returns>
    Task CloseOrderAsync(IOrder order);

    /// <summary>
    /// Handle order update events
    /// </summary>
    /// <param name="order">Front.Api order</param>
    /// <param name="cachedRecord">Order data in the plugin's database</param>
    /// <returns></returns>
    Task ProcessUpdateOrderAsync(IOrder order, OrderCache cachedRecord);

    /// <summary>
    /// Processing order deletion event
    /// </summary>
    /// <param name="order">Front.Api order</param>
    /// <returns></returns>
    Task DeleteOrderAsync(IOrder order);
}
