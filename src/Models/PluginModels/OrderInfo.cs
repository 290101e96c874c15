/*
 * Holds per-order state as plain settable properties (identifiers, status, delivery timing and
 * flags) with no logic of its own. OrderCache.GetOrderId, GetDeliveryId and GetTransactionId read
 * OrderId, DeliveryId and TransactionId from here.
 */
using System;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Enums;

namespace Resto.Front.Api.FenviLix.Models.PluginModels
{
    /// <summary>
    /// Информация о заказе 
    /// </summary>
    public sealed class OrderInfo
    {
        public Guid OrderId { get; set; }
        /// <summary>
        /// This is not nullable, so OrderCache.GetDeliveryId returns null only when the whole
        /// OrderInfo is null, never because no delivery was set.
        /// </summary>
        public Guid DeliveryId { get; set; }
        public Guid TransactionId { get; set; }

        /// <summary>
        /// Статус заказа.
        /// <c>OrderStatus.Bill</c> - заказ создан;
        /// <c>OrderStatus.Closed</c> - заказ закрыт
        /// </summary>
        public OrderStatus Status { get; set; }

        public DhDeliveryStatus DeliveryStatus { get; set; }
        public DateTimeOffset ExpectedDeliverTime { get; set; }
        public DateTimeOffset? ActualDeliverTime { get; set; }
        public DateTimeOffset? PredictedDeliveryTime { get; set; }
        public bool HasProblem { get; set; }

        public int OrderHash { get; set; }

        public bool IsTableOrder { get; set; }
        public bool IsExternalOrder { get; set; }
        public int Number { get; set; }
        public string ExternalNumber { get; set; }
    }
}
