using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Enums;
using Resto.Front.Api.FenviLix.Models.PluginModels;

namespace Resto.Front.Api.FenviLix.Core.Contracts;

/// <summary>
/// Local order store keyed by Front.Api order id or delivery id. Lookups return null when no record
/// exists.
/// </summary>
public interface IStorage
{
    /// <summary>
    /// Cleaning the storage
    /// </summary>
    void ClearData();

    /// <summary>
    /// Get an entity from the plugin's database by delivery id
    /// </summary>
    /// <param name="deliveryId">Delivery ID</param>
    /// <returns>Entity from the plugin database</returns>
    OrderCache? GetByDeliveryId(Guid deliveryId);

    /// <summary>
    /// Get an order entity from the plugin's database by order ID
    /// </summary>
    /// <param name="orderId">Resto order ID</param>
    /// <returns>Entity from the plugin database</returns>
    OrderCache? GetById(Guid orderId);

    /// <summary>
    /// Save delivery id and order id
    /// </summary>
    /// <param name="pluginData">Data for creating an entity</param>
    void AddDeliveryOrder(OrderCache pluginData);

    /// <summary>
    /// Update the delivery status of the order
    /// </summary>
    /// <param name="updatedOrder"></param>
    /// <param name="deliveryStatus"></param>
    /// <param name="actualDeliverTime"></param>
    void UpdateDeliveryStatus(OrderCache updatedOrder, DhDeliveryStatus deliveryStatus, DateTimeOffset? actualDeliverTime);

    /// <summary>
    /// Set the ID of the wallet that is linked to the guest profile
    /// </summary>
    /// <param name="orderId"></param>
    /// <param name="walletId"></param>
    void SetWalletId(Guid orderId, Guid? walletId);

    /// <summary>
    /// Set the payment transaction ID on the DH side
    /// </summary>
    /// <param name="pluginData"></param>
    /// <param name="transactionId"></param>
    void SetTransactionId(OrderCache pluginData, Guid transactionId);

    /// <summary>
    /// Save data
    /// </summary>
    void Save();

    /// <summary>
    /// Add a new record to the plugin database or update an existing one
    /// </summary>
    /// <param name="pluginData">Data for creating/updating an entity</param>
    void UpsertOrder(OrderCache pluginData);

    /// <summary>
    /// Bind guest to plugin database entry
    /// </summary>
    /// <param name="pluginData">Data for creating/updating an entity </param>
    void BindGuest(OrderCache pluginData);

    /// <summary>
    /// Update the status of the order
    /// </summary>
    /// <param name="order">Front.Api order</param>
    void UpdateOrderStatus(IOrder order);

    /// <summary>
    /// Set the status of the order in the storage
    /// </summary>
    /// <param name="orderId">Order id</param>
    /// <param name="status">New order status</param>
    void UpdateOrderStatus(Guid orderId, OrderStatus status);

    /// <summary>
    /// Update the storage data of the order
    /// </summary>
    /// <param name="pluginDataForUpdate">Data to be updated</param>
    void UpdateData(OrderCache pluginDataForUpdate);

    /// <summary>
    /// Update the storage data of the order
    /// </summary>
    /// <param name="pluginDataForUpdate">Data to be updated</param>
    /// <param name="order">Front.Api Order</param>
    void UpdateData(OrderCache pluginDataForUpdate, IOrder order);

    /// <summary>
    /// Delete guest from storage
    /// </summary>
    /// <param name="pluginData"></param>
    void RemoveGuestFromOrder(OrderCache pluginData);

    void RemoveOrder(OrderCache pluginData);

    /// <summary>
    /// Receive all open orders
    /// </summary>
    /// <returns></returns>
    IReadOnlyList<OrderCache> GetOpenOrders();

    /// <summary>
    /// No contract is shown for this method; its behaviour is defined by the implementation.
    /// </summary>
    void RunCleanup();
}
